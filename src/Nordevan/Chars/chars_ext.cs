using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;

namespace Nordevan.Chars
{
    #region Static Image Import Tools

    public static class CP_ImageImportTools
    {
        public static bool BitmapToGreyscale(Bitmap bmp)
        {
            // Converts a bitmap to greyscale using weighted luma values
            if (bmp == null) return false;
            int x, y;
            int i;
            for (y = 0; y < bmp.Height; y++)
                for (x = 0; x < bmp.Width; x++)
                {
                    Color col = bmp.GetPixel(x, y);
                    // These are the Rec. 601 luma weights; they add up to 1.0, so the result stays
                    // within 0..255 and alpha is kept.
                    i = (int)((col.R * 0.3) + (col.G * 0.59) + (col.B * 0.11));
                    Color grey = Color.FromArgb(col.A, i, i, i);
                    bmp.SetPixel(x, y, grey);
                }
            return true;
        }

        public static int BitmapCountColours(Bitmap bmp)
        {
            // Counts and returns the number of distinct colours in an image
            if (bmp == null) return 0;
            int x, y;
            // ToArgb includes alpha, so two pixels with the same RGB but different alpha count as
            // different colours.
            HashSet<uint> cols = new HashSet<uint>();
            for (y = 0; y < bmp.Height; y++)
                for (x = 0; x < bmp.Width; x++)
                    cols.Add((uint)bmp.GetPixel(x, y).ToArgb());
            return cols.Count;
        }

        public static bool CropWholeCells(ref Bitmap bmp, int cellWidth, int cellHeight)
        {
            // Crops a source bitmap to a whole number of cells, (i.e. the width a multiple of cellWidth, and same for height), to make it easier to split into cells. The crop happens at the bottom and right side, as it's only in exceptional and rare circumstances you'd consider an upper and left crop anyway.
            if (bmp == null) return false;
            cellWidth = cellWidth < 1 ? 1 : cellWidth;
            cellHeight = cellHeight < 1 ? 1 : cellHeight;
            // Integer division rounds down to whole cells, e.g. 103x50 with 8x8 cells gives 96x48.
            int newWidth = (bmp.Width / cellWidth) * cellWidth;
            int newHeight = (bmp.Height / cellHeight) * cellHeight;
            // A bitmap smaller than one cell has nothing left to keep.
            if (newWidth < 1 || newHeight < 1) return false;
            // Clone produces a new bitmap, which replaces the caller's.
            bmp = bmp.Clone(new Rectangle(0, 0, newWidth, newHeight), PixelFormat.Format32bppArgb);
            return true;
        }

        public static bool GamutSnap16(Bitmap bmp, SOLDENIA_ColourPaletteARGB palette)
        {
            // Runs a snap through the 16-gamut, converting each pixel to the closest palette colour.
            if (bmp == null || palette == null) return false;
            int x, y;
            uint src;
            // This seed value only has to differ from the first pixel, so that the first lookup
            // runs; if it happens to match, newCol stays at 0.
            uint lastval = 0x31415926;  // This small cache speeds up runs of repeated colours
            byte newCol = 0;
            for (y = 0; y < bmp.Height; y++)
                for (x = 0; x < bmp.Width; x++)
                {
                    src = (uint)bmp.GetPixel(x, y).ToArgb();
                    if (src != lastval)
                    { 
                        newCol = palette.FindClosestColour(src);
                        lastval = src;
                    }
                    // Every pixel is rewritten with the palette entry, including those that hit
                    // the cache.
                    bmp.SetPixel(x, y, Color.FromArgb((int)palette.Items[newCol].GetValue()));
                }
            return true;
        }
    }

    #endregion
    
    #region CTM1 (CharPad Map v1) File I/O

    public static class CP_FileIO_CTM1
    {
        public static CP_Project Load(string path)
        {
            if (path == null) return null;

            // If the file cannot be opened, Load returns null instead of throwing.
            FileStream f; try { f = File.OpenRead(path); } catch { return null; }
            byte[] head = new byte[20];
            int width = 0, height = 0, tiles_w = 0, tiles_h = 0, map_width = 0, map_height = 0;
            int x, y, n, z;
            bool cancel = false;

            // The header is 20 bytes: "CTM" and version 1, four colour bytes at 0x04..0x07, the
            // colouring method at 0x08, the multicolour flag at 0x09, the map size as 16-bit
            // little-endian at 0x0A..0x0D, and the last char index and last tile index at 0x0E and
            // 0x0F.
            if (f.Length < 20) cancel = true;
            else
            {
                f.Seek(0, SeekOrigin.Begin);
                for (x = 0; x < 20; x++) head[x] = (byte)f.ReadByte();
                if (head[0x00] != 'C' || head[0x01] != 'T' || head[0x02] != 'M') cancel = true;
                else if (head[0x03] != 0x01) cancel = true;
                else
                {
                    long size = 20;  // 20 Byte Header
                    // The stored counts are last indices, so a byte of 0xFF means 256 chars or
                    // tiles.
                    tiles_w = head[0x0E] + 1;
                    tiles_h = head[0x0F] + 1;
                    width = 4;
                    height = 4;
                    map_width = head[0x0A] + (head[0x0B] << 8);
                    map_height = head[0x0C] + (head[0x0D] << 8);
                    // The file has to match its expected size exactly. For example, with 256
                    // chars, 64 tiles, a 40x25 map and per-tile colour: 20 + 2048 + 1024 + 1000 +
                    // 64 = 4156 bytes.
                    size += tiles_w * 8;  // 8 Bytes per char
                    size += tiles_h * 16;  // 16 Bytes per tile
                    size += map_width * map_height;  // Layer 1 (1-byte per map ref)
                    if (head[0x08] == 1)  // Tile colouring
                        size += tiles_h;
                    if (head[0x08] == 2)  // Char colouring
                        size += tiles_h * 16;
                    if (size != f.Length) cancel = true;
                }
            }
            if (cancel)
            {
                f.Close();
                return null;
            }

            CP_Project p = new CP_Project(tiles_w, tiles_h, 4, 4, map_width, map_height);
            
            for (z = 0; z < tiles_w; z++)
                for (x = 0; x < 8; x++)
                    p.Chars.Items[z].Data[x] = (byte)f.ReadByte();
            for (z = 0; z < tiles_h; z++)
                for (y = 0; y < height; y++)
                    for (x = 0; x < width; x++)
                        p.Tiles.Items[z].Data[y, x] = (uint)f.ReadByte();
            // Per-char colour data, 16 bytes per tile, is skipped rather than loaded. This keeps
            // the stream position in line for the map that follows.
            n = tiles_h * width * height;
            if (head[0x08] == 2)  // Char colouring
                for (x = 0; x < n; x++)
                    f.ReadByte();
            if (head[0x08] == 1)  // Tile colouring
                for (x = 0; x < tiles_h; x++)
                    p.Tiles.Items[x].Colour = (byte)f.ReadByte();
            // Read in MAP
            for (y = 0; y < map_height; y++)
                for (x = 0; x < map_width; x++)
                    p.Map.Data[y, x] = (uint)f.ReadByte();
            // Now interpret CTM file colour flags out of CharPad v1.x
            p.Settings.Colr_Bg1 = head[0x04];
            p.Settings.Colr_Bg2Mc1 = head[0x05];
            p.Settings.Colr_Bg3Mc2 = head[0x06];
            p.Settings.Colr_Chr = head[0x07];
            // The v1 format has no fourth background colour, so a fixed value is used.
            p.Settings.Colr_Bg4 = 12;
            switch (head[0x08])
            {
                case 0:
                    p.Settings.ColouringMethod = ColouringMethods.PerMap;
                    break;
                case 1:
                    p.Settings.ColouringMethod = ColouringMethods.PerTile;
                    break;
                case 2:
                    p.Settings.ColouringMethod = ColouringMethods.PerChar;
                    break;
                default:
                    p.Settings.ColouringMethod = ColouringMethods.PerMap;
                    break;
            }
            // Any non-zero flag byte counts as multicolour mode.
            if (head[0x09] > 0)
                p.Settings.DisplayMode = DisplayModes.MCM;
            else
                p.Settings.DisplayMode = DisplayModes.HiRes;
            p.FilePath = String.Copy(path);
            f.Close();
            return p;
        }
    }


    #endregion

    #region XTile Transport

    public static class CP_XTileTransport
    {
        /// <summary>
        /// This makes a full copy: editing the returned tile does not change the project, and
        /// InstallOver is what writes it back.
        /// </summary>
        public static CP_XTile Fetch(CP_Project proj, int tile_n)
        {
            // Loads a tile from the project's Tilesetter and converts it into a cross-tile (XTile) to be used for editing or export, and returns it
            if (proj == null) return null;
            if (proj.Tiles == null || proj.Chars == null) return null;
            // Each char index in the tile must be a valid position in proj.Chars, or the lookup
            // fails.
            if (tile_n < 0 || tile_n > proj.Tiles.Count - 1) return null;
            int width = proj.Tiles.Width;
            int height = proj.Tiles.Height;
            int x, y; uint n;
            CP_XTile t;
            if ((t = new CP_XTile(width, height)) == null) return null;
            for (y = 0; y < height; y++)
                for (x = 0; x < width; x++)
                {
                    n = proj.Tiles.Items[tile_n].Data[y, x];
                    CP_CharImage temp = proj.Chars.Items[(int)n].Copy();
                    t.Images[y, x].PasteOver(temp);
                }
            t.Colour = proj.Tiles.Items[tile_n].Colour;
            t.Name = String.Copy(proj.Tiles.Items[tile_n].Name);
            t.Tag = proj.Tiles.Items[tile_n].Tag;
            return t;
        }

        public static CP_XTile FetchGhost(CP_Project proj, int tile_n)
        {
            // Loads a tile from the project's Tilesetter and converts it into a cross-tile (XTile) to be used for display or export only, and returns it. The tile data in this variety is a by-reference link from the XTile into the project's Char library. So changes to the Xtile will be reflected with changes in the actual project's char pool. This is why it's called a ghost, any project export or addressing functions may give the same result as the XTile as it's analog.
            if (proj == null) return null;
            if (proj.Tiles == null || proj.Chars == null) return null;
            if (tile_n < 0 || tile_n > proj.Tiles.Count - 1) return null;
            int width = proj.Tiles.Width;
            int height = proj.Tiles.Height;
            int x, y; uint n;
            CP_XTile t;
            if ((t = new CP_XTile(width, height)) == null) return null;
            for (y = 0; y < height; y++)
                for (x = 0; x < width; x++)
                {
                    n = proj.Tiles.Items[tile_n].Data[y, x];
                    // The same CP_CharImage object is shared with the project, so SetPixel and
                    // other edits on the returned tile change the project's chars.
                    t.Images[y, x] = proj.Chars.Items[(int)n];
                }
            t.Colour = proj.Tiles.Items[tile_n].Colour;
            t.Name = String.Copy(proj.Tiles.Items[tile_n].Name);
            t.Tag = proj.Tiles.Items[tile_n].Tag;
            return t;
        }

        public static CP_XTileArray Fetch(CP_Project proj, int tile_a, int tile_b)
        {
            // Loads a range of tiles from the project's Tilesetter and converts them into a cross-tile array (XTileArray) to be used for editing or export, and returns them
            if (proj == null) return null;
            if (proj.Tiles == null || proj.Chars == null) return null;
            // tile_a and tile_b are both inclusive, so 3..5 gives 3 tiles.
            if (tile_a > tile_b) return null;
            if (tile_a < 0 || tile_a > proj.Tiles.Count - 1) return null;
            if (tile_b < 0 || tile_b > proj.Tiles.Count - 1) return null;
            int width, height;
            int count = tile_b - tile_a + 1;
            width = proj.Tiles.Width;
            height = proj.Tiles.Height;
            int n, x, y; uint m;
            CP_XTileArray t;
            if ((t = new CP_XTileArray(count, width, height)) == null) return null;
            for (n = 0; n < count; n++)
            {
                for (y = 0; y < height; y++)
                    for (x = 0; x < width; x++)
                    {
                        m = proj.Tiles.Items[tile_a + n].Data[y, x];
                        CP_CharImage temp = proj.Chars.Items[(int)m].Copy();
                        t.Items[n].Images[y, x].PasteOver(temp);
                    }
                t.Items[n].Colour = proj.Tiles.Items[tile_a + n].Colour;
                t.Items[n].Name = String.Copy(proj.Tiles.Items[tile_a + n].Name);
                t.Items[n].Tag = proj.Tiles.Items[tile_a + n].Tag;
            }
            return t;
        }

        public static CP_XTileArray FetchGhost(CP_Project proj, int tile_a, int tile_b)
        {
            // Loads a range of tiles from the project's Tilesetter and converts them into a cross-tile array (XTileArray) to be used for display or export only, and returns them. The tile data in this variety is a by-reference link from the XTile into the project's Char library. So changes to the XtileArray will be reflected with changes in the actual project's char pool. This is why it's called a ghost, any project export or addressing functions may give the same result as the XtileArray is analog.
            if (proj == null) return null;
            if (proj.Tiles == null || proj.Chars == null) return null;
            if (tile_a > tile_b) return null;
            if (tile_a < 0 || tile_a > proj.Tiles.Count - 1) return null;
            if (tile_b < 0 || tile_b > proj.Tiles.Count - 1) return null;
            int width, height;
            int count = tile_b - tile_a + 1;
            width = proj.Tiles.Width;
            height = proj.Tiles.Height;
            int n, x, y; uint m;
            CP_XTileArray t;
            if ((t = new CP_XTileArray(count, width, height)) == null) return null;
            for (n = 0; n < count; n++)
            {
                for (y = 0; y < height; y++)
                    for (x = 0; x < width; x++)
                    {
                        m = proj.Tiles.Items[tile_a + n].Data[y, x];
                        CP_CharImage temp = proj.Chars.Items[(int)m];
                        t.Items[n].Images[y, x] = temp;
                    }
                t.Items[n].Colour = proj.Tiles.Items[tile_a + n].Colour;
                t.Items[n].Name = String.Copy(proj.Tiles.Items[tile_a + n].Name);
                t.Items[n].Tag = proj.Tiles.Items[tile_a + n].Tag;
            }
            return t;
        }

        public static CP_XTileArray FetchDelete(CP_Project proj, int tile_a, int tile_b)
        {
            // Fetches one or more tiles from the project and deletes them. Also performs a correction.
            if (proj == null) return null;
            if (proj.Chars == null || proj.Tiles == null) return null;
            if (tile_a < 0 || tile_a > proj.Tiles.Count - 1) return null;
            if (tile_b < 0 || tile_b > proj.Tiles.Count - 1) return null;
            if (tile_a > tile_b) return null;
            // The range that is fetched and deleted is tile_a..tile_b.
            int ca = tile_a;
            int cb = tile_b;
            CP_XTileArray res = CP_XTileTransport.Fetch(proj, ca, cb);
            if (proj.Tiles.Delete(ca, cb))
            {
                if (proj.Map != null)
                    proj.Map.CorrectDataDeletion(ca, cb, false);
                proj.Tiles.Cb = proj.Tiles.Ca;
                return res;
            }
            return null;
        }

        /// <summary>
        /// Char k of tile n is written to Chars[n*W*H + y*W + x], so this relies on decompressed
        /// tiles, where each tile owns its own run of chars. AreDecompressed enforces that.
        /// </summary>
        public static bool InstallOver(CP_Project proj, CP_XTile xtile, int tile_n)
        {
            if (proj == null) return false;
            if (proj.Tiles == null || proj.Chars == null) return false;
            if (xtile == null) return false;
            if (tile_n < 0 || tile_n > proj.Tiles.Count-1) return false;
            if (xtile.Width != proj.Tiles.Width || xtile.Height != proj.Tiles.Height) return false;
            if (proj.Tiles.AreDecompressed() == false) return false;
            int x, y;
            int width = proj.Tiles.Width;
            int height = proj.Tiles.Height;
            int chars = width*height;
            for (y = 0; y < height; y++)
                for (x = 0; x < width; x++)
                {
                    CP_CharImage c = xtile.Images[y, x].Copy();
                    proj.Chars.Items[tile_n*chars + y*width + x].PasteOver(c);
                }
            proj.Tiles.Items[tile_n].Colour = xtile.Colour;
            proj.Tiles.Items[tile_n].Name = String.Copy(xtile.Name);
            proj.Tiles.Items[tile_n].Tag = xtile.Tag;
            return true;
        }

        public static bool InstallInsert(CP_Project proj, CP_XTileArray xtiles, int tile_n)
        {
            if (proj == null) return false;
            if (proj.Tiles == null || proj.Chars == null) return false;
            if (xtiles == null) return false;
            if (tile_n < 0 || tile_n > proj.Tiles.Count - 1) return false;
            if (xtiles.Width != proj.Tiles.Width || xtiles.Height != proj.Tiles.Height) return false;
            if (proj.Tiles.AreDecompressed() == false) return false;
            // Blanks are inserted at tile_n. Decompressing afterwards restores one char run per
            // tile before the copy.
            if (proj.Tiles.InsertBlanks(tile_n, xtiles.Count))
            {

                proj.Decompress();

                int start = tile_n;

                if (proj.Map != null)
                    proj.Map.CorrectDataInsertion(start, xtiles.Count, false);
                return CP_XTileTransport.InstallOver(proj, xtiles, start);
            }
            return false;
        }

        public static bool InstallOver(CP_Project proj, CP_XTileArray xtiles, int tile_n)
        {
            if (proj == null) return false;
            if (proj.Tiles == null || proj.Chars == null) return false;
            if (xtiles == null) return false;
            if (tile_n < 0 || tile_n > proj.Tiles.Count - 1) return false;
            if (xtiles.Width != proj.Tiles.Width || xtiles.Height != proj.Tiles.Height) return false;
            if (proj.Tiles.AreDecompressed() == false) return false;

            // When the array runs past the end, the tile set grows, the char pool is resized to
            // match, and the tile data is renumbered in sequence so that the index formula still
            // holds.
            if (tile_n + xtiles.Count > proj.Tiles.Count)
            {
                proj.Tiles.Resize(tile_n + xtiles.Count);
                proj.Chars.Resize(proj.Tiles.Count * proj.Tiles.Width * proj.Tiles.Height);
                proj.Tiles.SequentializeData();
            }

            int x, y;
            int width = proj.Tiles.Width;
            int height = proj.Tiles.Height;
            int chars = width * height;
            for (int n = 0; n< xtiles.Count; n++)
            {
                for (y = 0; y < height; y++)
                    for (x = 0; x < width; x++)
                    {
                        CP_CharImage c = xtiles.Items[n].Images[y, x].Copy();
                        proj.Chars.Items[(tile_n + n) * chars + y * width + x].PasteOver(c);
                    }
                proj.Tiles.Items[tile_n + n].Colour = xtiles.Items[n].Colour;
                proj.Tiles.Items[tile_n + n].Name = String.Copy(xtiles.Items[n].Name);
                proj.Tiles.Items[tile_n + n].Tag = xtiles.Items[n].Tag;
            }
            return true;
        }

        public static bool InstallAppend(CP_Project proj, CP_XTileArray xtiles)
        {
            if (proj == null) return false;
            if (proj.Tiles == null || proj.Chars == null) return false;
            if (xtiles == null) return false;
            if (xtiles.Width != proj.Tiles.Width || xtiles.Height != proj.Tiles.Height) return false;
            if (proj.Tiles.AreDecompressed() == false) return false;

            // Resize for append
            proj.Tiles.Resize(proj.Tiles.Count + xtiles.Count);
            proj.Chars.Resize(proj.Tiles.Count * proj.Tiles.Width * proj.Tiles.Height);
            proj.Tiles.SequentializeData();

            int x, y;
            int width = proj.Tiles.Width;
            int height = proj.Tiles.Height;
            int chars = width * height;
            int append;
            // After the resize, the appended tiles take the last xtiles.Count slots.
            append = proj.Tiles.Count - xtiles.Count;
            for (int n = 0; n < xtiles.Count; n++)
            {
                for (y = 0; y < height; y++)
                    for (x = 0; x < width; x++)
                    {
                        CP_CharImage c = xtiles.Items[n].Images[y, x].Copy();
                        proj.Chars.Items[(append + n) * chars + y * width + x].PasteOver(c);
                    }
                proj.Tiles.Items[append + n].Colour = xtiles.Items[n].Colour;
                proj.Tiles.Items[append + n].Name = String.Copy(xtiles.Items[n].Name);
                proj.Tiles.Items[append + n].Tag = xtiles.Items[n].Tag;
            }
            return true;
        }
    }

    #endregion
}
