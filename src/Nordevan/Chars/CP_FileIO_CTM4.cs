/*
 * Reads a version 4 tile-map file into a new CP_Project, or returns null if it can't be opened,
 * fails its checks or holds a char index out of range. The 24-byte header is checked for
 * signature, version 4 and an exact file size. The body is read in one forward pass: char data, a
 * skipped block of per-char attributes, optional tile cells, per-cell attributes, optional tile
 * colours, then the map. When there is no tile set, the chars are rebuilt so there is one copy per
 * tile.
 */
using System.IO;

namespace Nordevan.Chars
{
    public static class CP_FileIO_CTM4
    {
        /// <summary>
        /// Loads Character Tile Map version V4 file
        /// </summary>
        /// 
        public static CP_Project Load(string path)
        {
            if (path == null) return null;
            int i, j, k, l, m, n, u, v, x, y, z;
            uint bu;
            byte[] header;
            byte bb;
            bool isbroken = false, incompress;
            long filesize;
            FileStream f;

            try
            {
                f = File.OpenRead(path);
            }
            catch
            {
                return null;
            }

            header = new byte[24];
            k = l = j = i = m = x = y = z = 0;
            incompress = isbroken = false;

            // signature check
            if (f.Length < 24) isbroken = true; // Character to Tile Map file header not valid.
            else
            {
                f.Seek(0, SeekOrigin.Begin);
                for (l = 0; l < 24; l++) header[l] = (byte)f.ReadByte();

                // Same three signature bytes as version 2, but the version byte must be 4.
                if (header[0] != 67 || header[1] != 84 || header[2] != 77) isbroken = true;
                else if (header[3] != 4) isbroken = true;   // incorrect version
                else
                {
                    filesize = 24;
                    // Signature is correct, checking remaining filesize if all data is present
                    m = header[10] + (header[11] << 8) + 1;
                    x = header[12] + 1;
                    k = header[13];
                    // Unlike version 2, tile width and height are separate bytes, so tiles may be
                    // non-square.
                    j = header[14];
                    i = j * k;
                    y = header[15] + (header[16] << 8);
                    z = header[17] + (header[18] << 8);
                    // A nonzero byte 19 means the file holds no tile cell indices.
                    if (header[19] != 0) incompress = true;

                    // Example: 256 chars, a 40x25 map and 64 tiles of 2x2, without the flag and
                    // with per-tile colours, give 24 + 2048 + 256 + 1000 + 512 + 256 + 64 = 4160
                    // bytes.
                    filesize += m * 8;
                    filesize += m;
                    filesize += y * z;
                    if (!incompress) filesize += x * i * 2;
                    filesize += x * i;
                    if (header[8] == 1) filesize += x;

                    if (filesize != f.Length)
                    {
                        isbroken = true;
                    }
                }
            }

            if (isbroken)
            {
                f.Close();
                return null;
            }

            // load file into project
            CP_Project p = new CP_Project(m, x, k, j, y, z);

            // Char data is one block of 8 bytes per char, not interleaved with attributes.
            for (l = 0; l < m; l++) // data
            {
                for (n = 0; n < 8; n++) p.Chars.Items[l].Data[n] = (byte)f.ReadByte();
            }
            for (l = 0; l < m; l++) // CLRCHR attributes
            {
                // These m attribute bytes are read and discarded; attributes are taken from the
                // later per-cell block.
                f.ReadByte();
            }

            if (!incompress)
            {
                // With a tile set, each cell is a little-endian 16-bit char index, read row by
                // row.
                if (p.Tiles != null)
                {
                    for (l = 0; l < x; l++)
                    {
                        for (v = 0; v < j; v++)
                        {
                            for (u = 0; u < k; u++)
                            {
                                p.Tiles.Items[l].Data[v, u] = (uint)f.ReadByte();
                                p.Tiles.Items[l].Data[v, u] += (uint)(f.ReadByte() << 8);
                            }
                        }
                    }
                    p.Decompress();
                }
                else
                {
                    // Without a tile set, each of the x entries names a char; a copy of it is
                    // placed at that position, so the result has one char per tile.
                    CP_CharImageArray ch = new CP_CharImageArray(x);
                    for (l = 0; l < x; l++)
                    {
                        bu = (uint)f.ReadByte();
                        bu += (uint)(f.ReadByte() << 8);
                        // An index past the loaded chars closes the file and fails the whole load.
                        if (bu >= p.Chars.Count)
                        {
                            f.Close();
                            return null;
                        }
                        ch.Items[l].PasteOver(p.Chars.Items[bu].Copy());
                    }
                    // Replacing the char set changes p.Chars.Count to x, which the attribute loop
                    // below relies on.
                    p.Chars = ch;
                }
            }
            else
            {
                // When the flag is set no index bytes are read; the tile set is filled by
                // SequentializeData instead.
                if (p.Tiles != null) p.Tiles.SequentializeData();
            }

            // chars clrchr attributes
            for (l = 0; l < x * i; l++)
            {
                // There are x*i bytes; only those with a matching char are applied, and the rest
                // are consumed to keep the stream aligned.
                bb = (byte)f.ReadByte();
                if (l < p.Chars.Count) p.Chars.Items[l].SetAttributeByte(bb);
            }

            // tcolr
            if (header[8] == 1)
            {
                // One colour byte per tile, present only when the colouring byte is 1.
                for (l = 0; l < x; l++)
                {
                    bb = (byte)f.ReadByte();
                    if (p.Tiles != null) p.Tiles.Items[l].Colour = bb;
                    // With 1x1 tiles each tile is a char (and there is no tile set), so tile
                    // colours are copied onto the chars.
                    if (k == 1) p.Chars.Items[l].Colour = bb;
                }
            }

            // tmap
            for (v = 0; v < z; v++)
            {
                // One byte per map cell, z rows of y columns.
                for (u = 0; u < y; u++) p.Map.Data[v, u] = (uint)f.ReadByte();
            }

            // settings
            p.Settings.Colr_Bg1 = header[4];
            p.Settings.Colr_Bg2Mc1 = header[5];
            p.Settings.Colr_Bg3Mc2 = header[6];
            p.Settings.Colr_Chr = header[7];
            p.Settings.Colr_Bg4 = 12;
            // Version 4 adds value 2 for per-char colouring; unknown values fall back to per-map.
            switch (header[8])
            {
                case 0: p.Settings.ColouringMethod = ColouringMethods.PerMap; break;
                case 1: p.Settings.ColouringMethod = ColouringMethods.PerTile; break;
                case 2: p.Settings.ColouringMethod = ColouringMethods.PerChar; break;
                default: p.Settings.ColouringMethod = ColouringMethods.PerMap; break;
            }
            if (header[9] > 0) p.Settings.DisplayMode = DisplayModes.MCM;
            else p.Settings.DisplayMode = DisplayModes.HiRes;

            // With 1x1 tiles the tile set is dropped and per-tile colouring becomes per-char,
            // since the chars already carry the colours.
            if (k == 1)
            {
                p.Tiles = null;
                if (p.Settings.ColouringMethod == ColouringMethods.PerTile)
                {
                    p.Settings.ColouringMethod = ColouringMethods.PerChar;
                }
            }


            // string.Copy stores a separate string instance as the project's path.
            p.FilePath = (string.Copy(path));
            f.Close();
            return p;
        }
    }
}
