/*
 * Registers three developer-console commands that print diagnostics, and each builds its text and
 * hands it to Write. debrief_dump renders the tracker's display run, meaning the live run or else
 * the last finished one. debrief_statnames lists every stat definition the game holds.
 * debrief_selftest reports the run timer, console state, whether a run exists and whether each
 * tracked stat name resolved.
 */
using System.Linq;
using System.Text;
using RoR2;
using RoR2.Stats;
using StageDebrief.Core;
using StageDebrief.Tracking;
using StageDebrief.UI;
using UnityEngine;

namespace StageDebrief.Debugging
{
    /// <summary>
    /// Console commands for inspecting what StageDebrief has recorded and how it sees the game.
    /// </summary>
    public static class Commands
    {
        [ConCommand(
            commandName = "debrief_dump",
            flags = ConVarFlags.None,
            helpText = "Prints everything StageDebrief has recorded for the current (or last) run.")]
        public static void Dump(ConCommandArgs args)
        {
            // When the plugin has no tracker, the null-conditional passes null straight to
            // RecapText.ForLog.
            Write(RecapText.ForLog(StageDebriefPlugin.Tracker?.DisplayRun));
        }

        [ConCommand(
            commandName = "debrief_statnames",
            flags = ConVarFlags.None,
            helpText = "Lists every stat name the game defines, to check StageDebrief's stat table.")]
        public static void StatNames(ConCommandArgs args)
        {
            StringBuilder sb = new StringBuilder("Stat names defined by the game:\n");
            // Null slots in the game's stat list are skipped so def.name is never read on a null
            // entry.
            foreach (StatDef def in StatDef.allStatDefs.Where(d => d != null))
            {
                sb.Append("  ").Append(def.name).Append('\n');
            }
            Write(sb.ToString());
        }

        [ConCommand(
            commandName = "debrief_selftest",
            flags = ConVarFlags.None,
            helpText = "Reports StageDebrief's view of the game: timer, console, stats.")]
        public static void SelfTest(ConCommandArgs args)
        {
            StringBuilder sb = new StringBuilder("StageDebrief self-test\n");
            sb.Append($"Run timer: {GameCompat.GetRunTime():0.0}s\n");
            sb.Append($"Console open: {GameCompat.IsConsoleOpen()}\n");
            sb.Append($"Run active: {(Run.instance ? "yes" : "no")}\n");
            // Reading TrackedStats.All resolves the stat table on first access, so this command
            // can itself trigger that lookup and its missing-stat warning.
            foreach (var stat in TrackedStats.All)
            {
                sb.Append($"  stat {stat.Key}: {(stat.Available ? "found" : "MISSING")}\n");
            }
            Write(sb.ToString());
        }

        private static void Write(string text)
        {
            // The text goes to two logs: the plugin's log source through Log, which drops it if
            // Init never ran, and Unity's Debug.Log.
            Log.Info(text);
            Debug.Log(text);
        }
    }
}
