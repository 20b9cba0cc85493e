/*
 * Builds uGUI objects on the UI layer and configures them through extension-style helpers that
 * return the RectTransform for chaining. Rounded shapes use SpriteFactory sprites drawn as sliced
 * Images. Every graphic made here has raycastTarget off, so none of them blocks clicks.
 */
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace StageDebrief.UI
{
// UI building blocks: anchored rectangles, rounded fills, hairline outlines, and text.
internal static class UIFactory
{
    public static RectTransform Rect(string name, Transform parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform)) { layer = LayerIndex.ui.intVal };
        RectTransform rect = (RectTransform)go.transform;
        // worldPositionStays false keeps local values, so later offsets are relative to the
        // parent.
        rect.SetParent(parent, false);
        return rect;
    }

    /// <summary>
    /// Positive insets shrink the rect; Stretch(10, 0, 10, 0) gives offsetMin (10, 0) and offsetMax
    /// (-10, 0).
    /// </summary>
    public static RectTransform Stretch(this RectTransform rect, float left = 0f, float top = 0f, float right = 0f, float bottom = 0f)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = new Vector2(left, bottom);
        rect.offsetMax = new Vector2(-right, -top);
        return rect;
    }

    /// <summary>
    /// Measured down from the parent's top: top 20 and height 30 put the edges at -20 and -50.
    /// </summary>
    public static RectTransform TopBand(this RectTransform rect, float top, float height, float left = 0f, float right = 0f)
    {
        rect.anchorMin = new Vector2(0f, 1f);
        rect.anchorMax = new Vector2(1f, 1f);
        rect.pivot = new Vector2(0.5f, 1f);
        rect.offsetMin = new Vector2(left, -top - height);
        rect.offsetMax = new Vector2(-right, -top);
        return rect;
    }

    public static Image Panel(RectTransform rect, Color color, int radius)
    {
        Image image = rect.gameObject.AddComponent<Image>();
        image.sprite = SpriteFactory.Rounded(radius);
        // Sliced drawing uses the sprite's border so the corners keep their radius at any size.
        image.type = Image.Type.Sliced;
        image.color = color;
        image.raycastTarget = false;
        return image;
    }

    // Hairline border, rounded to match its panel. The stroke is baked into the sprite's signed distance field.
    public static Image Outline(RectTransform parent, Color color, int radius, int stroke = 1)
    {
        // A child stretched over the whole parent, drawn after the parent's own fill.
        RectTransform rect = Stretch(Rect("Border", parent));
        Image image = rect.gameObject.AddComponent<Image>();
        image.sprite = SpriteFactory.RoundedOutline(radius, stroke);
        image.type = Image.Type.Sliced;
        image.color = color;
        image.raycastTarget = false;
        return image;
    }

    public static Image Line(RectTransform parent, Color color)
    {
        // No sprite, so the rect fills with plain colour. Unity allows one Graphic per GameObject,
        // so the parent must not already have one.
        Image image = parent.gameObject.AddComponent<Image>();
        image.color = color;
        image.raycastTarget = false;
        return image;
    }

    // Position a top-anchored rect by top-left x/y and explicit size, which reads far better for a
    // layout you are tuning than the anchored-position + sizeDelta pair.
    public static RectTransform Place(this RectTransform rect, float x, float y, float width, float height)
    {
        // Anchor and pivot sit at the top-left and y grows downward: Place(10, 12, ...) sets
        // anchoredPosition to (10, -12).
        rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
        rect.pivot = new Vector2(0f, 1f);
        rect.anchoredPosition = new Vector2(x, -y);
        rect.sizeDelta = new Vector2(width, height);
        return rect;
    }

    // A rounded clip region. The mask's own rounded fill is shown as the background.
    public static RectTransform RoundedMask(string name, Transform parent, Color background, int radius)
    {
        RectTransform rect = Rect(name, parent);
        Image backing = rect.gameObject.AddComponent<Image>();
        backing.sprite = SpriteFactory.Rounded(radius);
        backing.type = Image.Type.Sliced;
        backing.color = background;
        backing.raycastTarget = false;
        // showMaskGraphic keeps the backing fill visible while children are clipped to its rounded
        // shape.
        rect.gameObject.AddComponent<Mask>().showMaskGraphic = true;
        return rect;
    }

    // A maskable thumbnail. RawImage rather than Image because scene previews are plain textures.
    public static RawImage Picture(RectTransform parent)
    {
        RawImage image = Stretch(Rect("Picture", parent)).gameObject.AddComponent<RawImage>();
        image.raycastTarget = false;
        // Starts fully transparent, so nothing shows until its colour is changed.
        image.color = Color.clear;
        return image;
    }

    public static TextMeshProUGUI Text(RectTransform rect, string text, float size, Color color,
        TextAlignmentOptions align = TextAlignmentOptions.TopLeft, FontStyles style = FontStyles.Normal)
    {
        HGTextMeshProUGUI label = rect.gameObject.AddComponent<HGTextMeshProUGUI>();
        label.text = text;
        label.fontSize = size;
        label.color = color;
        label.alignment = align;
        label.fontStyle = style;
        label.enableWordWrapping = true;
        // Text that does not fit is cut off with an ellipsis.
        label.overflowMode = TextOverflowModes.Ellipsis;
        label.richText = true;
        label.raycastTarget = false;
        return label;
    }
}
}
