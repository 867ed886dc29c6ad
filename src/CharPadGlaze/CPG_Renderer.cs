/*
 * Draws a CPG_Project into 32-bit ARGB bitmaps, either as a block of chars from one of the four
 * sets or as a 40×25 screen that layers the foreground map over the background map at separate
 * horizontal offsets. Both draw methods pick the set by setNumber, choose the normal or material
 * palette, fill an int pixel buffer cell by cell, and copy it into the locked bitmap in one step.
 * Pixel colours go through proj.Colours into the palette, with entry 3 overwritten per char and
 * restored before returning. With matVision on, each char's material number is stamped as a small
 * glyph from the digits table.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Nordevan;
using Nordevan.Chars;

namespace CharPadGlaze
{
    public class CPG_Renderer
    {
        /// <summary>
        /// Offset of the material glyph's top-left corner within an 8×8 cell: two pixels in, one
        /// down.
        /// </summary>
        const int DIGIT_OFST_X = 2;
        const int DIGIT_OFST_Y = 1;

        /// <summary>
        /// Glyphs three pixels wide and five rows high, indexed by material. In each row value, 4
        /// marks the leftmost pixel, 2 the middle and 1 the rightmost, tested with 4 &gt;&gt; t.
        /// Entry 0 is never drawn, since only materials above zero are stamped.
        /// </summary>
        static byte[][] digits = new byte[][] {
			new byte[] { 0, 0, 0, 0, 0 },
			new byte[] { 2, 6, 2, 2, 7 },
			new byte[] { 7, 1, 7, 4, 7 },
			new byte[] { 7, 1, 7, 1, 7 },
			new byte[] { 5, 5, 7, 1, 1 },
			new byte[] { 7, 4, 7, 1, 7 },
			new byte[] { 7, 4, 7, 5, 7 },
			new byte[] { 7, 1, 1, 1, 1 },
			new byte[] { 7, 5, 7, 5, 7 },
			new byte[] { 7, 5, 7, 1, 1 },
			new byte[] { 7, 5, 7, 5, 5 },
			new byte[] { 6, 5, 6, 5, 6 },
			new byte[] { 3, 4, 4, 4, 3 },
			new byte[] { 6, 5, 5, 5, 6 },
			new byte[] { 7, 4, 6, 4, 7 },
			new byte[] { 7, 4, 6, 4, 4 }
		};

        /// <summary>
        /// Pixel values written straight into the 32bpp ARGB buffer: COLR_EMPTY fills cells with no
        /// char and COLR_DIGIT draws material glyphs.
        /// </summary>
        public uint COLR_EMPTY = 0xFF444444;
        public uint COLR_GRID1 = 0xFF444444;
        public uint COLR_GRID2 = 0xFF00FFFF;
        public uint COLR_DIGIT = 0xFF00FF00;
        public SOLDENIA_ColourManagerARGB paletteManager = null;


        /// <summary>
        /// The palette manager supplies both palettes the draw methods choose between.
        /// </summary>
        public CPG_Renderer(SOLDENIA_ColourManagerARGB paletteManager)
        {
            this.paletteManager = paletteManager;
        }


        /// <summary>
        /// Returns null for a null project, a missing set, or a width or height below one. width
        /// and height count chars, so the bitmap is eight times larger each way, and yOff skips
        /// whole rows of width chars.
        /// </summary>
        public Bitmap DrawCharsetRegion(CPG_Project proj,
                                   int setNumber,
                                   int width,
                                   int height,
                                   int yOff,
                                   bool matVision)
        {
            if (proj == null) { return null; }
            if (proj.Chars1 == null || proj.Chars2 == null || proj.Chars3 == null || proj.Chars4 == null) { return null; }
            if (width < 1 || height < 1) { return null; }

            bool doubleWidth;

            int ofsX;
            int ofsY;
            int actW;
            int actH;
            int count;
            int total;
            int row;
            int adr;
            int i;
            int x;
            int y;
            int t;
            byte ch;
            byte saveCol;
            byte coldex;
            byte matdex;

            CP_CharImageArray chars;
            SOLDENIA_ColourPaletteARGB useColourPalette;
            Bitmap img;
            BitmapData bmd;

            if (matVision == true)
            {
                useColourPalette = paletteManager.PaletteMat;
            }
            else
            {
                useColourPalette = paletteManager.PaletteNormal;
            }

            count = proj.Chars1.Count;
            actW = (width * 8);
            actH = (height * 8);

            img = new Bitmap(actW, actH, PixelFormat.Format32bppArgb);
            bmd = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.ReadWrite, img.PixelFormat);
            total = img.Width * img.Height;
            int[] imgData = new int[total];

            // setNumber 1, 2 and 3 pick Chars2 to Chars4; any other value keeps Chars1.
            chars = proj.Chars1;
            if (setNumber == 1) { chars = proj.Chars2; }
            if (setNumber == 2) { chars = proj.Chars3; }
            if (setNumber == 3) { chars = proj.Chars4; }

            // Entry 3 of proj.Colours is rewritten per char below and this saved value is restored
            // at the end, so callers see the original once the method returns.
            saveCol = proj.Colours[3];

            for (y = 0; y < height; y++)
            {
                for (x = 0; x < width; x++)
                {
                    // Example: with width 16 and yOff 2, cell (3,1) shows char (1+2)*16+3 = 51.
                    i = ((y + yOff) * width) + x;
                    ofsX = (x << 3);
                    ofsY = (y << 3);

                    if (i < count)
                    {
                        // Method 0 uses the saved shared colour, method 2 the char's own colour,
                        // and any other method colour 0.
                        if (proj.ColourMethod == 0)
                        {
                            proj.Colours[3] = saveCol;
                            coldex = proj.Colours[3];
                        }
                        else if (proj.ColourMethod == 2)
                        {
                            coldex = chars.Items[i].Colour;
                        }
                        else
                        {
                            coldex = 0;
                        }

                        // In MCM a colour of 8 or more marks a multicolour char: its low three
                        // bits become colour 3, and pixels are read as pairs and drawn two wide.
                        // Example: 13 gives double width and colour 5. Below 8, or outside MCM,
                        // the colour is used as is at single width.
                        if (proj.Settings.DisplayMode == DisplayModes.MCM)
                        {
                            if (coldex >= 8)
                            {
                                doubleWidth = true;
                                proj.Colours[3] = (byte)((int)coldex & 7);
                            }
                            else
                            {
                                doubleWidth = false;
                                proj.Colours[3] = coldex;
                            }
                        }
                        else
                        {
                            doubleWidth = false;
                            proj.Colours[3] = coldex;
                        }

                        // GetPixel's result indexes proj.Colours, whose entry indexes the palette,
                        // so one pixel value can draw differently per char through entry 3.
                        if (doubleWidth == true)
                        {
                            for (row = 0; row < 8; row++)
                            {
                                adr = ((ofsY + row) * actW);
                                for (t = 0; t < 8; t += 2)
                                {
                                    ch = chars.Items[i].GetPixel(t, row, true);
                                    imgData[adr + ofsX + t] =
                                             (int)useColourPalette.Items[proj.Colours[ch]].GetValue();
                                    imgData[adr + ofsX + t + 1] =
                                             (int)useColourPalette.Items[proj.Colours[ch]].GetValue();
                                }
                            }
                        }
                        else
                        {
                            for (row = 0; row < 8; row++)
                            {
                                adr = ((ofsY + row) * actW);
                                for (t = 0; t < 8; t++)
                                {
                                    ch = chars.Items[i].GetPixel(t, row, false);
                                    imgData[adr + ofsX + t] =
                                             (int)useColourPalette.Items[proj.Colours[ch]].GetValue();
                                }
                            }
                        }

                        // The glyph is written after the char's pixels, so it overwrites them in
                        // COLR_DIGIT.
                        if (matVision == true)
                        {
                            matdex = chars.Items[i].Material;
                            if (matdex > 0)
                            {
                                for (row = 0; row < 5; row++)
                                {
                                    adr = ((ofsY + row + DIGIT_OFST_Y) * actW);
                                    for (t = 0; t < 3; t++)
                                    {
                                        if ((digits[matdex][row] & (4 >> t)) > 0)
                                        {
                                            imgData[adr + ofsX + t + DIGIT_OFST_X] = (int)COLR_DIGIT;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Indices at or past the end of the set are filled with COLR_EMPTY, so the
                        // grid keeps its full size.
                        for (row = 0; row < 8; row++)
                        {
                            adr = ((ofsY + row) * actW);
                            for (t = 0; t < 8; t++)
                            {
                                imgData[adr + ofsX + t] = (int)COLR_EMPTY;
                            }
                        }
                    }
                }
            }

            // A 32bpp bitmap's row stride is its width times four with no padding, so the
            // row-major int buffer maps directly onto Scan0.
            Marshal.Copy(imgData, 0, bmd.Scan0, total);
            img.UnlockBits(bmd);

            proj.Colours[3] = saveCol;
            return img;
        }





        /// <summary>
        /// Renders a 320×200 screen of 40×25 cells. Returns null for a null project or a missing
        /// set or map. xOfsFg and xOfsBg are cell offsets added to each column when reading the
        /// foreground and background maps.
        /// </summary>
        public Bitmap DrawScreen_Glaze(CPG_Project proj,
                                   int setNumber,
                                   int xOfsFg,
                                   int xOfsBg,
                                   bool showFG,
                                   bool showBG,
                                   bool matVision)
        {
            if (proj == null) { return null; }
            if (proj.Chars1 == null || proj.Chars2 == null || proj.Chars3 == null || proj.Chars4 == null) { return null; }
            if (proj.MapFG == null || proj.MapBG == null) { return null; }

            bool doubleWidth;

            int ofsX;
            int ofsY;
            int actW;
            int actH;
            int total;
            int row;
            int adr;
            int i;
            int x;
            int y;
            int t;
            byte ch;
            byte saveCol;
            byte coldex;
            byte matdex;
            int chDex;

            CP_CharImageArray chars;
            SOLDENIA_ColourPaletteARGB useColourPalette;
            Bitmap img;
            BitmapData bmd;

            if (matVision == true)
            {
                useColourPalette = paletteManager.PaletteMat;
            }
            else
            {
                useColourPalette = paletteManager.PaletteNormal;
            }

            actW = 320;
            actH = 200;

            img = new Bitmap(actW, actH, PixelFormat.Format32bppArgb);
            bmd = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.ReadWrite, img.PixelFormat);
            total = img.Width * img.Height;
            int[] imgData = new int[total];

            saveCol = proj.Colours[3];

            chars = proj.Chars1;
            if (setNumber == 1) { chars = proj.Chars2; }
            if (setNumber == 2) { chars = proj.Chars3; }
            if (setNumber == 3) { chars = proj.Chars4; }

            for (y = 0; y < 25; y++)
            {
                ofsY = (y << 3);
                for (x = 0; x < 40; x++)
                {
                    ofsX = (x << 3);

                    // With both layers on, foreground char 0 lets the background show through, and
                    // a -1 from the background falls back to the foreground cell. With one layer
                    // on, that layer's cell is used. With neither, chDex stays -1 and the cell is
                    // drawn empty. A -1 from the foreground is not replaced by the background.
                    chDex = -1;
                    if (showFG == true)
                    {
                        chDex = proj.MapFG.GetCell(xOfsFg + x, y);
                    }
                    if (showBG == true)
                    {
                        if (showFG == true)
                        {
                            if (chDex == 0)
                            {
                                chDex = proj.MapBG.GetCell(xOfsBg + x, y);
                                if (chDex == -1)
                                {
                                    chDex = proj.MapFG.GetCell(xOfsFg + x, y);
                                }
                            }
                        }
                        else
                        {
                            chDex = proj.MapBG.GetCell(xOfsBg + x, y);
                        }
                    }

                    // Both maps index the same set, since foreground chars and background pair
                    // chars share one index space; setNumber picks the shift phase for the whole
                    // screen.
                    if (chDex != -1)
                    {
                        if (proj.ColourMethod == 0)
                        {
                            proj.Colours[3] = saveCol;
                            coldex = proj.Colours[3];
                        }
                        else if (proj.ColourMethod == 2)
                        {
                            coldex = chars.Items[chDex].Colour;
                        }
                        else
                        {
                            coldex = 0;
                        }

                        // Same rule as in DrawCharsetRegion: in MCM a colour of 8 or more draws
                        // double-width pixels using the colour's low three bits.
                        if (proj.Settings.DisplayMode == DisplayModes.MCM)
                        {
                            if (coldex >= 8)
                            {
                                doubleWidth = true;
                                proj.Colours[3] = (byte)((int)coldex & 7);
                            }
                            else
                            {
                                doubleWidth = false;
                                proj.Colours[3] = coldex;
                            }
                        }
                        else
                        {
                            doubleWidth = false;
                            proj.Colours[3] = coldex;
                        }

                        if (doubleWidth == true)
                        {
                            for (row = 0; row < 8; row++)
                            {
                                adr = ((ofsY + row) * actW);
                                for (t = 0; t < 8; t += 2)
                                {
                                    ch = chars.Items[chDex].GetPixel(t, row, true);
                                    imgData[adr + ofsX + t] =
                                             (int)useColourPalette.Items[proj.Colours[ch]].GetValue();
                                    imgData[adr + ofsX + t + 1] =
                                             (int)useColourPalette.Items[proj.Colours[ch]].GetValue();
                                }
                            }
                        }
                        else
                        {
                            for (row = 0; row < 8; row++)
                            {
                                adr = ((ofsY + row) * actW);
                                for (t = 0; t < 8; t++)
                                {
                                    ch = chars.Items[chDex].GetPixel(t, row, false);
                                    imgData[adr + ofsX + t] =
                                             (int)useColourPalette.Items[proj.Colours[ch]].GetValue();
                                }
                            }
                        }

                        if (matVision == true)
                        {
                            matdex = chars.Items[chDex].Material;
                            if (matdex > 0)
                            {
                                for (row = 0; row < 5; row++)
                                {
                                    adr = ((ofsY + row + DIGIT_OFST_Y) * actW);
                                    for (t = 0; t < 3; t++)
                                    {
                                        if ((digits[matdex][row] & (4 >> t)) > 0)
                                        {
                                            imgData[adr + ofsX + t + DIGIT_OFST_X] = (int)COLR_DIGIT;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        for (row = 0; row < 8; row++)
                        {
                            adr = ((ofsY + row) * actW);
                            for (t = 0; t < 8; t++)
                            {
                                imgData[adr + ofsX + t] = (int)COLR_EMPTY;
                            }
                        }
                    }
                }
            }

            Marshal.Copy(imgData, 0, bmd.Scan0, total);
            img.UnlockBits(bmd);

            // Restoring entry 3 after unlocking leaves proj.Colours as the caller passed it.
            proj.Colours[3] = saveCol;
            return img;
        }


    }
}
