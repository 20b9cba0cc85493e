// Stand-in for the Unity engine (UnityEngine), not the real library: textures that keep their size
// and pixels, and sprites that keep their texture and border.
namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum FilterMode
    {
        Point,
        Bilinear
    }

    public enum SpriteMeshType
    {
        FullRect
    }

    public class Texture : Object
    {
        public int width { get; protected set; }

        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public TextureWrapMode wrapMode { get; set; }

        public FilterMode filterMode { get; set; }

        /// <summary>Whether the pixels may still be read or written; Apply can turn this off.</summary>
        private bool readable = true;

        public void SetPixels32(Color32[] colors)
        {
            if (readable)
            {
                pixels = (Color32[])colors.Clone();
            }
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            readable = !makeNoLongerReadable;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude,
            SpriteMeshType meshType, Vector4 border)
        {
            return new Sprite { texture = texture, border = border };
        }
    }
}
