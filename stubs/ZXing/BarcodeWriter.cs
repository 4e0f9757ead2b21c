// Stand-in for the Unity build of ZXing.Net's BarcodeWriter (thin adapter over the ZXing.Net package; see README).
using UnityEngine;
using ZXing.Common;

namespace ZXing
{
    /// <summary>
    /// Encodes text with the package's writer (Format and Options as set) and returns the
    /// symbol as Unity pixels: black modules, white background, Options.Width x Options.Height
    /// (or the symbol's own size), rows bottom-up as Texture2D.SetPixels32 expects.
    /// </summary>
    public class BarcodeWriter : BarcodeWriterGeneric
    {
        private static readonly Color32 Dark = new Color32(0, 0, 0, 255);
        private static readonly Color32 Light = new Color32(255, 255, 255, 255);

        public Color32[] Write(string contents)
        {
            BitMatrix matrix = Encode(contents);
            int width = matrix.Width;
            int height = matrix.Height;
            Color32[] pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                int row = (height - 1 - y) * width;
                for (int x = 0; x < width; x++)
                {
                    pixels[row + x] = matrix[x, y] ? Dark : Light;
                }
            }
            return pixels;
        }
    }
}
