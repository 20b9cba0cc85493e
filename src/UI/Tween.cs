/*
 * Run is a coroutine that calls step with eased progress every frame and always ends with step(1)
 * and then onDone. ScaledDuration applies the animation settings, and a missing Settings object
 * means defaults.
 */
using System;
using System.Collections;
using StageDebrief.Core;
using UnityEngine;

namespace StageDebrief.UI
{
// Small coroutine tween helper. Uses unscaled time so animations still play while the game is paused.
internal static class Tween
{
    // Ease-out cubic — fast start, gentle landing.
    public static float EaseOutCubic(float t)
    {
        // Inputs outside 0 to 1 give 0 or 1. At t 0.5, the result is 1 - 0.125 = 0.875.
        t = 1f - Mathf.Clamp01(t);
        return 1f - t * t * t;
    }

    public static float ScaledDuration(float seconds)
    {
        PluginConfig settings = StageDebriefPlugin.Settings;
        if (settings == null) return seconds;
        if (settings.Animations.Value == AnimationMode.Off) return 0f;
        // Speed is floored at 0.1: 0.6 s at speed 2 becomes 0.3 s, and speed 0 gives 6 s.
        return seconds / Mathf.Max(0.1f, settings.AnimationSpeed.Value);
    }

    public static bool MotionEnabled => StageDebriefPlugin.Settings == null ||
                                        StageDebriefPlugin.Settings.Animations.Value == AnimationMode.Full;

    public static IEnumerator Run(float seconds, Action<float> step, Action onDone = null)
    {
        float duration = ScaledDuration(seconds);
        // With animations off, the end state is applied in the same frame and onDone still runs.
        if (duration <= 0f)
        {
            step(1f);
            onDone?.Invoke();
            yield break;
        }

        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            step(EaseOutCubic(elapsed / duration));
            yield return null;
        }
        // The loop can stop just short of or past full progress, so this explicit final step
        // guarantees the end value.
        step(1f);
        onDone?.Invoke();
    }
}
}
