using System;
using BepInEx;
using UnityEngine;
using StageDebrief.Core;
using StageDebrief.Tracking;
using StageDebrief.UI;

namespace StageDebrief
{
    /// <summary>
    /// StageDebrief — shows a clean end-of-stage report as you leave each stage:
    /// loot gained, damage dealt / taken, money, bosses and kills.
    /// Pure information: no menus to break, nothing touches gameplay.
    /// The configured show key toggles the summary any time.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public sealed class StageDebriefPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.stagedebrief.stagedebrief";
        public const string PluginName = "StageDebrief";
        public const string PluginVersion = "1.1.0";

        internal static PluginConfig Settings { get; private set; }
        internal static RunTracker Tracker { get; private set; }

        private DebriefPanel panel;

        private void Awake()
        {
            // Logging is set up first because everything after it may log.
            Log.Init(Logger);
            Settings = new PluginConfig(Config);
            Tracker = new RunTracker();
            // The tracker is created and enabled before the panel exists, so it records from the
            // start.
            Tracker.Enable();

            // Keep the UI alive across scene loads (stage transitions).
            var go = new GameObject("StageDebrief.UI");
            // Without this the panel would be destroyed at the first stage change.
            UnityEngine.Object.DontDestroyOnLoad(go);
            panel = go.AddComponent<DebriefPanel>();

            Log.Info($"{PluginName} {PluginVersion} loaded. " +
                     $"Shows automatically when you leave a stage; {Settings.ShowKey.Value} to peek.");
        }

        private void Update()
        {
            try
            {
                // Unscaled time keeps tracking running while the game is paused or slowed.
                Tracker.Tick(Time.unscaledTime);
                if (panel)
                {
                    if (Settings.ShowKey.Value.IsDown())
                        panel.ToggleManual();
                }
            }
            catch (Exception e)
            {
                // Logged once per key, so a fault that repeats every frame does not flood the log.
                Log.ErrorOnce("plugin-update", e);
            }
        }

        private void OnDestroy()
        {
            Tracker?.Disable();
            if (panel) UnityEngine.Object.Destroy(panel.gameObject);
        }
    }
}
