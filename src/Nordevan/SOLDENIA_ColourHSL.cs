namespace Nordevan
{
    /// <summary>
    /// A colour with HSL properties
    /// </summary>
    public class SOLDENIA_ColourHSL
    {
        #region Properties

        /// <summary>
        /// Hue
        /// </summary>
        public int H;

        /// <summary>
        /// Saturation [0-100]
        /// </summary>
        public int S;

        /// <summary>
        /// Luminosity [0-100]
        /// </summary>
        public int L;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public SOLDENIA_ColourHSL()
        {
            // Defaults to hue 0 at full saturation and half lightness, which converts to pure red
            // (255, 0, 0).
            this.H = 0;
            this.S = 100;
            this.L = 50;
        }

        /// <summary>
        /// Constructs a SOLDENIA_ColourHSL from hsl int triple
        /// </summary>
        /// <param name="h">h value 0-359</param>
        /// <param name="s">s value 0-100</param>
        /// <param name="l">l value 0-100</param>
        public SOLDENIA_ColourHSL(int h, int s, int l)
        {
            // Out-of-range arguments are clamped rather than rejected, so 400 becomes 359 and -5
            // becomes 0.
            this.H = (h < 0) ? 0 : ((h > 359) ? 359 : h);
            this.S = (s < 0) ? 0 : ((s > 100) ? 100 : s);
            this.L = (l < 0) ? 0 : ((l > 100) ? 100 : l);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Make a copy of a SOLDENIA_ColourHSL object
        /// </summary>
        /// <returns></returns>
        public SOLDENIA_ColourHSL Copy()
        {
            return new SOLDENIA_ColourHSL(this.H, this.S, this.L);
        }

        /// <summary>
        /// Returns an equivalent SOLDENIA_ColourARGB object
        /// </summary>
        /// <returns></returns>
        public SOLDENIA_ColourARGB ToColourARGB()
        {
            int tBlue = 0;
            int tGreen = 0;
            int tRed = 0;

            // Scales hue, saturation and lightness to the 0-1 range, e.g. H 180 gives 0.5 and S
            // 100 gives 1.0.
            float h = (float)((float)H / (float)360);
            float s = (float)((float)S / 100);
            float l = (float)((float)L / 100);

            // With zero saturation the colour is a grey, so all three channels take the lightness
            // value; L 50 gives 127 each.
            if (s == 0)
            {
                byte al = (byte)(l * 255);
                tRed = al;
                tGreen = al;
                tBlue = al;
            }
            else
            {
                float v1, v2;
                // v2 is the upper channel bound; for L 25, S 100 it is 0.25 * 2 = 0.5, and v1 = 2
                // * 0.25 - 0.5 = 0.
                if (l < 0.5)
                {
                    v2 = l * (1 + s);
                }
                else
                {
                    v2 = (l + s) - (l * s);
                }

                v1 = 2 * l - v2;
                
                // Red, green and blue sample the hue a third of a turn apart; HueToRGB wraps the
                // shifted hue back into 0-1.
                tRed = (byte)(255 * HueToRGB(v1, v2, h + (1 / (float)3)));
                tGreen = (byte)(255 * HueToRGB(v1, v2, h));
                tBlue = (byte)(255 * HueToRGB(v1, v2, h - (1 / (float)3)));
            }

            // The ints already hold byte-cast values, so these casts cannot change them.
            return new SOLDENIA_ColourARGB((byte)tRed, (byte)tGreen, (byte)tBlue);
        }


        /// <summary>
        /// From http://www.easyrgb.com/math.php?MATH=M19#text19
        /// </summary>
        /// <param name="v1">given</param>
        /// <param name="v2">given</param>
        /// <param name="vH">h</param>
        /// <returns>result</returns>
        private static float HueToRGB(float v1, float v2, float vH)
        {
            // A shifted hue lies in roughly -1/3 to 4/3, so a single wrap of plus or minus 1
            // brings it back into range.
            if (vH < 0)
            {
                vH += 1;
            }

            if (vH > 1)
            {
                vH -= 1;
            }

            // Piecewise ramp: rising over the first sixth, flat at v2 up to one half, falling
            // until two thirds, and v1 for the rest.
            if ((6 * vH) < 1) 
            {
                return (v1 + (v2 - v1) * 6 * vH);
            }

            if ((2 * vH) < 1)
            {
                return (v2);
            }

            if ((3 * vH) < 2)
            {
                return (v1 + (v2 - v1) * (((float)2 / 3) - vH) * 6);
            }

            return (v1);
        }

        #endregion

    } //End of SOLDENIA_ColourHSL class
}
