/*
 * Checks that a bitmap cut into 8x8 cells becomes a multicolour project whose redraw matches the
 * bitmap pixel for pixel. It also checks the crop and rotate helpers used on imported images.
 */
using System.Drawing;
using Nordevan;
using Nordevan.Chars;
using Xunit;

namespace CharPadGlaze.Tests
{
    /// <summary>
    /// A bitmap cut into 8x8 hybrid images and made into a project.
    /// </summary>
    public class ImageImportTests
    {
        private static readonly SOLDENIA_ColourPaletteARGB Palette =
            new SOLDENIA_ColourPaletteARGB(SOLDENIA_ColourPalettePresetsARGB.Default, "Default");

        /// <summary>
        /// Cells 0 and 1: wide pixels in colours 6, 2, 5 and an own colour (1, then 7); cells 2
        /// and 3: hires pixels of colour 6 and an own colour (0, then 3).
        /// </summary>
        private static Bitmap MakeBitmap()
        {
            byte[][] cells = { new byte[] { 6, 2, 5, 1 }, new byte[] { 6, 2, 5, 7 } };
            byte[] hires = { 0, 3 };
            Bitmap bmp = new Bitmap(32, 8);
            for (int y = 0; y < 8; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    // In the left 16 px, each cell draws its four colours as 2-px wide pixels; for
                    // example, x = 13 picks cells[1][2] = 5. In the right 16 px, even columns are
                    // colour 6 and odd columns take the cell's own colour; for example, x = 21
                    // gives hires[0] = 0.
                    int c = (x < 16) ? cells[x / 8][(x % 8) / 2] : ((x % 2 == 0) ? 6 : hires[(x - 16) / 8]);
                    bmp.SetPixel(x, y, Color.FromArgb((int)Palette.Items[c].GetValue()));
                }
            }
            return bmp;
        }

        [Fact]
        public void MakeProject_RedrawsTheBitmapWithTheSharedColours()
        {
            Bitmap bmp = MakeBitmap();
            CP_HybridImageArray hybrids = new CP_HybridImage(bmp, Palette).CollectSubImages(8, 8);

            CP_Project p = new CP_HybridImageArrayToProject().MakeProject(hybrids, Palette);

            Assert.Equal(DisplayModes.MCM, p.Settings.DisplayMode);
            Assert.Equal(ColouringMethods.PerChar, p.Settings.ColouringMethod);
            // Colour 6 appears in every cell, so it becomes the background. Colours 2 and 5 are
            // shared by the wide-pixel cells and fill the two multicolour slots in either order,
            // hence the sum of 7.
            Assert.Equal(6, p.Settings.Colr_Bg1);
            Assert.Equal(7, p.Settings.Colr_Bg2Mc1 + p.Settings.Colr_Bg3Mc2);
            Assert.Contains(p.Settings.Colr_Bg2Mc1, new byte[] { 2, 5 });
            // Draws a 4x1 char region from the origin, and every pixel must equal the source
            // bitmap.
            Bitmap redrawn = new CP_Renderer(new SOLDENIA_ColourManagerARGB()).DrawMapRegion(p, 4, 1, 0, 0, false, false);
            for (int y = 0; y < 8; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    Assert.Equal(bmp.GetPixel(x, y).ToArgb(), redrawn.GetPixel(x, y).ToArgb());
                }
            }
        }

        [Fact]
        public void ImportTools_CropToWholeCellsAndRotateByWholeTurns()
        {
            Bitmap bmp = new Bitmap(20, 10);
            // The 20x10 bitmap is cut down to whole 8x8 cells, giving 16x8.
            Assert.True(CP_ImageImportTools.CropWholeCells(ref bmp, 8, 8));
            Assert.Equal(new Size(16, 8), bmp.Size);

            // One step of a one-step turn, or five of five, is a whole turn.
            CP_HybridImage sprite = new CP_HybridImage(24, 21);
            // The sprite is 24x21, not square, and the set cells reach its last row, so a full
            // turn must keep both the size and every position.
            sprite.Data[2, 3] = 7;
            sprite.Data[15, 20] = 4;
            foreach (int steps in new[] { 1, 5 })
            {
                CP_HybridImage turned = sprite.RotateCopy(steps, steps);
                Assert.Equal(sprite.Data, turned.Data);
            }
        }
    }
}
