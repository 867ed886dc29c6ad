namespace Nordevan
{
    /// <summary>
    /// A colour palette of up to 256 colours.
    /// </summary>
    public class SOLDENIA_ColourPaletteARGB
    {
        #region Fields
        public    SOLDENIA_ColourARGB[]    Items; // list of colours
        public    string             Name;   // name of this palette
        #endregion    

        #region Constructors
        public SOLDENIA_ColourPaletteARGB(int quantity)
        {
            // Clamped to 1..256, so a palette made this way is never empty.
            quantity = (quantity < 1) ? 1 : (quantity > 256) ? 256 : quantity;
            Items = new SOLDENIA_ColourARGB[quantity];
            if (Items != null)
            {
                for (int i = 0; i < Items.Length; i++)
                { Items[i] = new SOLDENIA_ColourARGB(); }
            }
            Name = "Untitled";
        }
        public SOLDENIA_ColourPaletteARGB(uint[] coloursARGB, string name)
        {
            // If the array is null, empty or has more than 256 entries, Items stays null. The
            // other methods test for that and return false or null.
            if ((coloursARGB != null) && (coloursARGB.Length > 0) && (coloursARGB.Length <= 256))
            {
                Items = new SOLDENIA_ColourARGB[coloursARGB.Length];
                if (Items != null)
                {
                    for (int i = 0; i < Items.Length; i++)
                    {
                        Items[i] = new SOLDENIA_ColourARGB(coloursARGB[i]);
                    }
                }
            }
            Name = name;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// What else: a copy.
        /// </summary>
        /// <returns>The palette, up to maxQuantity colours.</returns>
        public SOLDENIA_ColourPaletteARGB Copy(int maxQuantity)
        {
            // With a limit of 0 the new palette still holds one default colour, because the
            // constructor raises the quantity to 1.
            maxQuantity = (maxQuantity < 0) ? 0 : (maxQuantity > Items.Length) ? Items.Length : maxQuantity;
            SOLDENIA_ColourPaletteARGB output = new SOLDENIA_ColourPaletteARGB(maxQuantity);
            for (int i = 0; i < maxQuantity; i++)
            {
                output.Items[i] = Items[i].Copy();
            }
            return output;
        }

        /// <summary>
        /// Convert an array of 32-bit values into the colour palette.
        /// </summary>
        public bool LoadValues(uint[] values)
        {
            if (Items == null) { return false; }
            if (values == null) { return false; }
            // Copies up to the shorter of the two lengths. Extra values are ignored, and missing
            // ones leave colours unchanged.
            for (int i = 0; i < values.Length && i < Items.Length; i++) { Items[i].LoadValue(values[i]); }
            return true;
        }

        /// <summary>
        /// Convert the colour palette into an array of 32-bit values.
        /// </summary>
        public uint[] GetValues()
        {
            if (Items == null) { return null; }
            uint[] output = new uint[Items.Length];
            for (int i = 0; i < Items.Length; i++) { output[i] = Items[i].GetValue(); }
            return output;
        }

        /// <summary>
        /// Increase or decrease brightness of all colours by k.
        /// </summary>
        /// <param name="k">from -128 to +127</param>
        /// <param name="lockbw">Fix entries 0 and 1 as black and white respectively</param>
        /// <returns></returns>
        public bool AdjustBrightness(int k, bool lockbw)
        {
            if (Items == null) { return false; }
            for (int i = 0; i < Items.Length; i++) { Items[i].AdjustBrightness(k); }
            if (lockbw)
            {
                // Entries 0 and 1 (where there is one) are set after the adjustment, so they stay
                // black and white whatever k is.
                Items[0].LoadValue(0xFF000000);
                if (Items.Length > 1) { Items[1].LoadValue(0xFFFFFFFF); }
            }
            return true;
        }
        
        /// <summary>
        /// Increase or decrease brightness of R, and G and B respectively.
        /// </summary>
        /// <param name="rk">from -128 to +127</param>
        /// <param name="gk">from -128 to +127</param>
        /// <param name="bk">from -128 to +127</param>
        /// <param name="lockbw">Fix entries 0 and 1 as black and white respectively</param>
        /// <returns></returns>
        public bool AdjustBrightness(int rk, int gk, int bk, bool lockbw)
        {
            if (Items == null) { return false; }
            for (int i = 0; i < Items.Length; i++) { Items[i].AdjustBrightness(rk, gk, bk); }
            if (lockbw)
            {
                Items[0].LoadValue(0xFF000000);
                if (Items.Length > 1) { Items[1].LoadValue(0xFFFFFFFF); }
            }
            return true;
        }

        /// <summary>
        /// Increase or decrease distinction between light and dark.
        /// </summary>
        /// <param name="k">from -128 (minimum contrast) to +127 (maximum contrast)</param>
        /// <param name="lockbw">Fix entries 0 and 1 as black and white respectively</param>
        /// <returns></returns>
        public bool AdjustContrast(int k, bool lockbw)
        {
            if (Items == null) { return false; }
            int i;
            float f;
            SOLDENIA_ColourARGB x;
            // Gain runs from 0 to about 2. For example, k=-128 gives 0 (every channel becomes
            // 128), k=0 gives 1 (no change), and k=127 gives about 1.99.
            float gein = (float)(k + 128) / 128;

            for (i = 0; i < Items.Length; i++)
            {
                x = Items[i];
                //Y=G(X-0.5)+0.5, where 0.5 = 128, on a scale of 0 to 255.
                f = (float)((int)x.R - 128); f *= gein; f += 128f;
                // Clamped to 0..255. For example, R=200 with k=127 gives 72*1.99+128, about 271,
                // which becomes 255.
                x.R = (f < 0f) ? (byte)0 : (f > 255f) ? (byte)255 : (byte)f;

                f = (float)((int)x.G - 128); f *= gein; f += 128f;
                x.G = (f < 0f) ? (byte)0 : (f > 255f) ? (byte)255 : (byte)f;

                f = (float)((int)x.B - 128); f *= gein; f += 128f;
                x.B = (f < 0f) ? (byte)0 : (f > 255f) ? (byte)255 : (byte)f;
            }
            if (lockbw)
            {
                Items[0].LoadValue(0xFF000000);
                if (Items.Length > 1) { Items[1].LoadValue(0xFFFFFFFF); }
            }
            return true;
        }

        /// <summary>
        /// Push all colours to greyscale only.
        /// </summary>
        /// <returns></returns>
        public bool ToGrey()
        {
            if (Items == null) { return false; }
            for (int i = 0; i < Items.Length; i++)
            {
                Items[i].ToGrey();
            }
            return true;
        }
        

        /// <summary>
        /// Convert each colour from RGB to HSL space.
        /// </summary>
        /// <returns></returns>
        public SOLDENIA_ColourPaletteHSL ToColourPaletteHSL()
        {
            if (Items == null) { return null; }
            int i;
            SOLDENIA_ColourPaletteHSL output;
            output = new SOLDENIA_ColourPaletteHSL(Items.Length);
            if (output != null)
            {
                for (i = 0; i < output.Items.Length; i++)
                {
                    output.Items[i] = Items[i].ToColourHSL();
                }
            }
            return output;
        }

        /// <summary>
        /// Convert each colour from RGB to YUV space.
        /// </summary>
        /// <returns></returns>
        public SOLDENIA_ColourPaletteYUV ToColourPaletteYUV()
        {
            if (Items == null) { return null; }
            int i;
            SOLDENIA_ColourPaletteYUV output;
            output = new SOLDENIA_ColourPaletteYUV(Items.Length);
            if (output != null)
            {
                for (i = 0; i < output.Items.Length; i++)
                {
                    output.Items[i] = Items[i].ToColourYUV();
                }
            }
            return output;
        }

        /// <summary>
        /// Match a colour, and return the best match from this palette.
        /// </summary>
        /// <param name="colourRGB"></param>
        /// <returns>Returns 255 on failure.</returns>
        public byte FindClosestColour(uint colourRGB)
        {
            if (Items == null) { return 255; }
            uint dr = (colourRGB & 0x00FF0000) >> 16;
            uint dg = (colourRGB & 0x0000FF00) >> 8;
            uint db = (colourRGB & 0x000000FF) >> 0;
            // The start value 765 is above the largest possible distance, sqrt(3*255*255), which
            // is about 441, so the first entry always becomes the initial match.
            uint thisr, thisg, thisb, dr1, dg1, db1, dt, deltaprev = 765;
            byte output = 0;
            for (uint i = 0; i < Items.Length; i++)
            {
                thisr = (uint)Items[i].R;
                thisg = (uint)Items[i].G;
                thisb = (uint)Items[i].B;
                dr1 = (dr > thisr) ? (dr - thisr) : (thisr - dr);
                dg1 = (dg > thisg) ? (dg - thisg) : (thisg - dg);
                db1 = (db > thisb) ? (db - thisb) : (thisb - db);
                // Euclidean distance in RGB, truncated to a whole number. Alpha is ignored.
                dt = (uint)System.Math.Sqrt ((dr1 * dr1) + (dg1 * dg1) + (db1 * db1));
                // The strict less-than keeps the lowest index when distances tie.
                if (dt < deltaprev)
                {
                    deltaprev = dt;
                    // Palettes hold at most 256 entries, so the index fits in a byte. A real match
                    // at index 255 returns the same value as failure.
                    output = (byte)i;
                }
            }
            return output;
        }
        #endregion
    }
}
