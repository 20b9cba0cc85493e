using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Stats;

namespace StageDebrief.Data
{
    /// <summary>Item stacks a player held on a stage, split by where they came from.</summary>
    public struct ItemCounts
    {
        /// <summary>Permanent stacks.</summary>
        public int Permanent;

        /// <summary>Temporary stacks.</summary>
        public int Temporary;

        public ItemCounts(int permanent, int temporary)
        {
            Permanent = permanent;
            Temporary = temporary;
        }

        /// <summary>
        /// Example: 3 permanent and 2 temporary stacks give a Total of 5.
        /// </summary>
        public int Total => Permanent + Temporary;
    }

    /// <summary>One player's state at the start or end of a stage.</summary>
    public sealed class PlayerSnapshot
    {
        /// <summary>
        /// Only items with a positive permanent or temporary count are stored; absent keys read as
        /// zero through ItemCount.
        /// </summary>
        public readonly Dictionary<ItemIndex, ItemCounts> Items = new Dictionary<ItemIndex, ItemCounts>();

        /// <summary>Items in the order this player acquired them, newest last.</summary>
        public readonly List<ItemIndex> ItemOrder = new List<ItemIndex>();

        public readonly List<EquipmentIndex> Equipment = new List<EquipmentIndex>();
        public readonly Dictionary<string, double> Stats = new Dictionary<string, double>();

        public uint Money;
        public bool StatsAvailable;

        /// <summary>Time into the run, from Run's clock so it matches the in-game timer.</summary>
        public float RunTime;

        public int TotalItems
        {
            get
            {
                int total = 0;
                foreach (var pair in Items)
                {
                    total += pair.Value.Total;
                }
                return total;
            }
        }

        /// <summary>
        /// A stat that was never read, for example because it is unavailable, reads as 0 rather
        /// than failing.
        /// </summary>
        public double Stat(string key)
        {
            return Stats.TryGetValue(key, out var value) ? value : 0;
        }

        public int ItemCount(ItemIndex index)
        {
            return Items.TryGetValue(index, out var counts) ? counts.Total : 0;
        }

        /// <summary>
        /// Shared instance standing in for "no state known"; it must not be modified, since every
        /// missing lookup returns this same object.
        /// </summary>
        public static readonly PlayerSnapshot Empty = new PlayerSnapshot();
    }

    /// <summary>One lootable thing on a stage and whether it was used.</summary>
    public sealed class LootEntry
    {
        public LootCategory Category;

        public string Token;

        public bool Used;
    }

    /// <summary>One stage (or intermission) of a run, with each player's state at its entry and exit.</summary>
    public sealed class StageRecord
    {
        public int Index;

        /// <summary>Position in the run; intermissions keep the previous stage's number.</summary>
        public int StageNumber;

        public SceneDef Scene;
        public string SceneName;
        public string NameToken;

        /// <summary>Localized name resolved when the stage opened, or the scene name.</summary>
        public string DisplayName;

        public string Subtitle;
        public bool IsIntermission;
        public int StageClearCountAtStart;

        /// <summary>Run timer (<see cref="Run.GetRunStopwatch"/>) when the stage was entered.</summary>
        public float StartTime;

        /// <summary>Run timer at the stage's last refresh.</summary>
        public float EndTime;

        public readonly Dictionary<int, PlayerSnapshot> Start = new Dictionary<int, PlayerSnapshot>();
        public readonly Dictionary<int, PlayerSnapshot> End = new Dictionary<int, PlayerSnapshot>();
        public readonly Dictionary<int, LootEntry> Loot = new Dictionary<int, LootEntry>();

        public bool Closed;
        public bool LootScanned;

        /// <summary>Whether the delayed loot scan a few seconds into the stage has run.</summary>
        public bool LootTimedScanDone;

        /// <summary>Unscaled time the stage opened, for the timed-scan delay.</summary>
        public float OpenedAtUnscaled;

        /// <summary>
        /// One entry per lootable category that was present, in display order, with how
        /// many were taken. Categories absent from the stage are not included.
        /// </summary>
        public List<(LootCategory Category, int Used, int Present)> LootSummary()
        {
            var summary = new List<(LootCategory, int, int)>();
            // Walks the enum so the summary follows the enum's declaration order.
            foreach (LootCategory category in Enum.GetValues(typeof(LootCategory)))
            {
                // Other entries are left out of both the summary and the missed count.
                if (category == LootCategory.Other)
                {
                    continue;
                }
                int used = 0;
                int present = 0;
                foreach (var entry in Loot.Values)
                {
                    if (entry.Category != category)
                    {
                        continue;
                    }
                    present++;
                    if (entry.Used)
                    {
                        used++;
                    }
                }
                // Only categories with at least one entry are listed, so an empty Loot gives an
                // empty list.
                if (present > 0)
                {
                    summary.Add((category, used, present));
                }
            }
            return summary;
        }

        public int LootMissed()
        {
            int missed = 0;
            foreach (var entry in Loot.Values)
            {
                if (entry.Category != LootCategory.Other && !entry.Used)
                {
                    missed++;
                }
            }
            return missed;
        }

        /// <summary>
        /// Clamped so a stage whose end was never advanced past its start reports zero rather than
        /// a negative time.
        /// </summary>
        public float Duration => Math.Max(0f, EndTime - StartTime);

        public PlayerSnapshot StartOf(int playerKey)
        {
            return Start.TryGetValue(playerKey, out var snapshot) ? snapshot : PlayerSnapshot.Empty;
        }

        public PlayerSnapshot EndOf(int playerKey)
        {
            // A player with no end snapshot falls back to their start, so their deltas come out as
            // zero.
            return End.TryGetValue(playerKey, out var snapshot) ? snapshot : StartOf(playerKey);
        }

        /// <summary>How much a player's stat rose across the stage. Never negative.</summary>
        public double StatDelta(int playerKey, string statKey)
        {
            // Example: a start of 120 and an end of 100 give 0, not -20.
            return Math.Max(0, EndOf(playerKey).Stat(statKey) - StartOf(playerKey).Stat(statKey));
        }

        /// <summary>Items a player gained on the stage, by item, as a positive count.</summary>
        public Dictionary<ItemIndex, int> ItemsGained(int playerKey)
        {
            var before = StartOf(playerKey);
            var after = EndOf(playerKey);
            var gained = new Dictionary<ItemIndex, int>();

            foreach (var pair in after.Items)
            {
                // Items present only at the start, or that went down, are left out, since only
                // positive deltas are kept.
                int delta = pair.Value.Total - before.ItemCount(pair.Key);
                if (delta > 0)
                {
                    gained[pair.Key] = delta;
                }
            }
            return gained;
        }
    }

    /// <summary>A whole run as recorded so far.</summary>
    public sealed class RunRecord
    {
        public readonly List<StageRecord> Stages = new List<StageRecord>();
        public readonly Dictionary<int, PlayerInfo> Players = new Dictionary<int, PlayerInfo>();

        public DateTime StartedUtc = DateTime.UtcNow;
        public string DifficultyName = "";
        public bool Ended;

        /// <summary>Whether this machine hosted the run.</summary>
        public bool IsHost;

        /// <summary>
        /// The last stage added is treated as current, whether or not it is closed.
        /// </summary>
        public StageRecord CurrentStage => Stages.Count > 0 ? Stages[Stages.Count - 1] : null;

        public PlayerInfo LocalPlayer
        {
            get
            {
                // Returns the first local player found; the order is not defined when there are
                // several local players.
                foreach (var info in Players.Values)
                {
                    if (info.IsLocal)
                    {
                        return info;
                    }
                }
                return null;
            }
        }
    }

    public sealed class PlayerInfo
    {
        public int Key;
        public string DisplayName;
        public string SurvivorName;
        public bool IsLocal;
        public bool HasLeft;

        /// <summary>Stage index where this player first appeared.</summary>
        public int FirstStageIndex;
    }
}
