// Stand-in for UnityEngine's Texture, Texture2D, RenderTexture and their enums (engine stand-in; see README).
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2,
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7,
    }

    public enum RenderTextureReadWrite
    {
        Default = 0,
    }

    /// <summary>Base of every texture: size and sampling settings, nothing drawn.</summary>
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
    }

    /// <summary>
    /// A texture with a real pixel buffer (Color32, rows bottom-up as in Unity). LoadImage decodes
    /// PNG/JPG (and what else stb_image reads), EncodeToPNG/EncodeToJPG encode it.
    /// </summary>
    public class Texture2D : Texture
    {
        private int m_Width;
        private int m_Height;
        private Color32[] m_Pixels;

        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false)
        {
        }

        /// <summary>
        /// mipmap and linear are ignored in this stub: the texture holds one level of 8-bit pixels,
        /// with no mip chain and no color-space handling.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            if (width < 0 || height < 0)
                throw new ArgumentException("Texture2D: negative size " + width + "x" + height);
            m_Width = width;
            m_Height = height;
            this.format = format;
            m_Pixels = new Color32[width * height];
        }

        public override int width
        {
            get { return m_Width; }
            set { throw new NotSupportedException("Texture2D.width is read-only; use Resize."); }
        }

        public override int height
        {
            get { return m_Height; }
            set { throw new NotSupportedException("Texture2D.height is read-only; use Resize."); }
        }

        // ---- conversions (kept local so that nothing depends on Color<->Color32 operators)
        internal static Color ToColor(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }

        internal static Color32 ToColor32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        private static byte ToByte(float f)
        {
            if (float.IsNaN(f) || f <= 0f) return 0;
            if (f >= 1f) return 255;
            return (byte)Math.Round(f * 255f);
        }

        // ---- pixel access
        private int Wrap(int v, int size)
        {
            if (size <= 0) return 0;
            if (wrapMode == TextureWrapMode.Clamp)
                return v < 0 ? 0 : (v >= size ? size - 1 : v);
            int m = v % size;
            return m < 0 ? m + size : m;
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Pixels.Length == 0) return new Color(0f, 0f, 0f, 0f);
            return ToColor(m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)]);
        }

        public Color GetPixelBilinear(float u, float v)
        {
            if (m_Pixels.Length == 0) return new Color(0f, 0f, 0f, 0f);
            float fx = u * m_Width - 0.5f;
            float fy = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(fx);
            int y0 = (int)Math.Floor(fy);
            float tx = fx - x0;
            float ty = fy - y0;
            Color c00 = GetPixel(x0, y0), c10 = GetPixel(x0 + 1, y0);
            Color c01 = GetPixel(x0, y0 + 1), c11 = GetPixel(x0 + 1, y0 + 1);
            return new Color(
                Lerp2(c00.r, c10.r, c01.r, c11.r, tx, ty),
                Lerp2(c00.g, c10.g, c01.g, c11.g, tx, ty),
                Lerp2(c00.b, c10.b, c01.b, c11.b, tx, ty),
                Lerp2(c00.a, c10.a, c01.a, c11.a, tx, ty));
        }

        private static float Lerp2(float a, float b, float c, float d, float tx, float ty)
        {
            float top = a + (b - a) * tx;
            float bottom = c + (d - c) * tx;
            return top + (bottom - top) * ty;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            // Each pixel keeps all four channels whatever the format is, so an RGB24 texture here
            // reads back the alpha last written, where Unity stores no alpha and reads back 1.
            m_Pixels[y * m_Width + x] = ToColor32(color);
        }

        public Color[] GetPixels()
        {
            Color[] result = new Color[m_Pixels.Length];
            for (int i = 0; i < result.Length; i++)
                result[i] = ToColor(m_Pixels[i]);
            return result;
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            Color[] result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = ToColor(m_Pixels[(y + j) * m_Width + x + i]);
            return result;
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])m_Pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException("colors");
            if (colors.Length < m_Pixels.Length)
                throw new ArgumentException("Texture2D.SetPixels: array size is smaller than the texture");
            for (int i = 0; i < m_Pixels.Length; i++)
                m_Pixels[i] = ToColor32(colors[i]);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Texture2D.SetPixels: array size is smaller than the block");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    m_Pixels[(y + j) * m_Width + x + i] = ToColor32(colors[j * blockWidth + i]);
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null) throw new ArgumentNullException("colors");
            if (colors.Length < m_Pixels.Length)
                throw new ArgumentException("Texture2D.SetPixels32: array size is smaller than the texture");
            Array.Copy(colors, m_Pixels, m_Pixels.Length);
        }

        private void CheckBlock(int x, int y, int w, int h)
        {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_Width || y + h > m_Height)
                throw new ArgumentException("Texture2D: block " + x + "," + y + " " + w + "x" + h +
                    " is outside the " + m_Width + "x" + m_Height + " texture");
        }

        /// <summary>Uploads to the GPU in Unity; here the buffer is the texture, so nothing to do.</summary>
        public void Apply()
        {
        }

        /// <summary>
        /// updateMipmaps is ignored because this stub keeps no mip levels.
        /// </summary>
        public void Apply(bool updateMipmaps)
        {
        }

        /// <summary>
        /// makeNoLongerReadable is ignored in this stub: the pixels stay readable and writable,
        /// while in Unity later reads and writes of the pixels fail.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        /// <summary>Like Unity: new size, contents undefined (here cleared).</summary>
        public bool Resize(int width, int height)
        {
            if (width < 0 || height < 0) return false;
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color32[width * height];
            return true;
        }

        // ---- image files
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                // On data that cannot be decoded, the texture here is left as it was and false is
                // returned; Unity also returns false but replaces the contents with its small
                // placeholder image.
                return false;
            }
            if (image == null || image.Data == null) return false;
            SetFromTopDownRgba(image.Data, image.Width, image.Height);
            bool hasAlpha = image.SourceComp == StbImageSharp.ColorComponents.RedGreenBlueAlpha ||
                            image.SourceComp == StbImageSharp.ColorComponents.GreyAlpha;
            format = hasAlpha ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            return true;
        }

        /// <summary>Fills the texture from RGBA bytes whose first row is the top of the image.</summary>
        internal void SetFromTopDownRgba(byte[] rgba, int w, int h)
        {
            m_Width = w;
            m_Height = h;
            m_Pixels = new Color32[w * h];
            for (int row = 0; row < h; row++)
            {
                int src = (h - 1 - row) * w * 4;
                int dst = row * w;
                for (int i = 0; i < w; i++, src += 4)
                    m_Pixels[dst + i] = new Color32(rgba[src], rgba[src + 1], rgba[src + 2], rgba[src + 3]);
            }
        }

        private byte[] TopDownBytes(int components)
        {
            byte[] bytes = new byte[m_Width * m_Height * components];
            int k = 0;
            for (int row = m_Height - 1; row >= 0; row--)
            {
                int src = row * m_Width;
                for (int i = 0; i < m_Width; i++)
                {
                    Color32 c = m_Pixels[src + i];
                    bytes[k++] = c.r;
                    bytes[k++] = c.g;
                    bytes[k++] = c.b;
                    if (components == 4) bytes[k++] = c.a;
                }
            }
            return bytes;
        }

        public byte[] EncodeToPNG()
        {
            if (m_Width == 0 || m_Height == 0) return null;
            bool alpha = format != TextureFormat.RGB24;
            using (MemoryStream ms = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(TopDownBytes(alpha ? 4 : 3), m_Width, m_Height,
                    alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, ms);
                return ms.ToArray();
            }
        }

        /// <summary>Quality 75, as Unity's default.</summary>
        public byte[] EncodeToJPG()
        {
            if (m_Width == 0 || m_Height == 0) return null;
            const int quality = 75;
            using (MemoryStream ms = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WriteJpg(TopDownBytes(3), m_Width, m_Height,
                    StbImageWriteSharp.ColorComponents.RedGreenBlue, ms, quality);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Reads a block of the "screen" into the texture at (destX, destY). The screen is the active
        /// RenderTexture's pixels when it has some (RenderTexture.pixels), otherwise transparent black.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            Color32[] screen = rt != null ? rt.pixels : null;
            int sw = rt != null ? rt.width : 0;
            int sh = rt != null ? rt.height : 0;
            int sx = (int)source.x, sy = (int)source.y;
            int w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
            {
                int ty = destY + j;
                if (ty < 0 || ty >= m_Height) continue;
                for (int i = 0; i < w; i++)
                {
                    int tx = destX + i;
                    if (tx < 0 || tx >= m_Width) continue;
                    int px = sx + i, py = sy + j;
                    Color32 c = new Color32(0, 0, 0, 0);
                    if (screen != null && px >= 0 && py >= 0 && px < sw && py < sh && screen.Length >= sw * sh)
                        c = screen[py * sw + px];
                    m_Pixels[ty * m_Width + tx] = c;
                }
            }
        }
    }

    /// <summary>
    /// Render target: plain (nothing renders into it). A host or test may put pixels in
    /// <see cref="pixels"/>; Texture2D.ReadPixels reads them while this is RenderTexture.active.
    /// </summary>
    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool isPowerOfTwo { get; set; }

        /// <summary>What ReadPixels sees (bottom-up rows, width*height), or null for a blank target.</summary>
        public Color32[] pixels { get; set; }

        public RenderTexture(int width, int height, int depth)
            : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
            : this(width, height, depth, format, RenderTextureReadWrite.Default)
        {
        }

        /// <summary>
        /// readWrite is ignored in this stub, while in Unity it selects whether sRGB conversion is
        /// applied.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        /// <summary>Makes the GPU surface in Unity; there is none here.</summary>
        public bool Create()
        {
            return true;
        }
    }
}
