// Stand-in for the game's stats (RoR2.Stats), not the real library: the stat catalog, a player's
// stat sheet and the component that holds it.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.Stats
{
    public sealed class StatDef
    {
        private static readonly List<StatDef> defs = new List<StatDef>();

        /// <summary>Every stat the game defines.</summary>
        public static readonly IEnumerable<StatDef> allStatDefs = defs;

        public string name;

        /// <summary>Stand-in only: the game defines a stat.</summary>
        public static StatDef Register(string name)
        {
            var def = new StatDef { name = name };
            defs.Add(def);
            return def;
        }

        /// <summary>The stat of that name, or null.</summary>
        public static StatDef Find(string name)
        {
            return defs.Find(def => def.name == name);
        }
    }

    public sealed class StatSheet
    {
        private readonly Dictionary<StatDef, double> values = new Dictionary<StatDef, double>();

        /// <summary>Stand-in only: the game adds to a stat.</summary>
        public void Add(StatDef def, double amount)
        {
            values[def] = GetStatValueAsDouble(def) + amount;
        }

        public double GetStatValueAsDouble(StatDef def)
        {
            return values.TryGetValue(def, out double value) ? value : 0;
        }
    }

    public sealed class PlayerStatsComponent : MonoBehaviour
    {
        public StatSheet currentStats = new StatSheet();
    }
}
