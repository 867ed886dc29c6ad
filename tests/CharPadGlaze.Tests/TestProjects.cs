using System.Drawing;
using System.IO;
using Nordevan;
using Nordevan.Chars;

namespace CharPadGlaze.Tests
{
    /// <summary>
    /// Makes small projects, their pictures and temporary files for the tests.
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

        /// <summary>
        /// An MCM project with 2x2 tiles, per-tile colouring, materials and char colours.
        /// </summary>
        public static CP_Project MakeTiled()
        {
            CP_Project p = new CP_Project(3, 2, 2, 2, 3, 2);
            for (int i = 0; i < 3; i++)
            {
                for (int y = 0; y < 8; y++) { p.Chars.Items[i].Data[y] = (byte)(i * 16 + y); }
                p.Chars.Items[i].SetAttributeByte((byte)(0x10 * i + 8 + i));
            }
            p.Tiles.Items[0].Data[0, 1] = 1;
            p.Tiles.Items[1].Data[1, 1] = 2;
            p.Tiles.Items[0].Colour = 10;
            p.Tiles.Items[1].Colour = 13;
            p.Map.Data[1, 2] = 1;
            p.Settings.ColouringMethod = ColouringMethods.PerTile;
            p.Settings.DisplayMode = DisplayModes.MCM;
            p.Settings.Colr_Bg1 = 6;
            p.Settings.Colr_Bg2Mc1 = 2;
            p.Settings.Colr_Bg3Mc2 = 5;
            p.Settings.Colr_Chr = 9;
            return p;
        }

        /// <summary>
        /// The project's whole map as the library draws it, pixel by pixel.
        /// </summary>
        public static int[] Picture(CP_Project p)
        {
            Bitmap img = new CP_Renderer(new SOLDENIA_ColourManagerARGB()).DrawMapRegion(p, p.Map.Width, p.Map.Height, 0, 0, false, false);
            int[] pixels = new int[img.Width * img.Height];
            for (int i = 0; i < pixels.Length; i++) { pixels[i] = img.GetPixel(i % img.Width, i / img.Width).ToArgb(); }
            return pixels;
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
            Xunit.Assert.True(CP_FileIO_CTM7.Save(p, path));
            CP_Project q = CP_FileIO_CTM7.Load(path);
            File.Delete(path);
            return q;
        }
    }
}
