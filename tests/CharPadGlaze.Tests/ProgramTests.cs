/*
 * Drives the main window and the merge of a foreground and a background char project into a
 * project with four char sets. Build runs two small projects through the v7 save-and-load round
 * trip and merges them, and later tests preview, export and inspect that result. Form_Main's
 * private fields and methods are reached through reflection with the Private flags. Renaming any
 * of them therefore breaks these tests at run time rather than at compile time.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Nordevan;
using Nordevan.Chars;
using Xunit;

namespace CharPadGlaze.Tests
{
    /// <summary>
    /// The main window's jobs: start, build, preview, exports.
    /// </summary>
    public class ProgramTests
    {
        [Fact]
        public void Start_MainWindowLoadsItsResources()
        {
            using (Form_Main form = new Form_Main())
            {
                Assert.Equal(Form_Main.AppName, form.Text);
                Assert.NotNull(form.Icon);
            }
        }

        /// <summary>
        /// FG: blank and solid chars; BG: a char with its rightmost pixel set, twice, then blank.
        /// </summary>
        public static CPG_Project Build()
        {
            // The FG map is chars 0, 1, 0 and the BG map is 1, 1, 0. Both projects go through a v7
            // save and load first, so the merge works on projects as a loader returns them.
            CP_Project fg = TestProjects.SaveAndLoad7(TestProjects.Make(new byte[] { 0x00, 0xFF }, 3, 0, 1, 0));
            CP_Project bg = TestProjects.SaveAndLoad7(TestProjects.Make(new byte[] { 0x00, 0x01 }, 3, 1, 1, 0));
            CPG_Project glaze = new CPG_Project();
            Assert.True(glaze.MakeFromCharPadProjects(fg, bg));
            return glaze;
        }

        [Fact]
        public void BuildAndShow_MergesTwoLoadedProjects()
        {
            CPG_Project glaze = Build();

            // 2 FG chars and 3 BG transitions (edge+pixel, pixel+pixel, pixel+blank).
            Assert.Equal(5, glaze.Chars1.Count);
            // The FG chars keep indices 0 and 1, and the BG cells get the transition chars 2 to 4,
            // numbered after the FG chars.
            Assert.Equal(new uint[] { 0, 1, 0 }, new[] { glaze.MapFG.Data[0, 0], glaze.MapFG.Data[0, 1], glaze.MapFG.Data[0, 2] });
            Assert.Equal(new uint[] { 2, 3, 4 }, new[] { glaze.MapBG.Data[0, 0], glaze.MapBG.Data[0, 1], glaze.MapBG.Data[0, 2] });
            // Set 2 shifts the BG by 2 px: the left neighbour's right pixel comes in at x=1.
            Assert.Equal(0x01, glaze.Chars1.Items[3].Data[0]);
            // Char 3 joins two set pixels. In set 2 its own pixel (bit 0, x = 7) moves to x = 9
            // and leaves the char, while the left neighbour's pixel arrives at x = 1, which is bit
            // 0x40.
            Assert.Equal(0x40, glaze.Chars2.Items[3].Data[0]);
            // Char 2 has an edge on its left, so nothing comes in and its own pixel leaves, giving
            // 0.
            Assert.Equal(0x00, glaze.Chars2.Items[2].Data[0]);
            Assert.Equal(0x40, glaze.Chars2.Items[4].Data[0]);
        }

        [Fact]
        public void BuildAndShow_KeepsForegroundChar0SeeThroughWhenTopLeftIsAWall()
        {
            // Char 2 is unused, so the tidy-up renumbers the rest.
            CP_Project fg = TestProjects.Make(new byte[] { 0x00, 0xFF, 0x3C }, 3, 1, 0, 0);
            CP_Project bg = TestProjects.Make(new byte[] { 0x00, 0x01 }, 3, 1, 1, 0);
            CPG_Project glaze = new CPG_Project();
            Assert.True(glaze.MakeFromCharPadProjects(fg, bg));

            Assert.Equal(new uint[] { 1, 0, 0 }, new[] { glaze.MapFG.Data[0, 0], glaze.MapFG.Data[0, 1], glaze.MapFG.Data[0, 2] });
            // The top-left FG cell is the solid char, yet after the merge char 0 must still be
            // blank so that it stays see-through.
            Assert.Equal(0x00, glaze.Chars1.Items[0].Data[0]);
        }

        [Fact]
        public void OpenProject_NarrowMapKeepsTheScrollBarAtZero()
        {
            using (Form_Main form = new Form_Main())
            {
                // A map 30 cells wide is put straight into the private field, then the form is
                // refreshed. The map fits without scrolling, so the bar has no range.
                typeof(Form_Main).GetField("ProjFG", Private).SetValue(form, TestProjects.Make(new byte[] { 0 }, 30, new uint[30]));
                typeof(Form_Main).GetMethod("UpdateForm", Private).Invoke(form, null);
                HScrollBar bar = (HScrollBar)typeof(Form_Main).GetField("scrollBarFG", Private).GetValue(form);

                Assert.Equal(0, bar.Minimum);
                Assert.Equal(0, bar.Maximum);
                Assert.Equal(0, bar.Value);
            }
        }

        /// <summary>
        /// These are the flags for the private instance members reached on Form_Main.
        /// </summary>
        private static readonly BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// The main window's loaders, in its order.
        /// </summary>
        private static readonly Func<string, CP_Project>[] Loaders =
            { CP_FileIO_CTM7.Load, CP_FileIO_CTM6.Load, CP_FileIO_CTM5.Load, CP_FileIO_CTM4.Load };

        [Fact]
        public void OpenProject_EachVersionLoadsThroughItsOwnLoaderOnly()
        {
            Func<CP_Project, string, bool>[] savers = { CP_FileIO_CTM7.Save, CP_FileIO_CTM6.Save, CP_FileIO_CTM5.Save };
            // savers[v] and Loaders[v] are the same version. Only the loader at the matching index
            // may return a project, and every other loader must return null.
            for (int v = 0; v < savers.Length; v++)
            {
                string path = TestProjects.TempFile(".ctm");
                Assert.True(savers[v](TestProjects.Make(new byte[] { 0x00, 0x18 }, 2, 1, 0), path));
                for (int l = 0; l < Loaders.Length; l++)
                {
                    CP_Project p = Loaders[l](path);
                    Assert.Equal(l == v, p != null);
                    // The loaded map's first cell must name the char holding 0x18 in row 3.
                    if (p != null) { Assert.Equal(0x18, p.Chars.Items[p.Map.Data[0, 0]].Data[3]); }
                }
                File.Delete(path);
            }

            string text = TestProjects.TempFile(".ctm");
            // The text is long enough to pass a length check, so each loader must refuse it on its
            // content instead.
            File.WriteAllText(text, "This is not a project file, but it is long enough to be read as one.");
            Assert.All(Loaders, load => Assert.Null(load(text)));
            File.Delete(text);
        }

        [Fact]
        public void BuildAndShow_RefusesTilesAndDifferentDisplayModes()
        {
            CP_Project fg = TestProjects.Make(new byte[] { 0x00, 0xFF }, 2, 1, 0);
            // A project with tiles is refused as a merge input.
            CP_Project tiled = new CP_Project(4, 2, 2, 2, 2, 1);
            Assert.False(new CPG_Project().MakeFromCharPadProjects(fg, tiled));

            CP_Project mcm = TestProjects.Make(new byte[] { 0x00, 0xFF }, 2, 1, 0);
            mcm.Settings.DisplayMode = DisplayModes.MCM;
            Assert.False(new CPG_Project().MakeFromCharPadProjects(fg, mcm));

            // A merge that fails past the window's own checks leaves no merged project to export.
            using (Form_Main form = new Form_Main())
            {
                CP_Project noMap = TestProjects.Make(new byte[] { 0x00 }, 1, 0);
                noMap.Map = null;
                // Both projects are placed in the window's private fields, as if they had been
                // opened.
                typeof(Form_Main).GetField("ProjFG", Private).SetValue(form, fg);
                typeof(Form_Main).GetField("ProjBG", Private).SetValue(form, noMap);
                Assert.False((bool)typeof(Form_Main).GetMethod("MakeGlazeProject", Private).Invoke(form, null));
                Assert.Null(typeof(Form_Main).GetField("ProjGlaze", Private).GetValue(form));
            }
        }

        [Fact]
        public void Preview_DrawsForegroundOverBackgroundWithChar0SeeThrough()
        {
            CPG_Project glaze = Build();
            SOLDENIA_ColourManagerARGB coma = new SOLDENIA_ColourManagerARGB();
            CPG_Renderer rend = new CPG_Renderer(coma);
            // Maps a palette index to the ARGB value that the renderer draws for it.
            Func<int, int> colour = c => (int)coma.PaletteNormal.Items[c].GetValue();

            // The second argument picks the char set (0 or 1 here), the third scrolls by columns,
            // and the next two flags switch FG and BG drawing on or off.
            Bitmap both = rend.DrawScreen_Glaze(glaze, 0, 0, 0, true, true, false);
            Assert.Equal(colour(5), both.GetPixel(7, 0).ToArgb());      // BG pixel through FG char 0
            Assert.Equal(colour(9), both.GetPixel(6, 0).ToArgb());      // screen colour
            Assert.Equal(colour(5), both.GetPixel(8, 0).ToArgb());      // FG solid char
            Assert.Equal((int)rend.COLR_EMPTY, both.GetPixel(24, 0).ToArgb());  // past the map

            Bitmap noFG = rend.DrawScreen_Glaze(glaze, 0, 0, 0, false, true, false);
            // Without FG, x = 8 falls on BG char 3, whose only set pixel is at x = 15.
            Assert.Equal(colour(9), noFG.GetPixel(8, 0).ToArgb());
            Assert.Equal(colour(5), noFG.GetPixel(15, 0).ToArgb());

            Bitmap noBG = rend.DrawScreen_Glaze(glaze, 0, 0, 0, true, false, false);
            // Without BG, the gap in FG char 0 shows the screen colour.
            Assert.Equal(colour(9), noBG.GetPixel(7, 0).ToArgb());

            Bitmap set2 = rend.DrawScreen_Glaze(glaze, 1, 0, 0, true, true, false);
            // In set 2, cell 0's BG pixel has moved from x = 7 to x = 9, and cell 1's from 15 to
            // 17.
            Assert.Equal(colour(9), set2.GetPixel(7, 0).ToArgb());
            Assert.Equal(colour(5), set2.GetPixel(17, 0).ToArgb());

            Bitmap scrolled = rend.DrawScreen_Glaze(glaze, 0, 1, 0, true, true, false);
            Assert.Equal(colour(5), scrolled.GetPixel(0, 0).ToArgb());   // FG moved one column
        }

        [Fact]
        public void ExportBinaries_WritesSevenFiles()
        {
            string folder = TestProjects.TempFolder();
            Assert.True(Build().SaveBinaries(folder));

            string[] names = { "chars1.bin", "chars2.bin", "chars3.bin", "chars4.bin", "char_attribs.bin", "map_fg.bin", "map_bg.bin" };
            // Each of the four char sets holds 5 chars of 8 bytes. The attributes take one byte
            // per char, and each map takes one byte per cell.
            long[] sizes = { 40, 40, 40, 40, 5, 3, 3 };
            Assert.Equal(names.OrderBy(n => n), Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
            for (int i = 0; i < names.Length; i++) { Assert.Equal(sizes[i], new FileInfo(Path.Combine(folder, names[i])).Length); }
            // The BG map file holds the transition chars 2, 3 and 4.
            Assert.Equal(new byte[] { 2, 3, 4 }, File.ReadAllBytes(Path.Combine(folder, "map_bg.bin")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ExportText_WritesConstantsAndByteBlocks()
        {
            string path = TestProjects.TempFile(".asm");
            Assert.True(CPG_FileIO_Text.SaveProject(Build(), path));
            string[] lines = File.ReadAllLines(path);
            File.Delete(path);
            // Returns the first .byte line after the given label.
            Func<string, string> firstByteLine = label => lines.SkipWhile(l => l != label).First(l => l.StartsWith(".byte"));

            Assert.Contains("COLOURING_METHOD = COLRMETH_PERCHAR", lines);
            Assert.Contains("CHAR_COUNT = 5", lines);
            Assert.Contains("MAP_WID_BG = 3", lines);
            Assert.Equal(".byte " + string.Join(",", Enumerable.Repeat("$00", 8).Concat(Enumerable.Repeat("$ff", 8))), firstByteLine("charset_data_1"));
            // FG chars 0 and 1 open every set unchanged, so set 4's first line matches set 1's.
            Assert.Equal(".byte $00,$00,$00,$00,$00,$00,$00,$00,$ff,$ff,$ff,$ff,$ff,$ff,$ff,$ff", firstByteLine("charset_data_4"));
            // There is one attribute byte per char: FG char 0 has 3 and the other four chars have
            // 5.
            Assert.Equal(".byte $03,$05,$05,$05,$05", firstByteLine("charset_attrib_data"));
            Assert.Equal(".byte $02,$03,$04", firstByteLine("map_data_bg"));
            Assert.Equal(".byte $00,$01,$00", firstByteLine("map_data_fg"));
        }

        [Fact]
        public void InspectCharSets_DrawsEmptySlotsPastTheSet()
        {
            CPG_Renderer rend = new CPG_Renderer(new SOLDENIA_ColourManagerARGB());
            // This draws set index 1 with 16 chars across, so 16 × 8 = 128 px. Slots 5 to 15 lie
            // past the 5-char set and are drawn empty; x = 40 is slot 5.
            Bitmap img = rend.DrawCharsetRegion(Build(), 1, 16, 1, 0, false);

            Assert.Equal(128, img.Width);
            Assert.Equal((int)rend.COLR_EMPTY, img.GetPixel(40, 0).ToArgb());
            Assert.Equal((int)rend.paletteManager.PaletteNormal.Items[5].GetValue(), img.GetPixel(8, 0).ToArgb());
            // x = 33 is column 1 of slot 4, the pixel that moved into char 4 in the second set.
            Assert.Equal((int)rend.paletteManager.PaletteNormal.Items[5].GetValue(), img.GetPixel(33, 0).ToArgb());
            // A null project gives a null image.
            Assert.Null(rend.DrawCharsetRegion(null, 0, 16, 1, 0, false));
        }

        [Fact]
        public void About_NamesTheProgram()
        {
            using (Form_About about = new Form_About())
            {
                Assert.Contains(about.Controls.Cast<Control>(), c => c.Text == Form_Main.AppName);
            }
        }

        [Fact]
        public void UserManual_StandsBesideTheProgram()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // The help file is looked up beside the test binaries.
            Assert.Contains("<html>", File.ReadAllText(Path.Combine(folder, "Help", "Contents.htm")));
        }

        [Fact]
        public void Exit_ClosesTheWindow()
        {
            Form_Main form = new Form_Main();
            form.Show();
            // The menu handler is invoked directly with a null sender, and afterwards the form
            // must be disposed.
            typeof(Form_Main).GetMethod("mnu_Exit_Click", Private).Invoke(form, new object[] { null, EventArgs.Empty });
            Assert.True(form.IsDisposed);
        }
    }
}
