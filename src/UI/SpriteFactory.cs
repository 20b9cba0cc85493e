/*
 * Rounded and RoundedOutline memoise sprites in two dictionaries and rebuild an entry whose sprite
 * has been destroyed. Build rasterises a rounded-square signed distance into white pixels whose
 * alpha holds the shape, so Image.color supplies the tint.
 */
using System.Collections.Generic;
using UnityEngine;

namespace StageDebrief.UI
{
// Rounded-rect sprites, built from a signed distance field and cached per (radius, thickness).
// 9-sliced with preserved border, so one small sprite stretches cleanly to any panel size.
internal static class SpriteFactory
{
    private static readonly Dictionary<int, Sprite> filled = new Dictionary<int, Sprite>();
    private static readonly Dictionary<int, Sprite> outlined = new Dictionary<int, Sprite>();

    public static Sprite Rounded(int radius)
    {
        // The !sprite test also catches a cached sprite that Unity has destroyed.
        if (!filled.TryGetValue(radius, out Sprite sprite) || !sprite)
        {
            sprite = Build(radius, 0f);
            filled[radius] = sprite;
        }
        return sprite;
    }

    public static Sprite RoundedOutline(int radius, int stroke = 1)
    {
        // For example, radius 8 with stroke 1 gives key 81.
        int key = radius * 10 + stroke;
        if (!outlined.TryGetValue(key, out Sprite sprite) || !sprite)
        {
            sprite = Build(radius, stroke);
            outlined[key] = sprite;
        }
        return sprite;
    }

    private static Sprite Build(int radius, float strokeWidth)
    {
        // Clamping keeps the texture between 8 and 134 pixels on a side.
        radius = Mathf.Clamp(radius, 1, 64);
        // Radius 8 gives a 22-pixel texture.
        int size = radius * 2 + 6;   // a little margin so the anti-aliased edge is not clipped

        Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
        {
            wrapMode = TextureWrapMode.Clamp,
            filterMode = FilterMode.Bilinear,
            name = "StageDebrief_Rounded_" + radius + (strokeWidth > 0 ? "_outline" : ""),
        };

        Color32[] pixels = new Color32[size * size];
        float half = size / 2f;
        // The half-width of the straight part of the square; with radius 8 and half 11, inner is
        // 1.
        float inner = half - 2f - radius;

        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                // A box distance measured from pixel centres: negative inside the shape, zero on
                // the edge, positive outside.
                float dx = Mathf.Abs(x + 0.5f - half) - inner;
                float dy = Mathf.Abs(y + 0.5f - half) - inner;
                float outside = new Vector2(Mathf.Max(dx, 0f), Mathf.Max(dy, 0f)).magnitude;
                float inside = Mathf.Min(Mathf.Max(dx, dy), 0f);
                float distance = outside + inside - radius;

                // Gives a one-pixel anti-aliased ramp: alpha is 1 at distance -0.5 or less and 0
                // at +0.5 or more.
                float alpha = Mathf.Clamp01(0.5f - distance);
                if (strokeWidth > 0f)
                {
                    // Subtracts the coverage of the shape shrunk by strokeWidth, which leaves a
                    // ring that wide.
                    float cut = Mathf.Clamp01(0.5f - (distance + strokeWidth));
                    alpha = Mathf.Clamp01(alpha - cut);
                }
                pixels[y * size + x] = new Color32(255, 255, 255, (byte)(alpha * 255f));
            }
        }

        tex.SetPixels32(pixels);
        // Releases the CPU copy, so the pixels can't be read back later.
        tex.Apply(updateMipmaps: false, makeNoLongerReadable: true);
        tex.hideFlags = HideFlags.HideAndDontSave;

        // The border equals the radius plus the 2-pixel margin, so the curved corners are never
        // stretched by slicing.
        float border = radius + 2f;
        Sprite sprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect,
            new Vector4(border, border, border, border));
        sprite.name = tex.name;
        sprite.hideFlags = HideFlags.HideAndDontSave;
        return sprite;
    }
}
}
