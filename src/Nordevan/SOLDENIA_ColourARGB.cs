namespace Nordevan
{
    /// <summary>
    /// A colour with alpha, red, green and blue byte channels (0xAARRGGBB)
    /// </summary>
    public class SOLDENIA_ColourARGB
    {
        #region Properties

        public byte A;
        public byte R;
        public byte G;
        public byte B;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor, opaque black
        /// </summary>
        public SOLDENIA_ColourARGB()
        {
            LoadValue(0xFF000000);
        }

        /// <summary>
        /// Constructs a SOLDENIA_ColourARGB from a 32-bit 0xAARRGGBB value
        /// </summary>
        public SOLDENIA_ColourARGB(uint argb)
        {
            LoadValue(argb);
        }

        /// <summary>
        /// Constructs an opaque SOLDENIA_ColourARGB from rgb byte triple
        /// </summary>
        public SOLDENIA_ColourARGB(byte r, byte g, byte b)
        {
            this.A = 255;
            this.R = r;
            this.G = g;
            this.B = b;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the colour as a 32-bit 0xAARRGGBB value
        /// </summary>
        public uint GetValue()
        {
            return ((uint)A << 24) | ((uint)R << 16) | ((uint)G << 8) | (uint)B;
        }

        /// <summary>
        /// Sets the colour from a 32-bit 0xAARRGGBB value
        /// </summary>
        public void LoadValue(uint argb)
        {
            this.A = (byte)(argb >> 24);
            this.R = (byte)(argb >> 16);
            this.G = (byte)(argb >> 8);
            this.B = (byte)argb;
        }

        /// <summary>
        /// Make a copy of a SOLDENIA_ColourARGB object
        /// </summary>
        public SOLDENIA_ColourARGB Copy()
        {
            return new SOLDENIA_ColourARGB(GetValue());
        }

        /// <summary>
        /// Adds k to each colour channel, clamped to 0..255; alpha is untouched
        /// </summary>
        public void AdjustBrightness(int k)
        {
            AdjustBrightness(k, k, k);
        }

        /// <summary>
        /// Adds rk, gk and bk to the red, green and blue channels, clamped to 0..255
        /// </summary>
        public void AdjustBrightness(int rk, int gk, int bk)
        {
            this.R = Clamp(R + rk);
            this.G = Clamp(G + gk);
            this.B = Clamp(B + bk);
        }

        /// <summary>
        /// Turns the colour into its grey level, with the same weights as BitmapToGreyscale
        /// </summary>
        public void ToGrey()
        {
            byte i = (byte)((R * 0.3) + (G * 0.59) + (B * 0.11));
            this.R = this.G = this.B = i;
        }

        /// <summary>
        /// Returns an equivalent SOLDENIA_ColourHSL object (H 0-359, S and L 0-100)
        /// </summary>
        public SOLDENIA_ColourHSL ToColourHSL()
        {
            float r = R / 255f;
            float g = G / 255f;
            float b = B / 255f;
            float max = System.Math.Max(r, System.Math.Max(g, b));
            float min = System.Math.Min(r, System.Math.Min(g, b));
            float delta = max - min;
            float l = (max + min) / 2;
            float h = 0;
            float s = 0;

            // A grey has no hue or saturation.
            if (delta > 0)
            {
                s = (l < 0.5f) ? delta / (max + min) : delta / (2 - max - min);
                if (max == r) { h = (g - b) / delta; }
                else if (max == g) { h = 2 + (b - r) / delta; }
                else { h = 4 + (r - g) / delta; }
                h *= 60;
                if (h < 0) { h += 360; }
            }

            return new SOLDENIA_ColourHSL((int)System.Math.Round(h) % 360, (int)System.Math.Round(s * 100), (int)System.Math.Round(l * 100));
        }

        /// <summary>
        /// Returns an equivalent SOLDENIA_ColourYUV object
        /// </summary>
        public SOLDENIA_ColourYUV ToColourYUV()
        {
            float y = (0.299f * R) + (0.587f * G) + (0.114f * B);
            float u = (B - y) / 2.032f;
            float v = (R - y) / 1.14f;

            return new SOLDENIA_ColourYUV(Clamp((int)System.Math.Round(y)), ClampSigned(u), ClampSigned(v));
        }

        private static byte Clamp(int n)
        {
            return (byte)((n < 0) ? 0 : (n > 255) ? 255 : n);
        }

        private static sbyte ClampSigned(float n)
        {
            int i = (int)System.Math.Round(n);
            return (sbyte)((i < -128) ? -128 : (i > 127) ? 127 : i);
        }

        #endregion

    } //End of SOLDENIA_ColourARGB class
}
