/*
 * Exercises the editing model through xUnit facts: each one builds a small project, char array,
 * map or grid, applies an operation and checks counts, cell values or settings. The restructuring
 * and power-tool facts capture TestProjects.Picture first and compare it after every step. An
 * operation therefore passes only if it changes the layout without changing what is drawn. The
 * copy-store fact round-trips data through temp files and deletes them after reloading.
 */
using System.Linq;
using Nordevan;
using Nordevan.Chars;
using Xunit;

namespace CharPadGlaze.Tests
{
    /// <summary>
    /// Projects, restructuring, power tools, undo, copy store, tiles, ECM banks, maps, char images
    /// and the flexi grid.
    /// </summary>
    public class EditingTests
    {
        [Fact]
        public void NewProject_HasTheAskedSizesAndClampsItsIndices()
        {
            // The asserts tie the first, second, fourth and fifth arguments to 10 chars, 4 tiles,
            // tile height 3 and map width 20.
            CP_Project p = new CP_Project(10, 4, 2, 3, 20, 5);
            Assert.Equal(10, p.Chars.Count);
            Assert.Equal(4, p.Tiles.Count);
            Assert.Equal(3, p.Tiles.Height);
            Assert.Equal(20, p.Map.Width);
            // A 1x1 tile size or a tile count of 0 leaves the project without tiles.
            Assert.Null(new CP_Project(10, 4, 1, 1, 20, 5).Tiles);
            Assert.Null(new CP_Project(10, 0, 2, 2, 20, 5).Tiles);

            // Plant references past the ends: map value 9 with only 4 tiles, and tile cell value
            // 50 with only 10 chars; CorrectDataMax returns true for the change.
            p.Map.Data[0, 0] = 9;
            p.Tiles.Items[1].Data[2, 1] = 50;
            Assert.True(p.CorrectDataMax());
            // Out-of-range references become 0.
            Assert.Equal(0u, p.Map.Data[0, 0]);
            Assert.Equal(0u, p.Tiles.Items[1].Data[2, 1]);

            // With no tiles the map points at chars directly, so 99 is past the 10 chars;
            // NewDataLoaded zeroes it, leaves Chars.Cs at 1, puts the selection's X back to 0 and
            // leaves nothing to undo.
            CP_Project flat = new CP_Project(10, 0, 1, 1, 20, 5);
            flat.Map.Data[4, 19] = 99;
            flat.Map.SelPointA = new SOLDENIA_Point(7, 3);
            flat.NewDataLoaded();
            Assert.Equal(0u, flat.Map.Data[4, 19]);
            Assert.Equal(1, flat.Chars.Cs);
            Assert.Equal(0, flat.Map.SelPointA.X);
            Assert.False(flat.UndoRecorder.CanUndo());
        }

        [Fact]
        public void ProjectSettings_PenIsWideForMulticolourPensOnly()
        {
            CP_ProjectSettings s = new CP_ProjectSettings();
            // The asserts below flip ActivePenIsWide by changing one setting at a time.
            Assert.Equal(new byte[] { 9, 0, 1, 3, 12 }, s.GetPenColours());
            s.ActiveColour = 1;
            Assert.True(s.ActivePenIsWide());
            s.ActiveColour = 3;
            Assert.False(s.ActivePenIsWide());
            // Pen 3 alone was not wide, but with Colr_Chr 11 it is, so the answer depends on that
            // colour too; HiRes then makes it false again.
            s.Colr_Chr = 11;
            Assert.True(s.ActivePenIsWide());
            s.DisplayMode = DisplayModes.HiRes;
            Assert.False(s.ActivePenIsWide());
        }

        [Fact]
        public void Restructure_KeepsThePicture()
        {
            CP_Project p = TestProjects.MakeTiled();
            int[] picture = TestProjects.Picture(p);

            // Detile drops the tile set, widens the map to 6 and switches colouring to PerChar.
            Assert.True(p.Detile());
            Assert.Null(p.Tiles);
            Assert.Equal(6, p.Map.Width);
            Assert.Equal(ColouringMethods.PerChar, p.Settings.ColouringMethod);
            Assert.Equal(picture, TestProjects.Picture(p));

            // Retile(2, 2) builds 6 tiles; compressing with all three removals leaves 2, and
            // Decompress brings back 8 chars.
            Assert.True(p.Retile(2, 2));
            Assert.Equal(6, p.Tiles.Count);
            Assert.Equal(picture, TestProjects.Picture(p));

            CP_CompressorSettings all = new CP_CompressorSettings { RemoveDupeTiles = true, RemoveUnusedChars = true, RemoveUnusedTiles = true };
            p.Compress(all);
            Assert.Equal(2, p.Tiles.Count);
            Assert.Equal(picture, TestProjects.Picture(p));

            Assert.True(p.Decompress());
            Assert.Equal(8, p.Chars.Count);
            Assert.Equal(picture, TestProjects.Picture(p));

            // The first switch gives the tile under map cell (0,0) colour 10; repeating it, or
            // switching a tileless project, returns false.
            Assert.True(p.SwitchColourMethod(ColouringMethods.PerTile, true));
            Assert.Equal(10, p.Tiles.Items[p.Map.Data[0, 0]].Colour);
            Assert.Equal(picture, TestProjects.Picture(p));
            Assert.False(p.SwitchColourMethod(ColouringMethods.PerTile, true));
            Assert.False(new CP_Project(2, 0, 1, 1, 2, 2).SwitchColourMethod(ColouringMethods.PerTile, true));
            // One char per tile cell would need (CharImageMaxCount / 100 + 1) × 100 chars, more
            // than CharImageMaxCount; both calls refuse and change nothing.
            CP_Project huge = new CP_Project(2, CP_Project.CharImageMaxCount / 100 + 1, 10, 10, 2, 2);
            huge.Settings.ColouringMethod = ColouringMethods.PerTile;
            Assert.False(huge.SwitchColourMethod(ColouringMethods.PerChar, true));
            Assert.False(huge.Detile());
            Assert.Equal(ColouringMethods.PerTile, huge.Settings.ColouringMethod);
            Assert.NotNull(huge.Tiles);

            // A key map installs its table and leaves SpaceValue at 0; None clears the table to
            // null.
            Assert.True(p.SetKeyMap(KeyCharMap.Subscii_x37));
            Assert.Same(CP_AsciiConversionTables.ConvTable_Subscii_x37, p.AsciiConversionTable);
            Assert.Equal(0u, p.Map.SpaceValue);
            Assert.True(p.SetKeyMap(KeyCharMap.None));
            Assert.Null(p.AsciiConversionTable);
        }

        [Fact]
        public void PowerTools_RemapEveryReference()
        {
            // Chars: blank, A, A again, B (only in an unused tile), C in colour 2.
            CP_Project p = new CP_Project(5, 4, 2, 1, 2, 2);
            // Each char repeats one row byte eight times, so chars 1 and 2 are identical.
            byte[] rows = { 0x00, 0xF0, 0xF0, 0x3C, 0x81 };
            for (int i = 0; i < 5; i++) { p.Chars.Items[i].Data = Enumerable.Repeat(rows[i], 8).ToArray(); p.Chars.Items[i].Colour = 5; }
            p.Chars.Items[4].Colour = 2;
            p.Chars.Items[4].Material = 3;
            // Tiles are 2x1 char pairs: 0 = (1,4), 1 = (2,4), 2 = (3,3), 3 = (0,1); the map holds
            // tiles 0, 1 and 3, so tile 2 is unused.
            uint[][] tiles = { new uint[] { 1, 4 }, new uint[] { 2, 4 }, new uint[] { 3, 3 }, new uint[] { 0, 1 } };
            for (int t = 0; t < 4; t++) { p.Tiles.Items[t].Data[0, 0] = tiles[t][0]; p.Tiles.Items[t].Data[0, 1] = tiles[t][1]; }
            p.Map.Data[0, 1] = 1;
            p.Map.Data[1, 0] = 3;
            p.Settings.ColouringMethod = ColouringMethods.PerChar;
            p.Settings.DisplayMode = DisplayModes.HiRes;
            int[] picture = TestProjects.Picture(p);

            // Trace: merging char 2 into 1 leaves 4 chars and makes tile 1 equal tile 0, leaving 3
            // tiles; the (3,3) tile is unused, leaving 2; char 3 was only in it, leaving 3 chars.
            Assert.True(CP_ProjectPowerTools.Chars_SafeRemoveDuplicates(p));
            Assert.Equal(4, p.Chars.Count);
            Assert.True(CP_ProjectPowerTools.Tiles_SafeRemoveDuplicates(p));
            Assert.Equal(3, p.Tiles.Count);
            Assert.True(CP_ProjectPowerTools.Tiles_SafeRemoveUnused(p));
            Assert.Equal(2, p.Tiles.Count);
            Assert.True(CP_ProjectPowerTools.Chars_SafeRemoveUnused(p));
            Assert.Equal(3, p.Chars.Count);
            Assert.Equal(picture, TestProjects.Picture(p));

            Assert.True(CP_ProjectPowerTools.Chars_SafeSwap(p, 0, 2));
            Assert.True(CP_ProjectPowerTools.Tiles_SafeSwap(p, 0, 1));
            Assert.Equal(picture, TestProjects.Picture(p));
            // Blank and A have colour 5 and C colour 2, so C first shows an ascending sort; C, the
            // only char whose material is set, then ends up last.
            Assert.True(CP_ProjectPowerTools.Chars_SafeSortByColour(p));
            Assert.Equal(2, p.Chars.Items[0].Colour);
            Assert.True(CP_ProjectPowerTools.Chars_SafeSortByMaterial(p));
            Assert.Equal(3, p.Chars.Items[2].Material);
            Assert.Equal(picture, TestProjects.Picture(p));
        }

        [Fact]
        public void UndoRedo_ReturnsToTheEarlierAndLaterState()
        {
            // The two Add calls bracket the edits, so Undo returns to the first snapshot and Redo
            // to the second; a further Redo returns false.
            CP_Project p = TestProjects.Make(new byte[] { 0x00, 0xFF }, 2, 0, 0);
            p.UndoRecorder.Add();
            p.Map.Data[0, 1] = 1;
            p.Chars.Items[0].Data[0] = 0x80;
            p.UndoRecorder.Add();

            Assert.True(p.UndoRecorder.Undo());
            Assert.Equal(0u, p.Map.Data[0, 1]);
            Assert.Equal(0x00, p.Chars.Items[0].Data[0]);
            Assert.True(p.UndoRecorder.CanRedo());
            Assert.True(p.UndoRecorder.Redo());
            Assert.Equal(1u, p.Map.Data[0, 1]);
            Assert.Equal(0x80, p.Chars.Items[0].Data[0]);
            Assert.False(p.UndoRecorder.Redo());
        }

        [Fact]
        public void UndoRedo_ClipsTheTileSelectionToTheRestoredTile()
        {
            CP_Project p = new CP_Project(16, 2, 4, 4, 10, 10);
            // The tiles shrink to 2x2 before Add; Undo still brings back the 4-wide tiles.
            p.Tiles.Resize(2, 2);
            p.UndoRecorder.Add();

            Assert.True(p.UndoRecorder.Undo());
            Assert.Equal(4, p.Tiles.Width);
            CP_Tile tile = p.Tiles.Items[p.Tiles.Cs];
            // This selection is valid only in a 4-wide tile; Redo must clip each coordinate to 1,
            // the last index of a 2-wide tile.
            tile.SelPointA = new SOLDENIA_Point(3, 3);
            tile.SelPointB = new SOLDENIA_Point(3, 2);

            Assert.True(p.UndoRecorder.Redo());
            tile = p.Tiles.Items[p.Tiles.Cs];
            Assert.Equal(2, p.Tiles.Width);
            Assert.Equal(1, tile.SelPointA.X);
            Assert.Equal(1, tile.SelPointA.Y);
            Assert.Equal(1, tile.SelPointB.X);
        }

        [Fact]
        public void CopyStore_ReloadsFromItsTempFiles()
        {
            CP_Project p = TestProjects.MakeTiled();
            p.Decompress();
            p.Tiles.Items[1].Name = "Ledge";
            // Each part goes to its own temp file and is reloaded into a fresh store.
            CP_CopyStore store = new CP_CopyStore { Chars = p.Chars.Copy(), XTiles = CP_XTileTransport.Fetch(p, 0, 1), MapRegion = p.Map.Copy() };
            Assert.True(store.SaveCharsToTempFile());
            Assert.True(store.SaveTilesToTempFile());
            Assert.True(store.SaveMapToTempFile());

            CP_CopyStore back = new CP_CopyStore();
            // Returns the number of chars read, 8 after the decompression above.
            Assert.Equal(8, back.LoadCharsFromTempFile());
            Assert.True(back.LoadTilesFromTempFile());
            Assert.True(back.LoadMapFromTempFile());
            back.DeleteTempFiles();

            Assert.Equal(p.Chars.Items.Select(c => c.Data), back.Chars.Items.Select(c => c.Data));
            Assert.Equal(p.Chars.Items.Select(c => c.GetAttributeByte()), back.Chars.Items.Select(c => c.GetAttributeByte()));
            Assert.Equal("Ledge", back.XTiles.Items[1].Name);
            Assert.Equal(13, back.XTiles.Items[1].Colour);
            // The char image at [1,1] of the reloaded tile must match project char 7.
            Assert.Equal(p.Chars.Items[7].Data, back.XTiles.Items[1].Images[1, 1].Data);
            Assert.Equal(p.Map.Data, back.MapRegion.Data);
        }

        [Fact]
        public void XTile_EditedAsOneImageIsWrittenBackIntoItsChars()
        {
            CP_Project p = TestProjects.MakeTiled();
            p.Settings.DisplayMode = DisplayModes.HiRes;
            Assert.True(p.Decompress());
            // Fetch returns tile 1 as a standalone XTile addressed in pixels across its chars.
            CP_XTile tile = CP_XTileTransport.Fetch(p, 1);

            Assert.True(tile.SetPixel(8, 9, 3, false, p.Settings));     // char (1,1), pixel (0,1)
            Assert.True(tile.FlipTB());
            Assert.Equal(0x21, p.Chars.Items[7].Data[1]);                // the project is untouched
            Assert.True(CP_XTileTransport.InstallOver(p, tile, 1));

            // Flipping swaps the char rows too: char (1,1) is now at (1,0), upside down.
            Assert.Equal(0xA1, p.Chars.Items[5].Data[6]);
            Assert.Equal(0x06, p.Chars.Items[7].Data[1]);
            // The pen set at row 9 now reads at row 6: the flip maps row y to 15 - y in the 16-row
            // tile.
            Assert.Equal(3, tile.GetPixel(8, 6, false));
            // InstallOver returns false for a fresh MakeTiled project that has not been
            // decompressed.
            Assert.False(CP_XTileTransport.InstallOver(TestProjects.MakeTiled(), tile, 1));

            CP_XTile odd = new CP_XTile(3, 1);
            odd.Images[0, 1].Colour = 10;
            odd.Images[0, 1].Data[0] = 0x40;                             // pair 0 holds pen 1
            // The middle char of a 3-wide XTile mirrors onto itself: 0x40 becoming 0x41 copies
            // pair 0 (01) into pair 3, reflecting its left half onto the right.
            Assert.True(odd.ReflectLR(new CP_ProjectSettings { ColouringMethod = ColouringMethods.PerChar }));
            Assert.Equal(0x41, odd.Images[0, 1].Data[0]);

            CP_Project three = TestProjects.MakeTiled();
            Assert.True(three.Decompress());
            three.Tiles.Cs = 0;
            // Inserting a copy of tile 1 at index 1 gives colours 10, 13, 13, leaves map cell
            // [1,2] at 2 and makes char 11 repeat char 7.
            Assert.True(CP_XTileTransport.InstallInsert(three, CP_XTileTransport.Fetch(three, 1, 1), 1));
            Assert.Equal(new byte[] { 10, 13, 13 }, three.Tiles.Items.Select(t => t.Colour));
            Assert.Equal(2u, three.Map.Data[1, 2]);
            Assert.Equal(three.Chars.Items[7].Data, three.Chars.Items[11].Data);
            three.Tiles.Ca = three.Tiles.Cb = 0;
            // FetchDelete returns the removed colour-13 tile and leaves two behind.
            Assert.Equal(13, CP_XTileTransport.FetchDelete(three, 2, 2).Items[0].Colour);
            Assert.Equal(new byte[] { 10, 13 }, three.Tiles.Items.Select(t => t.Colour));
        }

        [Fact]
        public void EcmSplitter_EditsEvery64CharBank()
        {
            CP_CharImageArray chars = new CP_CharImageArray(130);
            for (int i = 0; i < 130; i++) { chars.Items[i].Data[0] = (byte)i; }
            CP_ECM_Splitter banks = new CP_ECM_Splitter(chars);
            Assert.Equal(3, banks.SubArrays.Length);

            // Index 70 is offset 6 of the second bank; the asserts show a blank at offset 6 of
            // both full banks, later chars moved up one, and 3 × 64 = 192 chars combined.
            Assert.True(banks.InsertBlanks(70, 1));
            CP_CharImageArray combined = banks.Combine();

            Assert.Equal(192, combined.Count);
            foreach (int bank in new[] { 0, 64 })
            {
                Assert.Equal(bank + 5, combined.Items[bank + 5].Data[0]);
                Assert.True(combined.Items[bank + 6].IsClear());
                Assert.Equal(bank + 6, combined.Items[bank + 7].Data[0]);
            }
            Assert.Equal(129, combined.Items[129].Data[0]);
        }

        [Fact]
        public void Map_ChangesTheGridAsNamed()
        {
            SOLDENIA_Map map = new SOLDENIA_Map(4, 3);
            // FillInc numbers the 4x3 cells 0 to 11 row by row.
            map.FillInc(new SOLDENIA_Rect(0, 0, 4, 3), 0, 11);
            Assert.Equal(new uint[] { 0, 1, 2, 3 }, Row(map, 0));

            Assert.True(map.ScrollLeft(true));
            // The first column wraps round to the end; FlipLR then reverses each row.
            Assert.Equal(new uint[] { 1, 2, 3, 0 }, Row(map, 0));
            Assert.True(map.FlipLR());
            Assert.Equal(new uint[] { 0, 3, 2, 1 }, Row(map, 0));
            Assert.True(map.InsertBlankRow(1));
            // Old row 1, now 4, 7, 6, 5 after the scroll and flip, moves down to row 2.
            Assert.Equal(new uint[] { 0, 0, 0, 0 }, Row(map, 1));
            Assert.Equal(new uint[] { 4, 7, 6, 5 }, Row(map, 2));
            Assert.True(map.DeleteColumn(0));
            Assert.Equal(3, map.Width);
            Assert.True(map.Rotate90(false));
            Assert.Equal(3, map.Height);
            // Values 9 to 11 are present before this call; afterwards none exceeds 9.
            Assert.True(map.CorrectDataDeletion(2, 3, false));
            Assert.False(map.ContainsGreaterThan(9));

            SOLDENIA_Map ecm = new SOLDENIA_Map(2, 1);
            ecm.Data[0, 0] = 9;
            ecm.Data[0, 1] = 11;
            // With the third argument true, 9 is kept while 11 becomes 0.
            Assert.True(ecm.CorrectDataInsertion(10, 55, true));
            Assert.Equal(new uint[] { 9, 0 }, Row(ecm, 0));

            // Typing with a key map: letters fold to screen codes, then the line wraps.
            CP_Project p = new CP_Project(64, 0, 1, 1, 4, 2);
            p.SetKeyMap(KeyCharMap.C64RomUpper_x64);
            Assert.True(p.Map.CursorPrintString("Hi!", p.AsciiConversionTable));
            Assert.Equal(new uint[] { 8, 9, 33, 0 }, Row(p.Map, 0));
            Assert.True(p.Map.CursorPrintString("a b", p.AsciiConversionTable));
            // The second call starts row 1 instead of filling row 0's last cell, leaving
            // SelPointA.X at 3.
            Assert.Equal(new uint[] { 1, 32, 2 }, Row(p.Map, 1).Take(3));
            Assert.Equal(3, p.Map.SelPointA.X);
            Assert.False(p.Map.CursorPrintString("x", null));
        }

        private static uint[] Row(SOLDENIA_Map map, int y)
        {
            return Enumerable.Range(0, map.Width).Select(x => map.Data[y, x]).ToArray();
        }

        [Fact]
        public void CharImage_EditsHiresPixelsAndMulticolourPairs()
        {
            CP_CharImage c = new CP_CharImage();
            // Hires x = 1 is bit 6, so pen 3 sets 0x40 and reads back as 3.
            Assert.True(c.SetPixel(1, 0, 3, false));
            Assert.Equal(0x40, c.Data[0]);
            Assert.Equal(3, c.GetPixel(1, 0, false));
            // Multicolour x = 2 falls in pair 1 (bits 5-4), so pen 2 writes 10 there as 0x20; x =
            // 3 reads the same pair, and x = 8 is past the row and reads 0xFF.
            Assert.True(c.SetPixel(2, 1, 2, true));
            Assert.Equal(0x20, c.Data[1]);
            Assert.Equal(2, c.GetPixel(3, 1, true));
            Assert.Equal(0xFF, c.GetPixel(8, 0, false));

            Assert.True(c.FlipLR(true));
            Assert.Equal(0x08, c.Data[1]);      // pair 1 moves to pair 2, value kept
            // Pair 0 moves to pair 3 giving 0x01; the hires scroll shifts it to 0x02, and Negative
            // inverts that to 0xFD.
            Assert.Equal(0x01, c.Data[0]);
            Assert.True(c.ScrollLeft(false));
            Assert.Equal(0x02, c.Data[0]);
            Assert.True(c.Negative());
            Assert.Equal(0xFD, c.Data[0]);
            Assert.True(c.Rotate90(false));

            // 0x5B gives colour 11 from the low nibble and material 5 from the high one.
            c.SetAttributeByte(0x5B);
            Assert.Equal(11, c.Colour);
            Assert.Equal(5, c.Material);
            Assert.True(c.IsMulticolour());

            CP_CharImageArray chars = new CP_CharImageArray(3);
            chars.Items[2].Data[0] = 7;
            // Two blanks at 1 push the tagged char to 4; swapping it to 0 and deleting index 0
            // removes it.
            Assert.True(chars.InsertBlanks(1, 2, false));
            Assert.Equal(5, chars.Count);
            Assert.Equal(7, chars.Items[4].Data[0]);
            Assert.True(chars.Swap(0, 4, false));
            Assert.Equal(7, chars.Items[0].Data[0]);
            Assert.True(chars.Delete(0, false));
            Assert.Equal(4, chars.Count);
            Assert.Equal(0, chars.Items.Count(i => i.Data[0] == 7));

            // An array pasted over itself at an offset, or appended to itself, keeps its order.
            CP_CharImageArray own = new CP_CharImageArray(3);
            for (int i = 0; i < 3; i++) { own.Items[i].Data[0] = (byte)(i + 1); }
            // Pasting [1,2,3] over itself at 1 grows it to four items; appending to itself doubles
            // it, and the insert puts another 1 at index 2.
            Assert.True(own.PasteOver(own, 1, false));
            Assert.Equal(new byte[] { 1, 1, 2, 3 }, own.Items.Select(i => i.Data[0]));
            Assert.True(own.PasteAppend(own));
            Assert.Equal(new byte[] { 1, 1, 2, 3, 1, 1, 2, 3 }, own.Items.Select(i => i.Data[0]));
            Assert.True(own.PasteInsert(own.Copy(0, 0, false), 2, true));
            Assert.Equal(new byte[] { 1, 1, 1, 2, 3, 1, 1, 2, 3 }, own.Items.Take(9).Select(i => i.Data[0]));
        }

        [Fact]
        public void FlexiGrid_KeepsItsSizeWithinLimits()
        {
            // Width 0 rises to WIDTH_MIN and height 300 falls to HEIGHT_MAX; the setters clamp
            // too, 500 to 256 and -3 to 1.
            CP_FlexiGrid grid = new CP_FlexiGrid(0, 300);
            Assert.Equal(CP_FlexiGrid.WIDTH_MIN, grid.Width);
            Assert.Equal(CP_FlexiGrid.HEIGHT_MAX, grid.Height);
            grid.Width = 500;
            grid.Height = -3;
            Assert.Equal(256, grid.Width);
            Assert.Equal(1, grid.Height);
        }
    }
}
