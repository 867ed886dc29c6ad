using System.IO;
using Nordevan.Chars;

namespace CharPadGlaze.Tests
{
    /// <summary>
    /// Makes small per-char, tile-less projects and temporary files for the tests.
    /// </summary>
    public static class TestProjects
    {
        /// <summary>
        /// One char per entry of rows (every row of the char holds that byte), and a map of the
        /// given cells, row by row.
        /// </summary>
        public static CP_Project Make(byte[] rows, int width, params uint[] cells)
        {
            CP_Project p = new CP_Project(rows.Length, 0, 1, 1, width, cells.Length / width);
            for (int i = 0; i < rows.Length; i++)
            {
                for (int y = 0; y < 8; y++) { p.Chars.Items[i].Data[y] = rows[i]; }
                p.Chars.Items[i].Colour = 5;
            }
            for (int i = 0; i < cells.Length; i++) { p.Map.Data[i / width, i % width] = cells[i]; }
            p.Settings.ColouringMethod = ColouringMethods.PerChar;
            p.Settings.DisplayMode = DisplayModes.HiRes;
            return p;
        }

        public static string TempFile(string ext)
        {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ext);
        }

        public static string TempFolder()
        {
            string path = TempFile("");
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Saves with CTM7 and loads the file back as the main window does.
        /// </summary>
        public static CP_Project SaveAndLoad7(CP_Project p)
        {
            string path = TempFile(".ctm");
            Assert(CP_FileIO_CTM7.Save(p, path));
            CP_Project q = CP_FileIO_CTM7.Load(path);
            File.Delete(path);
            return q;
        }

        private static void Assert(bool ok)
        {
            Xunit.Assert.True(ok);
        }
    }
}
