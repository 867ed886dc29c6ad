/*
 * Checks the project loaders and savers, either by building a file byte by byte or by saving a
 * project, then loading it and comparing fields. LoadBytes writes a byte list to a temporary file,
 * passes the path to a loader and deletes the file, so hand-built files take the same path as
 * files on disk. The v1, v2 and v4 formats are only read. The v5, v6 and v7 formats are saved,
 * loaded back and compared through AssertSameTiled. Other tests cover the fixed-size SEUCK layout,
 * the raw binary dumps of chars, tiles and map, and the assembler text export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nordevan;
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
            // The file is deleted only after the loader returns. A null from a loader that refuses
            // the file is handed back unchanged for the caller to assert on.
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
            // This is the 24-byte header. The version, 4, is at index 3, which is the byte the
            // refusal test overwrites. Index 4 loads as Colr_Bg1, so the test expects 11.
            List<byte> b = new List<byte> { 67, 84, 77, 4, 11, 12, 13, 14, 1, 0, 1, 0, 1, 1, 1, 2, 0, 1, 0, 0, 0, 0, 0, 0 };
            // Char 0 has every bit set and char 1 repeats 0x81, so the two chars can still be told
            // apart after the loader reorders them.
            for (int i = 0; i < 8; i++) { b.Add(0xFF); }
            for (int i = 0; i < 8; i++) { b.Add(0x81); }
            b.AddRange(new byte[] { 3, 3 });            // char attributes (skipped)
            // Each tile cell is two bytes, low byte first. Tile 0 names char 1 and tile 1 names
            // char 0.
            b.AddRange(new byte[] { 1, 0, 0, 0 });      // tile cells, 16-bit
            // Material is read from these cell bytes: 0x21 on tile 0 comes back as material 2 on
            // the new char 0.
            b.AddRange(new byte[] { 0x21, 0x22 });      // cell attributes
            b.AddRange(new byte[] { 6, 7 });            // tile colours
            // The map holds tile indices 1 then 0. Once the 1x1 tiles are folded into chars, these
            // values are used unchanged as char indices.
            b.AddRange(new byte[] { 1, 0 });            // map
            return b;
        }

        [Fact]
        public void LoadV4_OneByOneTilesWithPerTileColouring()
        {
            // Folding the 1x1 tiles makes new char i the char that tile i names, with tile i's
            // colour and material. Tile 0 names the 0x81 char, so that char becomes char 0 with
            // colour 6. The map's first cell, tile 1, reads as char 1, the solid one.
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
        public void LoadV2_OneByOneTilesWithTileColoursKeepsTheMapAndColours()
        {
            // The v2 header is 20 bytes, with version 2 at index 3. Here tile 0 names char 0 and
            // tile 1 names char 1, so unlike in the v4 file the char order survives the folding.
            List<byte> b = new List<byte> { 67, 84, 77, 2, 11, 12, 13, 14, 1, 1, 2, 0, 1, 0, 1, 0, 1, 1, 0, 0 };
            for (int i = 0; i < 8; i++) { b.Add(0xF0); }
            // Each v2 char is eight data bytes followed by one more byte, which the loader must
            // consume before the next char. Otherwise char 1's last data byte would not read 0x0F.
            b.Add(0x0A);
            for (int i = 0; i < 8; i++) { b.Add(0x0F); }
            b.Add(0x1B);
            b.AddRange(new byte[] { 0, 0, 1, 0 });      // tile cells, 16-bit
            b.AddRange(new byte[] { 6, 7 });            // tile colours
            b.AddRange(new byte[] { 1, 0 });            // map

            CP_Project p = LoadBytes(CP_FileIO_CTM2.Load, b);

            Assert.NotNull(p);
            Assert.Null(p.Tiles);
            // The map keeps tile indices 1, 0, and these now name chars directly.
            Assert.Equal(new uint[] { 1, 0 }, new[] { p.Map.Data[0, 0], p.Map.Data[0, 1] });
            Assert.Equal(0x0F, p.Chars.Items[1].Data[7]);
            // As in version 4, the tile colours move onto the chars.
            Assert.Equal(new byte[] { 6, 7 }, p.Chars.Items.Select(c => c.Colour));
            Assert.Equal(ColouringMethods.PerChar, p.Settings.ColouringMethod);
            Assert.Equal(DisplayModes.MCM, p.Settings.DisplayMode);
        }

        /// <summary>
        /// A v1 file: two chars, one 4x4 tile of chars 0 and 1, tile colour 9, a 2x1 map.
        /// </summary>
        private static List<byte> Ctm1Bytes()
        {
            // The v1 header is 20 bytes, with version 1 at index 3. Index 7 loads as Colr_Chr, so
            // the test expects 14.
            List<byte> b = new List<byte> { 67, 84, 77, 1, 11, 12, 13, 14, 1, 1, 2, 0, 1, 0, 1, 0, 0, 0, 0, 0 };
            b.AddRange(Enumerable.Repeat((byte)0xAA, 8));
            b.AddRange(Enumerable.Repeat((byte)0x55, 8));
            // The 4x4 tile's 16 cells are single bytes alternating 0 and 1. Cell [0,1] is i = 1,
            // so it names char 1.
            for (int i = 0; i < 16; i++) { b.Add((byte)(i % 2)); }
            b.Add(9);                                   // tile colour
            // The two map bytes both name tile 0.
            b.AddRange(new byte[] { 0, 0 });            // map
            return b;
        }

        [Fact]
        public void LoadV1_ReadsCharsTilesColoursAndMap()
        {
            // A tile larger than 1x1 is kept as a tile, so its colour stays on the tile and the
            // colouring method is PerTile.
            CP_Project p = LoadBytes(CP_FileIO_CTM1.Load, Ctm1Bytes());

            Assert.Equal(2, p.Chars.Count);
            Assert.Equal(0x55, p.Chars.Items[1].Data[0]);
            Assert.Equal(4, p.Tiles.Width);
            Assert.Equal(1u, p.Tiles.Items[0].Data[0, 1]);
            Assert.Equal(9, p.Tiles.Items[0].Colour);
            Assert.Equal(ColouringMethods.PerTile, p.Settings.ColouringMethod);
            Assert.Equal(DisplayModes.MCM, p.Settings.DisplayMode);
            Assert.Equal(14, p.Settings.Colr_Chr);
        }

        /// <summary>
        /// Compares what every saved format must carry: char data and material, tile data and
        /// colour, map cells, the first four pen colours, and both mode settings. Char colours and
        /// tile names are checked separately by the tests that need them.
        /// </summary>
        private static void AssertSameTiled(CP_Project a, CP_Project b)
        {
            Assert.Equal(a.Chars.Items.Select(c => c.Data), b.Chars.Items.Select(c => c.Data));
            Assert.Equal(a.Chars.Items.Select(c => c.Material), b.Chars.Items.Select(c => c.Material));
            Assert.Equal(a.Tiles.Count, b.Tiles.Count);
            Assert.Equal(a.Tiles.Items.Select(t => t.Data), b.Tiles.Items.Select(t => t.Data));
            Assert.Equal(a.Tiles.Items.Select(t => t.Colour), b.Tiles.Items.Select(t => t.Colour));
            Assert.Equal(a.Map.Data, b.Map.Data);
            Assert.Equal(a.Settings.GetPenColours().Take(4), b.Settings.GetPenColours().Take(4));
            Assert.Equal(a.Settings.ColouringMethod, b.Settings.ColouringMethod);
            Assert.Equal(a.Settings.DisplayMode, b.Settings.DisplayMode);
        }

        /// <summary>
        /// Savers and SavedLoaders pair up by index (v5, v6, v7). The loops below save with one
        /// format and read the file back with that format's own loader.
        /// </summary>
        private static readonly Func<CP_Project, string, bool>[] Savers = { CP_FileIO_CTM5.Save, CP_FileIO_CTM6.Save, CP_FileIO_CTM7.Save };
        private static readonly Func<string, CP_Project>[] SavedLoaders = { CP_FileIO_CTM5.Load, CP_FileIO_CTM6.Load, CP_FileIO_CTM7.Load };

        [Fact]
        public void SaveV5V6V7_LoadsBackTheSameProject()
        {
            for (int v = 0; v < Savers.Length; v++)
            {
                string path = TestProjects.TempFile(".ctm");
                // MakeTiled is called again for the comparison rather than reusing the instance
                // that was saved.
                Assert.True(Savers[v](TestProjects.MakeTiled(), path));
                CP_Project back = SavedLoaders[v](path);
                File.Delete(path);
                AssertSameTiled(TestProjects.MakeTiled(), back);
            }

            // A tile name longer than the 32 bytes a name may take is cut, and what follows it
            // still loads.
            CP_Project named = TestProjects.MakeTiled();
            named.Tiles.Items[0].Name = new string('N', 40);
            named.Tiles.Items[1].Name = "Ledge";
            // The loop starts at index 1, so only v6 and v7 are checked for tile names.
            for (int v = 1; v < Savers.Length; v++)
            {
                string path = TestProjects.TempFile(".ctm");
                Assert.True(Savers[v](named, path));
                CP_Project back = SavedLoaders[v](path);
                // The saved bytes are kept so a file with a longer name than any saver writes can
                // be built from them.
                List<byte> longer = File.ReadAllBytes(path).ToList();
                File.Delete(path);
                Assert.Equal(new[] { new string('N', 32), "Ledge" }, back.Tiles.Items.Select(t => t.Name));
                AssertSameTiled(TestProjects.MakeTiled(), back);

                // A longer name from elsewhere is read up to its terminator and kept to 33 bytes.
                longer.InsertRange(longer.IndexOf((byte)'L') + 5, Enumerable.Repeat((byte)'e', 30));
                back = LoadBytes(SavedLoaders[v], longer);
                Assert.Equal("Ledge" + new string('e', 28), back.Tiles.Items[1].Name);
                AssertSameTiled(TestProjects.MakeTiled(), back);
            }

            // Per-char colouring without tiles keeps each char's colour.
            CP_Project perChar = TestProjects.Make(new byte[] { 0x01, 0x02 }, 2, 1, 0);
            perChar.Chars.Items[1].Colour = 12;
            for (int v = 0; v < Savers.Length; v++)
            {
                string path = TestProjects.TempFile(".ctm");
                Assert.True(Savers[v](perChar, path));
                CP_Project back = SavedLoaders[v](path);
                File.Delete(path);
                Assert.Null(back.Tiles);
                Assert.Equal(12, back.Chars.Items[1].Colour);
                Assert.Equal(ColouringMethods.PerChar, back.Settings.ColouringMethod);
            }
        }

        [Fact]
        public void Load_RefusesABadSignatureVersionOrLength()
        {
            // Each entry pairs a loader with a file it accepts: the hand-built v1 and v4 files,
            // then the v5 to v7 files produced by the savers.
            List<Tuple<Func<string, CP_Project>, List<byte>>> files = new List<Tuple<Func<string, CP_Project>, List<byte>>>
            {
                Tuple.Create<Func<string, CP_Project>, List<byte>>(CP_FileIO_CTM1.Load, Ctm1Bytes()),
                Tuple.Create<Func<string, CP_Project>, List<byte>>(CP_FileIO_CTM4.Load, Ctm4Bytes()),
            };
            for (int v = 0; v < Savers.Length; v++)
            {
                string path = TestProjects.TempFile(".ctm");
                Savers[v](TestProjects.MakeTiled(), path);
                files.Add(Tuple.Create(SavedLoaders[v], File.ReadAllBytes(path).ToList()));
                File.Delete(path);
            }

            foreach (var file in files)
            {
                // Each file is first shown to load, so every null below comes from the single
                // change made to its copy.
                Assert.NotNull(LoadBytes(file.Item1, file.Item2));
                List<byte> badSignature = file.Item2.ToList();
                badSignature[1] = (byte)'X';
                Assert.Null(LoadBytes(file.Item1, badSignature));
                List<byte> badVersion = file.Item2.ToList();
                // Index 3 holds the version, and 3 matches none of the loaders tested here.
                badVersion[3] = 3;
                Assert.Null(LoadBytes(file.Item1, badVersion));
                // Each file is cut to 24 bytes, which is short of its full contents, so every
                // loader must return null.
                Assert.Null(LoadBytes(file.Item1, file.Item2.Take(24).ToList()));
            }
        }

        [Fact]
        public void Seuck_SavesAndLoadsTheFixedLayout()
        {
            // The project has 254 chars, 128 tiles of 5x5, and a map of 512 rows by 8 cells. The
            // cells set below are the last char, the last tile and two corners of the map, so
            // every edge of the fixed layout is read back.
            CP_Project p = new CP_Project(254, 128, 5, 5, 8, 512);
            p.Settings.ColouringMethod = ColouringMethods.PerTile;
            p.Chars.Items[253].Data[7] = 0x99;
            p.Tiles.Items[127].Data[4, 4] = 253;
            p.Tiles.Items[127].Colour = 11;
            p.Map.Data[511, 0] = 127;
            p.Map.Data[0, 7] = 5;
            string path = TestProjects.TempFile(".seuck");

            Assert.True(CP_FileIO_SEUCK.Save(p, path));
            // The file size is fixed by the layout, and the file starts with the two bytes 0 and
            // 66.
            Assert.Equal(9596, new FileInfo(path).Length);
            Assert.Equal(new byte[] { 0, 66 }, File.ReadAllBytes(path).Take(2));
            CP_Project back = CP_FileIO_SEUCK.Load(path);
            File.Delete(path);

            Assert.Equal(0x99, back.Chars.Items[253].Data[7]);
            Assert.Equal(253u, back.Tiles.Items[127].Data[4, 4]);
            Assert.Equal(11, back.Tiles.Items[127].Colour);
            Assert.Equal(127u, back.Map.Data[511, 0]);
            Assert.Equal(5u, back.Map.Data[0, 7]);
            Assert.Equal(DisplayModes.MCM, back.Settings.DisplayMode);
            // Save returns false for a one-char project made by Make.
            Assert.False(CP_FileIO_SEUCK.Save(TestProjects.Make(new byte[] { 0 }, 1, 0), path));
        }

        [Fact]
        public void BinaryDumps_LoadBackTheSameData()
        {
            CP_Project p = TestProjects.MakeTiled();
            string chars = TestProjects.TempFile(".bin"), attribs = TestProjects.TempFile(".bin");
            string tiles = TestProjects.TempFile(".bin"), colours = TestProjects.TempFile(".bin"), map = TestProjects.TempFile(".bin");
            Assert.True(p.Chars.SaveBinary(chars));
            Assert.True(p.Chars.SaveBinaryAttribs(attribs));
            Assert.True(p.Tiles.SaveBinaryData(tiles));
            Assert.True(p.Tiles.SaveBinaryColours(colours));
            Assert.True(p.Map.SaveDataBinary(map));

            // q starts with different sizes (1 char, 2 tiles of 2x2, a 3x2 map) and shares p's
            // settings. Each load must therefore resize its part to what the file holds.
            CP_Project q = new CP_Project(1, 2, 2, 2, 3, 2) { Settings = p.Settings };
            // LoadBinary returns the number of chars read: three chars make a 24-byte file.
            Assert.Equal(3, q.Chars.LoadBinary(chars));
            Assert.True(q.Chars.LoadBinaryAttribs(attribs));
            Assert.True(q.Tiles.LoadBinaryData(tiles));
            Assert.True(q.Tiles.LoadBinaryColours(colours));
            Assert.True(q.Map.LoadDataBinary(map));
            AssertSameTiled(p, q);
            Assert.Equal(p.Chars.Items.Select(c => c.Colour), q.Chars.Items.Select(c => c.Colour));

            // A load address in front (8n + 2 bytes) is skipped.
            File.WriteAllBytes(chars, new byte[] { 0x00, 0x30 }.Concat(File.ReadAllBytes(chars)).ToArray());
            Assert.Equal(3, q.Chars.LoadBinary(chars));
            Assert.Equal(0x21, q.Chars.Items[2].Data[1]);
            foreach (string f in new[] { chars, attribs, tiles, colours, map }) { File.Delete(f); }
        }

        [Fact]
        public void TextExport_WritesLabelledBlocksSixteenValuesALine()
        {
            CP_Project p = TestProjects.MakeTiled();
            SOLDENIA_Map map = new SOLDENIA_Map(5, 4);
            map.Data[3, 4] = 0x1FF;
            string path = TestProjects.TempFile(".asm");
            using (StreamWriter sw = new StreamWriter(path))
            {
                Assert.True(CP_FileIO_Text.WriteCharData(sw, p.Chars));
                Assert.True(CP_FileIO_TextMap.WriteMapData8(sw, map));
                Assert.True(CP_FileIO_TextMap.WriteMapData16Split(sw, map));
            }
            string[] lines = File.ReadAllLines(path);
            // block returns the .byte lines that follow a label line. It skips blank lines first
            // and stops at the first line that is not .byte.
            Func<string, string[]> block = label => lines.SkipWhile(l => l != label).Skip(1).SkipWhile(l => l == "").TakeWhile(l => l.StartsWith(".byte")).ToArray();

            string[] charLines = block("charset_data");
            // Three chars are 24 bytes, written as one line of 16 values and one of 8.
            Assert.Equal(2, charLines.Length);
            Assert.Equal(16, charLines[0].Split(',').Length);
            Assert.Equal("$27", charLines[1].Split(',').Last());
            Assert.Equal(new[] { ".byte $08,$19,$2a" }, block("charset_attrib_data"));
            string[] mapLines = block("map_data");
            // Data[3,4] = 0x1FF is the last of the 20 cells. Twenty values split into lines of 16
            // and 4, and the 8-bit export keeps only the low byte, $ff.
            Assert.Equal(2, mapLines.Length);
            Assert.EndsWith(",$ff", mapLines[1]);
            Assert.Equal(4, mapLines[1].Split(',').Length);
            // The split 16-bit export writes the high bytes under their own label, where 0x1FF
            // gives $01.
            Assert.EndsWith(",$01", block("map_data_hi")[1]);

            // SaveSubMaps8 overwrites the same file, so the lines are read again.
            Assert.True(CP_FileIO_TextSubMaps.SaveSubMaps8(path, map, 2, 2));
            lines = File.ReadAllLines(path);
            Assert.Equal(4, lines.Count(l => l.StartsWith("submap_x")));
            Assert.Equal(new[] { ".byte $00,$00,$00,$00" }, block("submap_x1_y1_data"));

            map.Data[0, 0] = 1;
            // After cell [0,0] is set to 1, the usage table shows char 1 with a count of 1.
            Assert.True(CP_FileIO_Text.SaveStatsCharUsage(path, new CP_Project(2, 0, 1, 1, 5, 4) { Map = map }));
            Assert.Contains(File.ReadAllLines(path), l => l.Trim() == "1         1");
            File.Delete(path);
        }
    }
}
