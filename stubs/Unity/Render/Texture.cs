// Stand-in for UnityEngine textures, Sprite, Graphics and GL (a texture keeps its size and pixels; nothing is drawn).
using System;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, ARGBFloat = 11 }

    public partial class Texture : Object
    {
        internal int m_Width, m_Height;
        public virtual int width => m_Width;
        public virtual int height => m_Height;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public partial class Texture2D : Texture
    {
        Color[] m_Pixels;
        Texture2D m_PixelsOf;
        byte[] m_Encoded;
        static Texture2D s_White;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("Texture dimensions must be positive");
            name = "";
            Resize(width, height);
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (s_White == null)
                {
                    s_White = new Texture2D(4, 4) { name = "UnityWhite" };
                    for (int i = 0; i < s_White.m_Pixels.Length; i++) s_White.m_Pixels[i] = Color.white;
                }
                return s_White;
            }
        }

        void Resize(int w, int h) { m_Width = w; m_Height = h; m_Pixels = new Color[w * h]; m_PixelsOf = this; }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            // A shallow copy (Instantiate) shares the pixels until it first writes.
            if (!ReferenceEquals(m_PixelsOf, this)) { m_Pixels = (Color[])m_Pixels.Clone(); m_PixelsOf = this; }
            m_Pixels[y * m_Width + x] = color;
        }

        public Color GetPixel(int x, int y)
        {
            // Coordinates out of range are always clamped to the edge, whereas Unity clamps or
            // repeats them by the texture's wrap mode, which is Repeat by default.
            x = Mathf.Clamp(x, 0, m_Width - 1);
            y = Mathf.Clamp(y, 0, m_Height - 1);
            return m_Pixels[y * m_Width + x];
        }

        public void Apply() { }

        // The image is not decoded: a PNG's header gives the new size, the bytes are kept; data that is
        // neither PNG nor JPEG fails and leaves an 8x8 texture, as Unity does.
        public bool LoadImage(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            bool png = data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            bool jpg = data.Length >= 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF;
            // A JPEG is accepted but the texture keeps its old size, whereas Unity resizes it to
            // the decoded image.
            if (png)
            {
                int w = BigEndian(data, 16), h = BigEndian(data, 20);
                if (w > 0 && h > 0) Resize(w, h);
            }
            else if (!jpg) { Resize(8, 8); return false; }
            m_Encoded = data;
            return true;
        }

        static int BigEndian(byte[] b, int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
    }

    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            name = "";
            m_Width = width;
            m_Height = height;
        }

        /// <summary>
        /// A new texture comes back on every call, whereas Unity may return one that was handed to
        /// ReleaseTemporary earlier.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
            => new RenderTexture(width, height, depthBuffer, format);

        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        internal Rect m_Rect;
        internal Vector2 m_Pivot;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (ReferenceEquals(texture, null)) throw new ArgumentNullException(nameof(texture));
            if (rect.x < 0 || rect.y < 0 || rect.x + rect.width > texture.width || rect.y + rect.height > texture.height)
                throw new ArgumentException("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height
                    + ") from a " + texture.width + "x" + texture.height + " texture.");
            return new Sprite { texture = texture, m_Rect = rect, m_Pivot = pivot, name = "" };
        }
    }

    public static partial class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static partial class GL
    {
        public static bool invertCulling { get; set; }
    }
}
