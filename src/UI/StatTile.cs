/*
 * Builds a tile from UIFactory pieces and attaches this component, which sets the value and label
 * texts; the fields are filled only through Create. SetValue stores a target and either counts up
 * from zero in Update using unscaled time, or renders the value at once. SetUnavailable shows a
 * dash and stops Update from rendering.
 */
using StageDebrief.Core;
using StageDebrief.Tracking;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace StageDebrief.UI
{
// A value card: the number on top, a small uppercase label underneath.
internal sealed class StatTile : MonoBehaviour
{
    private TextMeshProUGUI valueText;
    private TextMeshProUGUI labelText;
    private StatFormat format;
    private double from;
    private double target;
    private float startTime;
    private float duration;
    private bool unavailable;

    public static StatTile Create(RectTransform parent, float x, float y, float width, float height)
    {
        RectTransform root = UIFactory.Place(UIFactory.Rect("Tile", parent), x, y, width, height);
        UIFactory.Panel(root, Theme.PanelRaised, 8);
        UIFactory.Outline(root, Theme.Border, 8);

        StatTile tile = root.gameObject.AddComponent<StatTile>();

        // The value is placed 12 units below the top and the label 26 units above the bottom, so
        // the layout follows the height passed in.
        RectTransform valueRect = UIFactory.Place(UIFactory.Rect("Value", root), 10f, 12f, width - 20f, 30f);
        tile.valueText = UIFactory.Text(valueRect, "0", 20f, Theme.TextPrimary, TextAlignmentOptions.MidlineLeft, FontStyles.Bold);
        tile.valueText.enableWordWrapping = false;
        // Auto-sizing shrinks long numbers from 20 down to 14 so they fit on one line.
        tile.valueText.enableAutoSizing = true;
        tile.valueText.fontSizeMin = 14f;
        tile.valueText.fontSizeMax = 20f;

        RectTransform labelRect = UIFactory.Place(UIFactory.Rect("Label", root), 10f, height - 26f, width - 20f, 16f);
        tile.labelText = UIFactory.Text(labelRect, "", Theme.CaptionSize, Theme.TextMuted, TextAlignmentOptions.MidlineLeft);
        tile.labelText.enableWordWrapping = false;
        tile.labelText.characterSpacing = 2f;

        return tile;
    }

    public void SetLabel(string label)
    {
        // A null label throws here.
        labelText.text = label.ToUpperInvariant();
    }

    public void SetValue(double value, StatFormat valueFormat, bool animate)
    {
        unavailable = false;
        format = valueFormat;
        target = value;
        // Animates only when motion is fully enabled.
        if (animate && Tween.MotionEnabled)
        {
            from = 0;                        // count up from zero
            startTime = Time.unscaledTime;
            duration = Tween.ScaledDuration(Theme.CountUpDuration);
        }
        else
        {
            from = value;
            duration = 0f;
        }
        // With no animation this renders the target at once; otherwise it renders 0, the starting
        // value.
        Render(duration <= 0f ? 1f : 0f);
    }

    public void SetUnavailable()
    {
        unavailable = true;
        valueText.text = "—";
        valueText.color = Theme.TextMuted;
    }

    private void Update()
    {
        // A zero duration marks a finished or unanimated tile.
        if (unavailable || duration <= 0f) return;
        float p = (Time.unscaledTime - startTime) / duration;
        Render(Tween.EaseOutCubic(p));
        // EaseOutCubic clamps p to 1, so the final frame shows exactly the target before the
        // animation stops.
        if (p >= 1f) duration = 0f;
    }

    private void Render(float t)
    {
        // With from 0, target 250 and t 0.5, this shows 125.
        double shown = from + (target - from) * Mathf.Clamp01(t);
        // Count values are rounded so a count-up never shows fractions.
        if (format == StatFormat.Count) shown = System.Math.Round(shown);
        valueText.text = TrackedStats.Format(format, shown);
        valueText.color = Theme.TextPrimary;
    }
}
}
