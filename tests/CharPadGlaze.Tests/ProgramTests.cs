using System.IO;
using System.Reflection;
using System.Windows.Forms;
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
            Assert.Equal(new uint[] { 0, 1, 0 }, new[] { glaze.MapFG.Data[0, 0], glaze.MapFG.Data[0, 1], glaze.MapFG.Data[0, 2] });
            Assert.Equal(new uint[] { 2, 3, 4 }, new[] { glaze.MapBG.Data[0, 0], glaze.MapBG.Data[0, 1], glaze.MapBG.Data[0, 2] });
            // Set 2 shifts the BG by 2 px: the left neighbour's right pixel comes in at x=1.
            Assert.Equal(0x01, glaze.Chars1.Items[3].Data[0]);
            Assert.Equal(0x40, glaze.Chars2.Items[3].Data[0]);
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
            Assert.Equal(0x00, glaze.Chars1.Items[0].Data[0]);
        }

        [Fact]
        public void OpenProject_NarrowMapKeepsTheScrollBarAtZero()
        {
            using (Form_Main form = new Form_Main())
            {
                BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
                typeof(Form_Main).GetField("ProjFG", flags).SetValue(form, TestProjects.Make(new byte[] { 0 }, 30, new uint[30]));
                typeof(Form_Main).GetMethod("UpdateForm", flags).Invoke(form, null);
                HScrollBar bar = (HScrollBar)typeof(Form_Main).GetField("scrollBarFG", flags).GetValue(form);

                Assert.Equal(0, bar.Minimum);
                Assert.Equal(0, bar.Maximum);
                Assert.Equal(0, bar.Value);
            }
        }
    }
}
