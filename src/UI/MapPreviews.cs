using System;
using RoR2;
using UnityEngine;
using UnityEngine.UI;

namespace StageDebrief.UI
{
/// <summary>
/// Scene previews and item icons go through AssetCache keyed by a prefixed name, so scene and item
/// keys never collide.
/// </summary>
internal static class MapPreviews
{
    public static Texture Get(SceneDef sceneDef, Action<Texture> onLoaded)
    {
        // Null or destroyed defs return null and never register a load callback.
        if (!sceneDef) return null;
        Texture preload = sceneDef.previewTexture;
        return AssetCache<Texture>.Get("scene:" + sceneDef.cachedName, sceneDef.previewTextureReference, preload, onLoaded);
    }

    public static Sprite ItemIcon(ItemDef itemDef, Action<Sprite> onLoaded)
    {
        if (!itemDef) return null;
        Sprite preload = itemDef.GetIcon();
        // Items are keyed by numeric index rather than name, so "item:" plus the index is unique
        // per catalog entry.
        return AssetCache<Sprite>.Get("item:" + ((int)itemDef.itemIndex), itemDef.GetIconReference(), preload, onLoaded);
    }

    // Fit a texture into a rect without distortion: scale to cover and crop the overflow via uvRect.
    public static void FitCrop(RawImage image, Texture texture)
    {
        image.texture = texture;
        if (!texture) return;
        Vector2 size = image.rectTransform.rect.size;
        // A zero-height rect or texture falls back to aspect 1 so the division never runs on zero.
        float rectAspect = size.y > 0 ? size.x / size.y : 1f;
        float texAspect = texture.height > 0 ? (float)texture.width / texture.height : 1f;
        // A wider texture keeps full height and crops the sides. Example: a 2:1 texture in a 1:1
        // rect gives w = 0.5, showing u 0.25 to 0.75.
        if (texAspect > rectAspect)
        {
            float w = rectAspect / texAspect;   // show a horizontal band of the texture
            image.uvRect = new Rect((1f - w) / 2f, 0f, w, 1f);
        }
        else
        {
            float h = texAspect / rectAspect;   // show a vertical band
            image.uvRect = new Rect(0f, (1f - h) / 2f, 1f, h);
        }
    }
}
}
