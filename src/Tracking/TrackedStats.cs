/*
 * Keeps a fixed table of the stats the debrief reports, each with a label and a display format,
 * plus formatters that turn raw values into text. All is built lazily: the first read runs
 * Resolve, which looks up each name with StatDef.Find, stores the definition or null, and logs one
 * warning listing every name not found. Callers check Available and skip unresolved stats. Format
 * picks Compact, Duration, a metre or kilometre string, or a grouped count, depending on the
 * StatFormat.
 */
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Stats;
using StageDebrief.Core;

namespace StageDebrief.Tracking
{
    internal sealed class TrackedStat
    {
        /// <summary>
        /// Make always assigns both strings, so the null-forgiving initializers never stay null.
        /// </summary>
        public string Key = null!;
        public string Label = null!;
        public StatFormat Format;
        public StatDef? Def;

        public bool Available => Def != null;
    }

    /// <summary>
    /// Resolves stat names against the game once, on first use. A stat that is not found
    /// is reported in the log and marked unavailable.
    /// </summary>
    internal static class TrackedStats
    {
        private static List<TrackedStat>? all;

        public static IReadOnlyList<TrackedStat> All
        {
            get
            {
                // Resolution runs once per session and all is never reset, so a stat missing at
                // the first read stays unavailable until the game restarts.
                if (all == null)
                {
                    Resolve();
                }
                return all!;
            }
        }

        private static void Resolve()
        {
            // This list order is the order in which callers of All iterate, such as the self-test
            // lines.
            all = new List<TrackedStat>
            {
                Make("totalDamageDealt", "Damage dealt", StatFormat.Damage),
                Make("totalKills", "Kills", StatFormat.Count),
                Make("totalEliteKills", "Elite kills", StatFormat.Count),
                Make("totalMinionKills", "Minion kills", StatFormat.Count),
                Make("highestDamageDealt", "Biggest hit", StatFormat.Damage),
                Make("totalDamageTaken", "Damage taken", StatFormat.Damage),
                Make("totalHealthHealed", "Healing", StatFormat.Damage),
                Make("totalDeaths", "Deaths", StatFormat.Count),
                Make("totalGoldCollected", "Gold earned", StatFormat.Gold),
                Make("totalGoldPurchases", "Gold purchases", StatFormat.Count),
                Make("totalPurchases", "Purchases", StatFormat.Count),
                Make("totalItemsCollected", "Items picked up", StatFormat.Count),
                Make("totalDistanceTraveled", "Distance", StatFormat.Distance),
                Make("totalTimeAlive", "Time alive", StatFormat.Seconds)
            };

            var missing = new List<string>();
            foreach (TrackedStat stat in all)
            {
                if (!stat.Available)
                {
                    missing.Add(stat.Key);
                }
            }

            if (missing.Count > 0)
            {
                Log.Warn(
                    $"These stats were not found and will be hidden: {string.Join(", ", missing)}. " +
                    "Run 'debrief_statnames' in the console to see the names the game uses."
                );
            }
        }

        private static TrackedStat Make(string key, string label, StatFormat format)
        {
            StatDef? def = null;
            // A failed lookup is logged once under a per-stat key and leaves Def null, marking
            // only that stat unavailable instead of aborting the whole table.
            try
            {
                def = StatDef.Find(key);
            }
            catch (Exception unexpected)
            {
                Log.ErrorOnce("stat-find-" + key, unexpected);
            }
            return new TrackedStat { Key = key, Label = label, Format = format, Def = def };
        }

        /// <summary>Formats a value for display. Count is the fallback.</summary>
        public static string Format(StatFormat format, double value)
        {
            switch (format)
            {
                case StatFormat.Damage:
                    return Compact(value);
                case StatFormat.Gold:
                    return "$" + Compact(value);
                case StatFormat.Seconds:
                    return Duration((float)value);
                case StatFormat.Distance:
                    // Metres below 1000, kilometres to one decimal above: 850 gives "850 m", and
                    // 2345 gives "2.3 km".
                    return value < 1000 ? $"{value:0} m" : $"{value / 1000.0:0.0} km";
                default:
                    // N0 rounds to a whole number and groups thousands using the current culture,
                    // so 12345 gives "12,345" under an English culture.
                    return value.ToString("N0");
            }
        }

        /// <summary>Shortens large values with a K, M or B suffix.</summary>
        public static string Compact(double value)
        {
            // The K suffix starts only at 10000, so 9999 stays "9,999", 12345 gives "12.3K" and
            // 2500000 gives "2.5M"; negative values fall through to plain N0.
            if (value >= 1e9)
            {
                return (value / 1e9).ToString("0.##") + "B";
            }
            if (value >= 1e6)
            {
                return (value / 1e6).ToString("0.##") + "M";
            }
            if (value >= 10000)
            {
                return (value / 1000.0).ToString("0.#") + "K";
            }
            return value.ToString("N0");
        }

        public static string Duration(float seconds)
        {
            // Negative input is clamped to zero, so the result is never a negative time.
            if (seconds < 0)
            {
                seconds = 0;
            }
            // The cast drops fractional seconds: 3725.9 becomes 3725, which is 1 hour, 2 minutes
            // and 5 seconds, so it prints "1:02:05". 125 has no hours and prints "02:05".
            int total = (int)seconds;
            int hours = total / 3600;
            int minutes = (total % 3600) / 60;
            int secs = total % 60;

            return hours > 0
                ? $"{hours}:{minutes:00}:{secs:00}"
                : $"{minutes:00}:{secs:00}";
        }
    }
}
