/*
 * Declares the plugin's user settings and binds each one to a BepInEx config file under the
 * General, Layout, Animation and Debug sections. The constructor binds everything once against the
 * given ConfigFile, and callers then read or write each entry's Value. Every float setting carries
 * an AcceptableValueRange, so BepInEx clamps any out-of-range value to the nearest limit.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace StageDebrief.Core
{
    internal sealed class PluginConfig
    {
        public readonly ConfigEntry<bool> AutoShowOnExit;
        public readonly ConfigEntry<float> AutoHideAfter;
        public readonly ConfigEntry<KeyboardShortcut> ShowKey;

        public readonly ConfigEntry<float> UiScale;        // 0.6 .. 1.5
        public readonly ConfigEntry<float> VerticalOffset; // -0.35 .. 0.35
        public readonly ConfigEntry<float> PanelOpacity;   // 0.6 .. 1.0
        public readonly ConfigEntry<AnimationMode> Animations;
        public readonly ConfigEntry<float> AnimationSpeed; // 0.5 .. 2.0

        public readonly ConfigEntry<bool> DebugLogging;

        public PluginConfig(ConfigFile config)
        {
            // Each stored value is identified by its section and key strings, not by the field
            // name, so editing a string starts a fresh entry at its default and leaves the old
            // user value ignored.
            AutoShowOnExit = config.Bind(
                "General",
                "Show when leaving a stage",
                true,
                "Shows the debrief automatically when the teleporter (or any stage exit) starts taking you out. "
                + "It hides when the next stage loads.");

            // A hand-edited 0 is clamped up to 5, and 300 is clamped down to 120.
            AutoHideAfter = config.Bind(
                "General",
                "Auto-hide after seconds",
                30f,
                new ConfigDescription(
                    "Safety limit: hides the automatic debrief after this many seconds even if the next stage has not loaded yet.",
                    new AcceptableValueRange<float>(5f, 120f)));

            // The default is F6 on its own, with no modifier keys required.
            ShowKey = config.Bind(
                "General",
                "Peek key",
                new KeyboardShortcut(KeyCode.F6),
                "Shows or hides the debrief for the current stage at any time.");

            UiScale = config.Bind(
                "Layout",
                "UI scale",
                1f,
                new ConfigDescription(
                    "Overall size of the debrief.",
                    new AcceptableValueRange<float>(0.6f, 1.5f)));

            // For example, the default 0.08 on a screen 1080 pixels tall places the panel about 86
            // pixels above centre.
            VerticalOffset = config.Bind(
                "Layout",
                "Vertical position",
                0.08f,
                new ConfigDescription(
                    "Where the debrief sits: 0 is the screen centre, positive moves it up, negative down (fraction of screen height).",
                    new AcceptableValueRange<float>(-0.35f, 0.35f)));

            // The lower bound keeps the background at least 60 percent opaque, so it can never be
            // made fully transparent.
            PanelOpacity = config.Bind(
                "Layout",
                "Panel opacity",
                0.92f,
                new ConfigDescription(
                    "Background opacity.",
                    new AcceptableValueRange<float>(0.6f, 1f)));

            Animations = config.Bind(
                "Animation",
                "Animations",
                AnimationMode.Full,
                "Full: slide, fade and count-up numbers. Reduced: fade only. Off: instant.");

            // Valid multipliers run from half speed to double speed, and anything outside that
            // range is clamped.
            AnimationSpeed = config.Bind(
                "Animation",
                "Speed multiplier",
                1f,
                new ConfigDescription(
                    "Higher is faster.",
                    new AcceptableValueRange<float>(0.5f, 2f)));

            DebugLogging = config.Bind(
                "Debug",
                "Verbose logging",
                false,
                "Writes extra tracking details to the BepInEx log. Useful when reporting a bug.");
        }
    }

    internal enum AnimationMode
    {
        Full,
        Reduced,
        Off
    }
}
