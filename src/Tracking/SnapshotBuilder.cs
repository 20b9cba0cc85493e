/*
 * Copies a live player into detached data: Capture fills a new PlayerSnapshot with money, run
 * time, items, equipment and tracked stats, while DescribePlayer and Refresh keep the PlayerInfo
 * record current. KeyOf yields the integer key under which RunTracker stores both. Items,
 * equipment and stats are each read inside their own try block that reports through Log.ErrorOnce,
 * so a failure in one section still leaves the others filled in.
 */
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Stats;
using StageDebrief.Core;
using StageDebrief.Data;
using UnityEngine;

namespace StageDebrief.Tracking
{
    /// <summary>
    /// Reads a player's inventory and stat sheet into plain data, so no output is tied to
    /// a game object being alive later.
    /// </summary>
    internal static class SnapshotBuilder
    {
        /// <summary>Reads one controller into a snapshot, or returns null if it yields no master.</summary>
        public static PlayerSnapshot Capture(PlayerCharacterMasterController controller)
        {
            if (!controller)
            {
                return null;
            }
            CharacterMaster master = controller.master;
            if (!master)
            {
                return null;
            }

            // Money and RunTime are set before any guarded section, so a snapshot returned after a
            // failed inventory or stats read still carries them.
            var snapshot = new PlayerSnapshot
            {
                Money = master.money,
                RunTime = GameCompat.GetRunTime()
            };

            CaptureInventory(master.inventory, snapshot);
            CaptureStats(controller, snapshot);
            return snapshot;
        }

        private static void CaptureInventory(Inventory? inventory, PlayerSnapshot snapshot)
        {
            if (!inventory)
            {
                return;
            }

            try
            {
                // Walk items in acquisition order so ItemOrder keeps that order.
                List<ItemIndex> order = inventory.itemAcquisitionOrder;
                for (int i = 0; i < order.Count; i++)
                {
                    ItemIndex index = order[i];
                    int permanent = inventory.GetItemCountPermanent(index);
                    int temporary = inventory.GetItemCountTemp(index);
                    // An item in the acquisition list with no permanent or temporary stacks is
                    // left out of both Items and ItemOrder.
                    if (permanent <= 0 && temporary <= 0)
                    {
                        continue;
                    }
                    // If the acquisition list repeats an index, ItemOrder still gets one entry for
                    // it, and the counts are simply written again.
                    if (!snapshot.Items.ContainsKey(index))
                    {
                        snapshot.ItemOrder.Add(index);
                    }
                    snapshot.Items[index] = new ItemCounts(permanent, temporary);
                }
            }
            catch (Exception unexpected)
            {
                Log.ErrorOnce("snapshot-items", unexpected);
            }

            try
            {
                int slots = inventory.GetEquipmentSlotCount();
                EquipmentLocation active = inventory.activeEquipmentLocation;
                // Only the active slot reads the active set; every other slot reads set 0. For
                // example, with two slots and the active location at slot 1, set 2, slot 0 is read
                // at set 0 and slot 1 at set 2.
                for (uint slot = 0; slot < slots; slot++)
                {
                    var location = new EquipmentLocation
                    {
                        slot = slot,
                        set = slot == active.slot ? active.set : 0
                    };
                    EquipmentState state = inventory.GetEquipment(ref location);
                    // Empty slots are dropped, so Equipment lists only filled slots, in slot
                    // order.
                    if (state.equipmentIndex != EquipmentIndex.None)
                    {
                        snapshot.Equipment.Add(state.equipmentIndex);
                    }
                }
            }
            catch (Exception unexpected)
            {
                Log.ErrorOnce("snapshot-equipment", unexpected);
            }
        }

        private static void CaptureStats(PlayerCharacterMasterController controller, PlayerSnapshot snapshot)
        {
            try
            {
                var stats = controller.GetComponent<PlayerStatsComponent>();
                StatSheet? sheet = stats ? stats.currentStats : null;
                // With no stats component or sheet, the snapshot keeps an empty Stats map and
                // StatsAvailable stays false, so Stat returns 0 for every key.
                if (sheet == null)
                {
                    return;
                }

                foreach (TrackedStat stat in TrackedStats.All)
                {
                    // Unresolved stats get no entry at all, and reading them later yields 0
                    // through PlayerSnapshot.Stat.
                    if (!stat.Available)
                    {
                        continue;
                    }
                    snapshot.Stats[stat.Key] = GameCompat.ReadStat(sheet, stat.Def);
                }
                // Set only after the loop finishes; an exception partway through leaves it false
                // even though some stats may already be stored.
                snapshot.StatsAvailable = true;
            }
            catch (Exception unexpected)
            {
                Log.ErrorOnce("snapshot-stats", unexpected);
            }
        }

        /// <summary>Creates the record for a player first seen on the given stage.</summary>
        public static PlayerInfo DescribePlayer(PlayerCharacterMasterController controller, int key, int stageIndex)
        {
            var info = new PlayerInfo
            {
                Key = key,
                FirstStageIndex = stageIndex
            };
            Refresh(info, controller);
            return info;
        }

        /// <summary>Re-reads the player's name, local flag, presence and survivor.</summary>
        public static void Refresh(PlayerInfo info, PlayerCharacterMasterController controller)
        {
            // A missing controller marks the player as left and keeps the name and survivor
            // recorded earlier.
            if (!controller)
            {
                info.HasLeft = true;
                return;
            }

            NetworkUser user = controller.networkUser;
            if (user)
            {
                // An empty user name keeps the name recorded before instead of blanking it.
                info.DisplayName = string.IsNullOrEmpty(user.userName) ? info.DisplayName : user.userName;
                info.IsLocal = NetworkUser.readOnlyLocalPlayersList.Contains(user);
                info.HasLeft = false;
            }
            else
            {
                // No network user counts as having left, yet the survivor is still refreshed from
                // the master below.
                info.HasLeft = true;
            }

            // Ensures a non-empty display name whenever a controller exists.
            if (string.IsNullOrEmpty(info.DisplayName))
            {
                info.DisplayName = "Player";
            }

            CharacterMaster? master = controller.master;
            // The survivor name is taken from the master's body prefab, so no spawned body is
            // needed.
            if (master && master.bodyPrefab)
            {
                var body = master.bodyPrefab.GetComponent<CharacterBody>();
                if (body)
                {
                    info.SurvivorName = body.GetDisplayName();
                }
            }
        }

        /// <summary>
        /// Key for a controller: its master's instance id, or 0 if it has no master.
        /// </summary>
        public static int KeyOf(PlayerCharacterMasterController controller)
        {
            CharacterMaster? master = controller ? controller.master : null;
            // Callers treat 0 as "no master" and skip the controller.
            return master ? master.GetInstanceID() : 0;
        }
    }
}
