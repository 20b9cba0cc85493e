using System;
using System.Collections.Generic;
using BepInEx.Logging;

namespace StageDebrief.Core
{
    /// <summary>Thin wrapper over the plugin's log source, with debug output behind a setting.</summary>
    internal static class Log
    {
        private static ManualLogSource source;
        /// <summary>
        /// Keys stay in this set for the whole process, so each key is reported at most once until
        /// the game restarts.
        /// </summary>
        private static readonly HashSet<string> reported = new HashSet<string>();

        internal static void Init(ManualLogSource logSource)
        {
            source = logSource;
        }

        internal static void Info(object message) => source?.LogInfo(message);

        internal static void Warn(object message) => source?.LogWarning(message);

        internal static void Error(object message) => source?.LogError(message);

        internal static void Debug(object message)
        {
            // Settings may not be loaded yet during startup; until then debug messages are
            // dropped.
            if (StageDebriefPlugin.Settings != null && StageDebriefPlugin.Settings.DebugLogging.Value)
            {
                source?.LogInfo($"[debug] {message}");
            }
        }

        /// <summary>
        /// Logs an unexpected exception once per call site per game session, so a failure
        /// that repeats every frame is not logged every frame.
        /// </summary>
        /// <param name="key">Stable name for the call site, e.g. "tracker-runstart".</param>
        /// <param name="e">The unexpected exception.</param>
        internal static void ErrorOnce(string key, Exception e)
        {
            // Add returns false for a key already present, and that is how repeats are skipped.
            if (!reported.Add(key))
            {
                return;
            }
            source?.LogError($"[{key}] {e}");
        }

        /// <summary>
        /// Shares the key set with ErrorOnce, so a key used for a warning also suppresses an error
        /// with the same key.
        /// </summary>
        internal static void WarnOnce(string key, string message)
        {
            if (!reported.Add(key))
            {
                return;
            }
            source?.LogWarning(message);
        }
    }
}
