/*
 * Checks the colour manager's derived palettes, closest-colour matching, the HSL and YUV round
 * trips, and the brightness and contrast adjustments. The preset tables serve as fixed inputs.
 */
using System;
using Nordevan;
using Xunit;

namespace CharPadGlaze.Tests
{
    /// <summary>
    /// Colours, palettes, HSL and YUV conversions and the colour manager.
    /// </summary>
    public class PaletteTests
    {
        [Fact]
        public void ColourManager_MakesNormalBrightAndMaterialPalettes()
        {
            SOLDENIA_ColourManagerARGB coma = new SOLDENIA_ColourManagerARGB();
            Assert.Equal(SOLDENIA_ColourPalettePresetsARGB.Default, coma.PaletteNormal.GetValues());
            Assert.Equal(0xFFFFFFFFu, coma.PaletteNormalBright.Items[1].GetValue());     // clamped at 255
            Assert.Equal(0xFFBA7268u, coma.PaletteNormalBright.Items[2].GetValue());     // 0x924a40 + 40 each
            Assert.Equal(0xFF000000u, coma.PaletteMat.Items[0].GetValue());              // clamped at 0
            SOLDENIA_ColourARGB grey = coma.PaletteMatBright.Items[2];
            // PaletteMatBright turns each entry to grey using weights 0.3, 0.59 and 0.11 on R, G
            // and B. PaletteMat is that grey lowered by 40.
            Assert.Equal((byte)(0x92 * 0.3 + 0x4a * 0.59 + 0x40 * 0.11), grey.R);
            Assert.Equal(grey.R, grey.B);
            Assert.Equal(grey.R - 40, coma.PaletteMat.Items[2].G);

            foreach (uint[] preset in new[] { SOLDENIA_ColourPalettePresetsARGB.Pepto, SOLDENIA_ColourPalettePresetsARGB.Colodore, SOLDENIA_ColourPalettePresetsARGB.JamPal })
            {
                Assert.True(coma.MakePalettes(preset));
                Assert.Equal(preset, coma.PaletteNormal.GetValues());
            }
            // A table with only 8 entries is refused.
            Assert.False(coma.MakePalettes(new uint[8]));
        }

        [Fact]
        public void FindClosestColour_PicksTheNearestEntry()
        {
            SOLDENIA_ColourPaletteARGB pal = new SOLDENIA_ColourPaletteARGB(SOLDENIA_ColourPalettePresetsARGB.Default, "Default");
            Assert.Equal(2, pal.FindClosestColour(0xFF924A40));
            Assert.Equal(1, pal.FindClosestColour(0xFFF0F0F0));
            Assert.Equal(9, pal.FindClosestColour(0x00685000));       // alpha ignored
            Assert.Equal(8, pal.Copy(8).Items.Length);
            // A palette built from null returns 255.
            Assert.Equal(255, new SOLDENIA_ColourPaletteARGB(null, "None").FindClosestColour(0));
        }

        [Fact]
        public void HslAndYuv_ComeBackToTheSameColour()
        {
            SOLDENIA_ColourPaletteARGB pal = new SOLDENIA_ColourPaletteARGB(SOLDENIA_ColourPalettePresetsARGB.Colodore, "Colodore");
            SOLDENIA_ColourPaletteARGB viaHsl = pal.ToColourPaletteHSL().ToColourPaletteARGB();
            SOLDENIA_ColourPaletteARGB viaYuv = pal.ToColourPaletteYUV().ToColourPaletteARGB();
            for (int i = 0; i < 16; i++)
            {
                SOLDENIA_ColourARGB c = pal.Items[i];
                foreach (SOLDENIA_ColourARGB back in new[] { viaHsl.Items[i], viaYuv.Items[i] })
                {
                    // After the integer round trip, each channel may differ from the original by
                    // up to 3.
                    Assert.InRange(back.R - c.R, -3, 3);
                    Assert.InRange(back.G - c.G, -3, 3);
                    Assert.InRange(back.B - c.B, -3, 3);
                }
            }

            SOLDENIA_ColourHSL red = new SOLDENIA_ColourARGB(255, 0, 0).ToColourHSL();
            Assert.Equal(new[] { 0, 100, 50 }, new[] { red.H, red.S, red.L });
            SOLDENIA_ColourHSL blue = new SOLDENIA_ColourARGB(0, 0, 128).ToColourHSL();
            // L is the average of the largest and smallest channels as a percentage: 128/255 is
            // about 50%, and half of that gives 25.
            Assert.Equal(new[] { 240, 100, 25 }, new[] { blue.H, blue.S, blue.L });
            SOLDENIA_ColourYUV white = new SOLDENIA_ColourARGB(255, 255, 255).ToColourYUV();
            Assert.Equal(new[] { 255, 0, 0 }, new int[] { white.Y, white.U, white.V });
            SOLDENIA_ColourYUV pureBlue = new SOLDENIA_ColourARGB(0, 0, 255).ToColourYUV();
            // Y = 29 is about 0.114 × 255. U and V are signed, so V can fall below zero.
            Assert.Equal(new[] { 29, 111, -26 }, new int[] { pureBlue.Y, pureBlue.U, pureBlue.V });
        }

        [Fact]
        public void PaletteAdjustments_ClampAndLockBlackAndWhite()
        {
            SOLDENIA_ColourPaletteARGB pal = new SOLDENIA_ColourPaletteARGB(new uint[] { 0xFF101010, 0xFFF0F0F0, 0x80C81E64 }, "Three");
            // In the third colour, R rises by 60 and G falls by 60, each clamping: 200 goes to 255
            // and 30 goes to 0, while alpha 0x80 is kept. With the last argument true, the
            // near-black and near-white entries end as pure black and white.
            Assert.True(pal.AdjustBrightness(60, -60, 0, true));
            Assert.Equal(0xFF000000u, pal.Items[0].GetValue());
            Assert.Equal(0xFFFFFFFFu, pal.Items[1].GetValue());
            Assert.Equal(0x80FF0064u, pal.Items[2].GetValue());
            // Contrast -128 flattens every colour channel to 0x80 and leaves alpha alone.
            Assert.True(pal.AdjustContrast(-128, false));
            Assert.Equal(0x80808080u, pal.Items[2].GetValue());
        }
    }
}
