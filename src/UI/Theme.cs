/*
 * Static design constants: type sizes, spacing, motion times in seconds, and palette colours built
 * from packed RGB integers or translucent overlays.
 */
using UnityEngine;

namespace StageDebrief.UI
{
// One place for the whole look: sizes, motion timings and colours.
internal static class Theme
{
    // Type scale.
    public const float TitleSize = 30f;
    public const float HeadingSize = 15f;
    public const float BodySize = 13.5f;
    public const float CaptionSize = 11.5f;

    // Shape.
    public const float CornerRadius = 10f;
    public const float Padding = 24f;
    public const float Gap = 16f;
    public const float TileHeight = 72f;
    public const float ItemSlot = 40f;
    public const float ThumbWidth = 64f;
    public const float ThumbHeight = 40f;

    // Motion.
    public const float OpenDuration = 0.24f;
    public const float CloseDuration = 0.18f;
    public const float SlideDistance = 24f;
    /// <summary>
    /// Seconds for StatTile's count-up, passed through Tween.ScaledDuration.
    /// </summary>
    public const float CountUpDuration = 0.6f;

    /// <summary>
    /// Returns six hex digits; alpha is dropped.
    /// </summary>
    public static string ToHex(Color c) => ColorUtility.ToHtmlStringRGB(c);

    /// <summary>
    /// Unpacks 0xRRGGBB into opaque colour channels: 0x0D1014 gives 13/255, 16/255 and 20/255 with
    /// alpha 1.
    /// </summary>
    private static Color Hex(int rgb) =>
        new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f, 1f);

    public static readonly Color Panel = Hex(0x0D1014);
    public static readonly Color PanelRaised = Hex(0x161A20);
    /// <summary>
    /// Translucent white, so it lightens whatever lies underneath instead of being a fixed colour.
    /// </summary>
    public static readonly Color Border = new Color(1f, 1f, 1f, 0.08f);
    public static readonly Color Divider = new Color(1f, 1f, 1f, 0.06f);
    public static readonly Color Shadow = new Color(0f, 0f, 0f, 0.45f);

    public static readonly Color TextPrimary = Hex(0xE8E6E1);
    public static readonly Color TextSecondary = Hex(0x9AA0A8);
    public static readonly Color TextMuted = Hex(0x646A72);
    public static readonly Color Accent = Hex(0xE2B857);
    public static readonly Color Good = Hex(0x7BC67E);
    public static readonly Color Warn = Hex(0xE6A94A);
    public static readonly Color Bad = Hex(0xE0625B);

    /// <summary>
    /// Width and height in UI units.
    /// </summary>
    public static readonly Vector2 DebriefSize = new Vector2(780f, 400f);
}
}
