/*
 * Builds a plain-text dump of one RunRecord: a header line, one line per player, then for each
 * stage a heading, an optional loot line and a block per player. Each player block covers item
 * totals and gains, equipment, and per-stage stat deltas. ItemName and EquipmentName turn catalog
 * indices into localised names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RoR2;
using StageDebrief.Core;
using StageDebrief.Data;
using StageDebrief.Tracking;
using UnityEngine;

namespace StageDebrief.UI
{
// One run rendered as readable text.
internal static class RecapText
{
    public static string ForLog(RunRecord run)
    {
        // A null run yields a fixed message instead of an empty string.
        if (run == null) return "StageDebrief: no run recorded.";
        StringBuilder sb = new StringBuilder();
        sb.AppendLine(string.Format("StageDebrief dump - {0}, {1}, {2}, {3} stage(s), {4} player(s)",
            run.DifficultyName, run.IsHost ? "host/solo" : "client", run.Ended ? "ended" : "in progress", run.Stages.Count, run.Players.Count));
        foreach (PlayerInfo player in run.Players.Values)
        {
            sb.AppendLine(string.Format("  Player: {0} ({1}){2}{3} key={4}",
                player.DisplayName, player.SurvivorName, player.IsLocal ? " [local]" : "", player.HasLeft ? " [left]" : "", player.Key));
        }
        foreach (StageRecord stage in run.Stages)
        {
            // Index is zero-based and shown plus one; intermissions show the word "Intermission"
            // instead of a stage number.
            sb.AppendLine(string.Format("== #{0} {1}: {2} ({3}) {4} {5}", stage.Index + 1,
                stage.IsIntermission ? "Intermission" : "Stage " + stage.StageNumber,
                stage.DisplayName, stage.SceneName, TrackedStats.Duration(stage.Duration), stage.Closed ? "closed" : "open"));
            var loot = stage.LootSummary();
            // The loot line is written only when the summary has at least one category.
            if (loot.Count > 0) sb.AppendLine("   loot: " + string.Join(", ", loot.Select(l => string.Format("{0} {1}/{2}", l.Category, l.Used, l.Present))) + string.Format(" (missed {0})", stage.LootMissed()));
            foreach (PlayerInfo player in run.Players.Values)
            {
                // A player with neither a start nor an end snapshot on this stage is skipped.
                if (!stage.Start.ContainsKey(player.Key) && !stage.End.ContainsKey(player.Key)) continue;
                PlayerSnapshot end = stage.EndOf(player.Key);
                // "+N" is the sum of all per-item gained counts; for example, 2 of one item and 1
                // of another gives +3.
                sb.AppendLine(string.Format("   {0}: items {1} (+{2}), money ${3}, stats {4}", player.DisplayName, end.TotalItems,
                    stage.ItemsGained(player.Key).Values.Sum(), end.Money, end.StatsAvailable ? "yes" : "no"));
                Dictionary<ItemIndex, int> gained = stage.ItemsGained(player.Key);
                if (gained.Count > 0) sb.AppendLine("     gained: " + string.Join(", ", gained.Select(g => ItemName(g.Key) + " x" + g.Value)));
                if (end.Equipment.Count > 0) sb.AppendLine("     equipment: " + string.Join(", ", end.Equipment.Select(EquipmentName)));
                List<string> stats = new List<string>();
                // Only stats marked Available are listed, each formatted by its own format from
                // the stage delta.
                foreach (TrackedStat stat in TrackedStats.All)
                    if (stat.Available) stats.Add(stat.Label + " " + TrackedStats.Format(stat.Format, stage.StatDelta(player.Key, stat.Key)));
                if (stats.Count > 0) sb.AppendLine("     this stage: " + string.Join(" | ", stats));
            }
        }
        return sb.ToString();
    }

    public static string ItemName(ItemIndex index)
    {
        ItemDef def = ItemCatalog.GetItemDef(index);
        // When the catalog has no def, or the def tests false as a Unity object, the enum value's
        // text is returned instead.
        return def ? Language.GetString(def.nameToken) : index.ToString();
    }

    public static string EquipmentName(EquipmentIndex index)
    {
        EquipmentDef def = EquipmentCatalog.GetEquipmentDef(index);
        return def ? Language.GetString(def.nameToken) : index.ToString();
    }
}
}
