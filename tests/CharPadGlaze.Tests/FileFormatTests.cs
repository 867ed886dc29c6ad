using System.Collections.Generic;
using System.IO;
using Nordevan.Chars;
using Xunit;

namespace CharPadGlaze.Tests
{
    /// <summary>
    /// Project files v1 to v7, SEUCK files, binary dumps and text export.
    /// </summary>
    public class FileFormatTests
    {
        /// <summary>
        /// Writes the bytes to a temporary file, loads it and deletes it.
        /// </summary>
        private static CP_Project LoadBytes(System.Func<string, CP_Project> load, List<byte> bytes)
        {
            string path = TestProjects.TempFile(".ctm");
            File.WriteAllBytes(path, bytes.ToArray());
            CP_Project p = load(path);
            File.Delete(path);
            return p;
        }

        /// <summary>
        /// A v4 file: two chars (solid, then the 0x81 pattern), two 1x1 tiles naming them in
        /// reverse, tile colours 6 and 7 under per-tile colouring, and a 2x1 map of tiles 1, 0.
        /// </summary>
        private static List<byte> Ctm4Bytes()
        {
            List<byte> b = new List<byte> { 67, 84, 77, 4, 11, 12, 13, 14, 1, 0, 1, 0, 1, 1, 1, 2, 0, 1, 0, 0, 0, 0, 0, 0 };
            for (int i = 0; i < 8; i++) { b.Add(0xFF); }
            for (int i = 0; i < 8; i++) { b.Add(0x81); }
            b.AddRange(new byte[] { 3, 3 });            // char attributes (skipped)
            b.AddRange(new byte[] { 1, 0, 0, 0 });      // tile cells, 16-bit
            b.AddRange(new byte[] { 0x21, 0x22 });      // cell attributes
            b.AddRange(new byte[] { 6, 7 });            // tile colours
            b.AddRange(new byte[] { 1, 0 });            // map
            return b;
        }

        [Fact]
        public void LoadV4_OneByOneTilesWithPerTileColouring()
        {
            CP_Project p = LoadBytes(CP_FileIO_CTM4.Load, Ctm4Bytes());

            Assert.NotNull(p);
            Assert.Null(p.Tiles);
            Assert.Equal(ColouringMethods.PerChar, p.Settings.ColouringMethod);
            Assert.Equal(0x81, p.Chars.Items[0].Data[0]);
            Assert.Equal(0xFF, p.Chars.Items[1].Data[0]);
            Assert.Equal(6, p.Chars.Items[0].Colour);
            Assert.Equal(7, p.Chars.Items[1].Colour);
            Assert.Equal(2, p.Chars.Items[0].Material);
            Assert.Equal(1u, p.Map.Data[0, 0]);
            Assert.Equal(11, p.Settings.Colr_Bg1);
            Assert.Equal(DisplayModes.HiRes, p.Settings.DisplayMode);
        }

        [Fact]
        public void LoadV2_OneByOneTilesWithTileColoursKeepsTheMap()
        {
            List<byte> b = new List<byte> { 67, 84, 77, 2, 11, 12, 13, 14, 1, 1, 2, 0, 1, 0, 1, 0, 1, 1, 0, 0 };
            for (int i = 0; i < 8; i++) { b.Add(0xF0); }
            b.Add(0x0A);
            for (int i = 0; i < 8; i++) { b.Add(0x0F); }
            b.Add(0x1B);
            b.AddRange(new byte[] { 0, 0, 1, 0 });      // tile cells, 16-bit
            b.AddRange(new byte[] { 6, 7 });            // tile colours
            b.AddRange(new byte[] { 1, 0 });            // map

            CP_Project p = LoadBytes(CP_FileIO_CTM2.Load, b);

            Assert.NotNull(p);
            Assert.Null(p.Tiles);
            Assert.Equal(new uint[] { 1, 0 }, new[] { p.Map.Data[0, 0], p.Map.Data[0, 1] });
            Assert.Equal(0x0F, p.Chars.Items[1].Data[7]);
            Assert.Equal(11, p.Chars.Items[1].Colour);
            Assert.Equal(DisplayModes.MCM, p.Settings.DisplayMode);
        }
    }
}
