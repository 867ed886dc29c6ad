/*
 * Reads a version 2 tile-map file into a new CP_Project, or returns null if the file can't be
 * opened or fails its checks. The 20-byte header is checked first: signature, version, then an
 * exact file size computed from the counts it stores. Only then is the project built and the file
 * read in one forward pass: chars with attributes, tile cells, optional tile colours, then the
 * map. Settings come from the header last, and 1x1 tiles drop the tile set.
 */
using System.IO;

namespace Nordevan.Chars
{
    public static class CP_FileIO_CTM2
    {
        /// <summary>
        /// Loads Character Tile Map version V2 file
        /// </summary>
        /// 
        public static CP_Project Load(string path)
        {
            // A null path and a file that can't be opened both give null, not an exception.
            if (path == null) return null;
            int i, j, k, l, m, n, u, v, x, y, z;
            byte[] header;
            bool isbroken =false;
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

            header = new byte[20];
            k = l = j = i = m = 0;
            x = y = z = 0;

            // signature check
            if (f.Length < 20) isbroken = true ; // Character to Tile Map file header not valid.
            else
            {
                f.Seek(0, SeekOrigin.Begin);
                // The length test above guarantees 20 bytes, so no read here hits end of file.
                for (l = 0; l < 20; l++) header[l] = (byte)f.ReadByte();

                // The first three bytes must match a fixed signature and byte 3 must be the
                // version, 2.
                if (header[0] != 67 || header[1] != 84 || header[2] != 77) isbroken = true;
                else if (header[3] != 2) isbroken = true;   // incorrect version
                else
                {
                    filesize = 20;
                    // Signature is correct, checking remaining filesize if all data is present
                    m = header[14] + (header[15] << 8) + 1;
                    // Tile count is stored minus one, giving 1 to 256 tiles.
                    x = header[16] + 1;
                    k = header[17];
                    // Tiles in this version are square, so height equals the width byte.
                    j = k;
                    i = j * k;
                    y = header[10] + (header[11] << 8);
                    z = header[12] + (header[13] << 8);

                    // Example: 256 chars, a 40x25 map and 64 tiles of 2x2 give 20 + 2304 + 1000 +
                    // 512 = 3836 bytes, plus 64 for per-tile colours.
                    filesize += m * 9;
                    filesize += y * z;
                    filesize += x * i * 2;
                    // tcolr
                    if (header[8] == 1)
                    {
                        filesize += x;
                    }
                    // The size must match exactly, so trailing bytes also reject the file.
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

            for (l = 0; l < m; l++)
            {
                // Each char is 8 data bytes followed directly by its attribute byte.
                for (n = 0; n < 8; n++) p.Chars.Items[l].Data[n] = (byte)f.ReadByte();
                p.Chars.Items[l].SetAttributeByte((byte)f.ReadByte());
            }

            for (l = 0; l < x; l++)
            {
                for (v = 0; v < j; v++)
                {
                    for (u = 0; u < k; u++)
                    {
                        // Without a tile set the cell bytes are still read so the stream stays
                        // aligned for the data after them.
                        if (p.Tiles != null)
                        {
                            // Each cell is a little-endian 16-bit char index, stored row by row.
                            p.Tiles.Items[l].Data[v, u] = (uint)f.ReadByte();
                            p.Tiles.Items[l].Data[v, u] += (uint)(f.ReadByte() << 8);
                        }
                        else
                        {
                            f.ReadByte();
                            f.ReadByte();
                        }
                    }
                }
            }
            // Decompress runs after the tile cells are filled and before the colour and map data
            // are read.
            p.Decompress();

            // tcolr
            if (header[8] == 1)
            {
                // As in version 4, with 1x1 tiles each tile is a char (and there is no tile set),
                // so tile colours are copied onto the chars.
                for (l = 0; l < x; l++)
                {
                    // One colour byte per tile, read even when there is no tile set.
                    n = f.ReadByte();
                    if (p.Tiles != null) p.Tiles.Items[l].Colour = (byte)n;
                    // For 1x1 tiles the tile number is used directly as a char number.
                    if (k == 1) p.Chars.Items[l].Colour = (byte)n;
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
            // Bg4 is not stored in this header, so it is set to 12, the same as DEF_COLR_BG4.
            p.Settings.Colr_Bg4 = 12;
            // Any colouring byte other than 1 falls back to per-map.
            switch (header[8])
            {
                case 0: p.Settings.ColouringMethod = ColouringMethods.PerMap; break;
                case 1: p.Settings.ColouringMethod = ColouringMethods.PerTile; break;
                default: p.Settings.ColouringMethod = ColouringMethods.PerMap; break;
            }
            if (header[9] > 0) p.Settings.DisplayMode = DisplayModes.MCM;
            else p.Settings.DisplayMode = DisplayModes.HiRes;

            // Tile colours were already copied onto the chars, so per-tile colouring becomes
            // per-char once the tile set is dropped.
            if (k == 1)
            {
                p.Tiles = null;
                if (p.Settings.ColouringMethod == ColouringMethods.PerTile)
                {
                    p.Settings.ColouringMethod = ColouringMethods.PerChar;
                }
            }

            p.FilePath = (string.Copy(path));
            f.Close();
            return p;
        }
    }
}
