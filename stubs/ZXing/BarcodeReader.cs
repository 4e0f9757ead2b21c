// Stand-in for the Unity build of ZXing.Net's BarcodeReader (thin adapter over the ZXing.Net package; see README).
using UnityEngine;

namespace ZXing
{
    /// <summary>
    /// Decodes Unity pixels (rows bottom-up, as Texture2D/WebCamTexture.GetPixels32 give them)
    /// with the package's reader, through an RGBA luminance source.
    /// </summary>
    public class BarcodeReader : BarcodeReaderGeneric
    {
        /// <summary>Spend more time to find a barcode (DecodingOptions.TryHarder).</summary>
        public bool TryHarder
        {
            get { return Options.TryHarder; }
            set { Options.TryHarder = value; }
        }

        /// <summary>The decoded barcode, or null when none is found.</summary>
        public Result Decode(Color32[] rawColor32, int width, int height)
        {
            if (rawColor32 == null || width <= 0 || height <= 0 || rawColor32.Length < width * height)
            {
                return null;
            }
            byte[] rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                int source = (height - 1 - y) * width;
                int target = y * width * 4;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = rawColor32[source + x];
                    rgba[target++] = c.r;
                    rgba[target++] = c.g;
                    rgba[target++] = c.b;
                    rgba[target++] = c.a;
                }
            }
            return Decode(rgba, width, height, RGBLuminanceSource.BitmapFormat.RGBA32);
        }
    }
}
