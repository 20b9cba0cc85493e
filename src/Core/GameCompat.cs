using System;
using RoR2;
using RoR2.Stats;
using RoR2.UI;
using UnityEngine;

namespace StageDebrief.Core
{
    /// <summary>
    /// One place for every call that differs across game versions, so a break after a
    /// patch is a one-file fix.
    /// </summary>
    internal static class GameCompat
    {
        /// <summary>Current run time from Run's stopwatch, or 0 outside a run.</summary>
        public static float GetRunTime()
        {
            var run = Run.instance;
            // The run object is tested through Unity's bool conversion, so a destroyed run also
            // reads as 0.
            return run ? run.GetRunStopwatch() : 0f;
        }

        /// <summary>A tracked stat's value, or 0 if the sheet or definition is missing.</summary>
        public static double ReadStat(StatSheet sheet, StatDef def)
        {
            if (sheet == null || def == null)
            {
                return 0;
            }
            // Returns a double so damage and gold totals above the int range keep their value.
            return sheet.GetStatValueAsDouble(def);
        }

        /// <summary>Whether the developer console is open.</summary>
        public static bool IsConsoleOpen()
        {
            try
            {
                // Any exception is logged once and then treated as "closed", so a broken call does
                // not flood the log every time this is polled.
                return ConsoleWindow.IsShown();
            }
            catch (Exception unexpected)
            {
                Log.ErrorOnce("compat-console", unexpected);
                return false;
            }
        }

        /// <summary>
        /// The teleporter's current activation state, as text, or empty if there is no
        /// teleporter in the stage.
        /// </summary>
        public static string TeleporterState()
        {
            var teleporter = TeleporterInteraction.instance;
            // The empty string is the "no teleporter" value that RunTracker compares against.
            return teleporter ? teleporter.activationState.ToString() : "";
        }

        /// <summary>
        /// Whether the stage is advancing: its advance time is a valid number past its entry time.
        /// </summary>
        public static bool StageAdvancing()
        {
            var stage = Stage.instance;
            if (!stage)
            {
                return false;
            }
            float advanceTime = stage.Network_stageAdvanceTime;
            // A NaN or infinite advance time means no advance is scheduled, and NaN would
            // otherwise compare false anyway.
            if (float.IsNaN(advanceTime) || float.IsInfinity(advanceTime))
            {
                return false;
            }
            return advanceTime > stage.Network_entryTime;
        }

        /// <summary>True for scenes whose scene type's name contains "Intermission".</summary>
        public static bool IsIntermission(SceneDef sceneDef)
        {
            if (!sceneDef)
            {
                return false;
            }
            // Matched case-insensitively on the enum's text, so no specific enum member is
            // required.
            return sceneDef.sceneType.ToString().IndexOf("Intermission", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>Whether a scene is one the run can be on, as opposed to a menu or cutscene.</summary>
        public static bool IsPlayableScene(SceneDef sceneDef)
        {
            return sceneDef && sceneDef.sceneType != SceneType.Menu && sceneDef.sceneType != SceneType.Cutscene;
        }
    }
}
