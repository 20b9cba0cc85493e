// Stand-in for the game (RoR2), not the real library: a player's controller, master, inventory,
// network user and body.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2
{
    public sealed class PlayerCharacterMasterController : MonoBehaviour
    {
        private static readonly List<PlayerCharacterMasterController> live = new List<PlayerCharacterMasterController>();

        /// <summary>The controllers of the players in the game now.</summary>
        public static readonly ReadOnlyCollection<PlayerCharacterMasterController> instances = live.AsReadOnly();

        public CharacterMaster master;
        public NetworkUser networkUser;

        private void OnEnable()
        {
            live.Add(this);
        }

        private void OnDisable()
        {
            live.Remove(this);
        }
    }

    public sealed class CharacterMaster : MonoBehaviour
    {
        public uint money;
        public Inventory inventory;
        public GameObject bodyPrefab;
    }

    public struct EquipmentLocation
    {
        public uint slot;
        public uint set;
    }

    public struct EquipmentState
    {
        public EquipmentIndex equipmentIndex;
    }

    public sealed class Inventory : MonoBehaviour
    {
        private readonly Dictionary<ItemIndex, int> permanent = new Dictionary<ItemIndex, int>();
        private readonly Dictionary<ItemIndex, int> temporary = new Dictionary<ItemIndex, int>();
        private readonly List<EquipmentIndex> equipment = new List<EquipmentIndex>();

        public readonly List<ItemIndex> itemAcquisitionOrder = new List<ItemIndex>();

        public EquipmentLocation activeEquipmentLocation;

        /// <summary>Stand-in only: adds stacks, permanent or temporary.</summary>
        public void GiveItem(ItemIndex index, int count, bool temp)
        {
            Dictionary<ItemIndex, int> counts = temp ? temporary : permanent;
            counts.TryGetValue(index, out int held);
            counts[index] = held + count;
            if (!itemAcquisitionOrder.Contains(index))
            {
                itemAcquisitionOrder.Add(index);
            }
        }

        public int GetItemCountPermanent(ItemIndex index) => permanent.TryGetValue(index, out int count) ? count : 0;

        public int GetItemCountTemp(ItemIndex index) => temporary.TryGetValue(index, out int count) ? count : 0;

        /// <summary>Stand-in only: puts the equipment in the active slot.</summary>
        public void SetEquipment(EquipmentIndex index)
        {
            while (equipment.Count <= activeEquipmentLocation.slot)
            {
                equipment.Add(EquipmentIndex.None);
            }
            equipment[(int)activeEquipmentLocation.slot] = index;
        }

        public int GetEquipmentSlotCount()
        {
            return equipment.Count;
        }

        /// <summary>The equipment in the location's slot; one set per slot.</summary>
        public EquipmentState GetEquipment(ref EquipmentLocation location)
        {
            EquipmentIndex index = location.slot < equipment.Count ? equipment[(int)location.slot] : EquipmentIndex.None;
            return new EquipmentState { equipmentIndex = index };
        }
    }

    public sealed class NetworkUser : MonoBehaviour
    {
        private static readonly List<NetworkUser> local = new List<NetworkUser>();

        /// <summary>The users who play on this machine.</summary>
        public static readonly ReadOnlyCollection<NetworkUser> readOnlyLocalPlayersList = local.AsReadOnly();

        public string userName;

        /// <summary>Stand-in only: this user plays on this machine.</summary>
        public void MarkLocal()
        {
            local.Add(this);
        }

        private void OnDestroy()
        {
            local.Remove(this);
        }
    }

    public sealed class CharacterBody : MonoBehaviour
    {
        public string displayName;

        public string GetDisplayName()
        {
            return displayName;
        }
    }
}
