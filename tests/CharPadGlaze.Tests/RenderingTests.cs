using System;
using System.Drawing;
using Nordevan;
using Nordevan.Chars;
using Xunit;

namespace CharPadGlaze.Tests
{
    /// <summary>
    /// The library's renderer: chars, char sets, tiles, tile sets and maps.
    /// </summary>
    public class RenderingTests
    {
        private static readonly SOLDENIA_ColourManagerARGB Coma = new SOLDENIA_ColourManagerARGB();
        private static readonly CP_Renderer Rend = new CP_Renderer(Coma);

        private static int Normal(int c) { return (int)Coma.PaletteNormal.Items[c].GetValue(); }

        /// <summary>
        /// MCM, pens Bg1 6, Mc1 2, Mc2 5, Chr 1: char 0 is multicolour (colour 11) with the pairs
        /// 0, 1, 2, 3 in row 0; char 1 is hires (colour 4) with its left pixel set.
        /// </summary>
        private static CP_Project Make()
        {
            CP_Project p = TestProjects.MakeTiled();
            p.Settings.ColouringMethod = ColouringMethods.PerChar;
            p.Chars.Items[0].Data[0] = 0x1B;
            p.Chars.Items[0].Colour = 11;
            p.Chars.Items[0].Material = 1;
            p.Chars.Items[1].Data[0] = 0x80;
            p.Chars.Items[1].Colour = 4;
            p.Settings.Colr_Chr = 1;
            return p;
        }

        [Fact]
        public void DrawChar_ColoursMulticolourPairsAndPen3ByMethod()
        {
            CP_Project p = Make();
            Bitmap mc = Rend.DrawChar(p, 0, false, false);
            Assert.Equal(8, mc.Width);
            int[] expected = { 6, 6, 2, 2, 5, 5, 3, 3 };
            for (int x = 0; x < 8; x++) { Assert.Equal(Normal(expected[x]), mc.GetPixel(x, 0).ToArgb()); }

            Bitmap hires = Rend.DrawChar(p, 1, false, false);
            Assert.Equal(Normal(4), hires.GetPixel(0, 0).ToArgb());
            Assert.Equal(Normal(6), hires.GetPixel(1, 0).ToArgb());

            p.Settings.ColouringMethod = ColouringMethods.PerMap;
            Assert.Equal(Normal(1), Rend.DrawChar(p, 1, false, false).GetPixel(0, 0).ToArgb());
            p.Settings.ColouringMethod = ColouringMethods.PerTile;
            p.Tiles.Cs = 1;
            Assert.Equal(Normal(5), Rend.DrawChar(p, 0, false, false).GetPixel(6, 0).ToArgb());
            Assert.Equal((int)Coma.PaletteNormalBright.Items[6].GetValue(), Rend.DrawChar(p, 0, true, false).GetPixel(0, 0).ToArgb());

            // Material Vision: grey palette and the digit 1 in the middle column of row 1.
            Bitmap mat = Rend.DrawChar(p, 0, false, true);
            Assert.Equal((int)Rend.COLR_DIGIT, mat.GetPixel(3, 1).ToArgb());
            Assert.Equal((int)Coma.PaletteMat.Items[6].GetValue(), mat.GetPixel(0, 0).ToArgb());
            Assert.Null(Rend.DrawChar(p, 3, false, false));
        }

        [Fact]
        public void DrawChar_EcmTakesBackgroundFromTheTopBits()
        {
            CP_Project p = new CP_Project(70, 0, 1, 1, 2, 2);
            p.Settings.DisplayMode = DisplayModes.ECM;
            p.Settings.ColouringMethod = ColouringMethods.PerChar;
            // Char 0x45 shows the image of char 5 with its own colour, on background 2.
            p.Chars.Items[5].Data[0] = 0x01;
            p.Chars.Items[5].Colour = 2;
            p.Chars.Items[0x45].Colour = 7;

            Bitmap img = Rend.DrawChar(p, 0x45, false, false);
            Assert.Equal(Normal(p.Settings.Colr_Bg2Mc1), img.GetPixel(0, 0).ToArgb());
            Assert.Equal(Normal(7), img.GetPixel(7, 0).ToArgb());
        }

        [Fact]
        public void DrawRegions_PlaceEachCharAtEightPixels()
        {
            CP_Project p = Make();
            Bitmap set = Rend.DrawCharsetRegion(p, 2, 2, 0, false, false);
            Assert.Equal(16, set.Width);
            Assert.Equal(Normal(4), set.GetPixel(8, 0).ToArgb());
            Assert.Equal((int)Rend.COLR_GRID1, set.GetPixel(8, 8).ToArgb());   // past the last char

            Bitmap tile = Rend.DrawTile(p, 0, false, false, false);
            Assert.Equal(16, tile.Height);
            Assert.Equal(Normal(4), tile.GetPixel(8, 0).ToArgb());             // tile 0 cell (1,0) is char 1

            Bitmap tiles = Rend.DrawTilesetRegion(p, 2, 1, 0, false, false);
            Assert.Equal(32, tiles.Width);
            Assert.Equal(Normal(5), tiles.GetPixel(20, 8).ToArgb());           // tile 1 cell (0,1) is char 0

            // Per-tile colouring on the map takes each cell's own tile colour.
            p.Settings.ColouringMethod = ColouringMethods.PerTile;
            Bitmap map = Rend.DrawMapRegion(p, 3, 2, 0, 0, false, false);
            Assert.Equal(48, map.Width);
            Assert.Equal(Normal(2), map.GetPixel(6, 0).ToArgb());              // tile 0, colour 10
            Assert.Equal(Normal(5), map.GetPixel(38, 16).ToArgb());            // tile 1, colour 13
            Assert.Equal((int)Rend.COLR_GRID1, Rend.DrawMapRegion(p, 4, 1, 0, 0, false, false).GetPixel(50, 0).ToArgb());
            p.Tiles = null;
            Assert.Equal(24, Rend.DrawMapRegion(p, 3, 2, 0, 0, false, false).Width);
        }
    }
}
