// Stand-in for Unity UI (UnityEngine.UI), not the real library: the drawn components keep what is
// set, and the screen printer shows them.
using System.Globalization;
using System.Text;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;

        public bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform => (RectTransform)transform;

        /// <summary>What the screen printer shows of this graphic, or null.</summary>
        internal virtual string Content => null;

        internal static string Describe(Texture texture)
        {
            return texture ? $"{texture.name} {texture.width}x{texture.height}" : null;
        }
    }

    public sealed class Image : Graphic
    {
        public enum Type
        {
            Simple,
            Sliced
        }

        public Sprite sprite { get; set; }

        public Type type { get; set; }

        public bool preserveAspect { get; set; }

        internal override string Content => sprite ? "sprite " + Describe(sprite.texture) : null;
    }

    public sealed class RawImage : Graphic
    {
        public Texture texture { get; set; }

        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        internal override string Content => texture ? "texture " + Describe(texture) : null;
    }

    /// <summary>
    /// This Mask only stores showMaskGraphic and clips nothing, unlike Unity's Mask, which hides
    /// children outside its graphic; the printer lists those children as well.
    /// </summary>
    public sealed class Mask : MonoBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    public sealed class GraphicRaycaster : MonoBehaviour
    {
    }

    /// <summary>
    /// This scaler only stores its settings, unlike Unity's CanvasScaler, which rescales the
    /// canvas; layout here is measured against the fixed root size in RectTransform.
    /// </summary>
    public sealed class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode
        {
            ScaleWithScreenSize
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight
        }

        public ScaleMode uiScaleMode { get; set; }

        public ScreenMatchMode screenMatchMode { get; set; }

        public Vector2 referenceResolution { get; set; }

        public float matchWidthOrHeight { get; set; }
    }

    /// <summary>
    /// The renderer's stand-in: prints each active canvas and its visible objects as an indented
    /// tree, with position and size from the parent's top-left, scale, alpha, and text or picture.
    /// </summary>
    public static class ScreenPrinter
    {
        public static string Print()
        {
            var screen = new StringBuilder();
            foreach (GameObject go in GameObject.all)
            {
                if (go.activeInHierarchy && go.GetComponent<Canvas>())
                {
                    Describe(go.transform, 0, 1f, screen);
                }
            }
            return screen.Length == 0 ? "(nothing on screen)" : screen.ToString().TrimEnd();
        }

        private static void Describe(Transform transform, int depth, float alpha, StringBuilder screen)
        {
            GameObject go = transform.gameObject;
            CanvasGroup group = go.GetComponent<CanvasGroup>();
            alpha *= group ? group.alpha : 1f;
            if (!go.activeSelf || alpha <= 0f)
            {
                return;
            }
            screen.Append(' ', depth * 2).Append(go.name);
            if (transform is RectTransform rect)
            {
                Vector2 at = rect.TopLeftInParent;
                screen.Append(Format(" ({0:0.#}, {1:0.#}) {2:0.#}x{3:0.#}", at.x, at.y, rect.rect.width, rect.rect.height));
            }
            if (transform.localScale.x != 1f)
            {
                screen.Append(Format(" scale {0:0.##}", transform.localScale.x));
            }
            Graphic graphic = go.GetComponent<Graphic>();
            float shown = alpha * (graphic ? graphic.color.a : 1f);
            if (shown < 1f)
            {
                screen.Append(Format(" alpha {0:0.##}", shown));
            }
            string content = graphic ? graphic.Content : null;
            if (content != null)
            {
                screen.Append(' ').Append(content);
            }
            screen.AppendLine();
            foreach (Transform child in transform.children)
            {
                Describe(child, depth + 1, alpha, screen);
            }
        }

        private static string Format(string format, params object[] values)
        {
            return string.Format(CultureInfo.InvariantCulture, format, values);
        }
    }
}
