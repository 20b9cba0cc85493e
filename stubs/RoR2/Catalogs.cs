// Stand-in for the game (RoR2), not the real library: the item, tier, colour and equipment catalogs,
// the language table and the UI layer, filled by the host.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2
{
    public enum ItemIndex
    {
        None = -1
    }

    public enum ItemTier
    {
        Tier1,
        Tier2,
        Tier3,
        Lunar,
        Boss,
        NoTier
    }

    public sealed class ItemDef : UnityEngine.Object
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public string nameToken;
        public ItemTier tier;
        public bool hidden;
        public Sprite icon;
        public AssetReference iconReference;

        public Sprite GetIcon()
        {
            return icon;
        }

        public AssetReference GetIconReference()
        {
            return iconReference;
        }
    }

    public static class ItemCatalog
    {
        private static readonly List<ItemDef> defs = new List<ItemDef>();

        /// <summary>Stand-in only: the game adds an item, which takes the next index.</summary>
        public static void Register(ItemDef def)
        {
            def.itemIndex = (ItemIndex)defs.Count;
            defs.Add(def);
        }

        public static ItemDef GetItemDef(ItemIndex index)
        {
            return index >= 0 && (int)index < defs.Count ? defs[(int)index] : null;
        }
    }

    public sealed class ItemTierDef : UnityEngine.Object
    {
        public ColorCatalog.ColorIndex colorIndex;
    }

    public static class ItemTierCatalog
    {
        private static readonly Dictionary<ItemTier, ItemTierDef> defs = new Dictionary<ItemTier, ItemTierDef>();

        /// <summary>Each coloured tier has one def; NoTier has none.</summary>
        public static ItemTierDef GetItemTierDef(ItemTier tier)
        {
            if (tier == ItemTier.NoTier)
            {
                return null;
            }
            if (!defs.TryGetValue(tier, out ItemTierDef def))
            {
                def = new ItemTierDef { name = tier.ToString(), colorIndex = ColorCatalog.ColorIndex.Tier1Item + (int)tier };
                defs[tier] = def;
            }
            return def;
        }
    }

    public static class ColorCatalog
    {
        public enum ColorIndex
        {
            None,
            Tier1Item,
            Tier2Item,
            Tier3Item,
            LunarItem,
            BossItem
        }

        private static readonly Color[] colors =
        {
            Color.white,
            new Color(0.93f, 0.93f, 0.93f, 1f),
            new Color(0.47f, 0.8f, 0.2f, 1f),
            new Color(0.9f, 0.3f, 0.24f, 1f),
            new Color(0.2f, 0.5f, 1f, 1f),
            new Color(0.9f, 0.78f, 0.16f, 1f)
        };

        public static Color GetColor(ColorIndex index)
        {
            return colors[(int)index];
        }
    }

    public enum EquipmentIndex
    {
        None = -1
    }

    public sealed class EquipmentDef : UnityEngine.Object
    {
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public string nameToken;
    }

    public static class EquipmentCatalog
    {
        private static readonly List<EquipmentDef> defs = new List<EquipmentDef>();

        /// <summary>Stand-in only: the game adds an equipment, which takes the next index.</summary>
        public static void Register(EquipmentDef def)
        {
            def.equipmentIndex = (EquipmentIndex)defs.Count;
            defs.Add(def);
        }

        public static EquipmentDef GetEquipmentDef(EquipmentIndex index)
        {
            return index >= 0 && (int)index < defs.Count ? defs[(int)index] : null;
        }
    }

    public static class Language
    {
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        /// <summary>Stand-in only: the text shown for a token.</summary>
        public static void SetString(string token, string text)
        {
            strings[token] = text;
        }

        /// <summary>The text for a token, or the token itself when it has none.</summary>
        public static string GetString(string token)
        {
            return token != null && strings.TryGetValue(token, out string text) ? text : token;
        }
    }

    public struct LayerIndex
    {
        public int intVal;

        public static readonly LayerIndex ui = new LayerIndex { intVal = 5 };
    }
}
