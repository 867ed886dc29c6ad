/*
 * Reads and writes version 5 CTM project files: a fixed 20-byte header, then char bitmaps, char
 * attribute bytes, optional tile cells and tile colours, and finally map cells, with every
 * multi-byte value stored little-endian. Load checks the magic, the version and that the length
 * computed from the header equals the file length exactly before it builds a CP_Project, then
 * reads the sections in file order. Save writes the same sections in the same order, so the
 * section order in the two methods must stay in step. Load returns null and Save returns false for
 * null input, a file that can't be opened, or (for Load) a bad header or size.
 */
using System;
using System.IO;

namespace Nordevan.Chars
{
    /// <summary>
    /// Charpad CTM5 Project File IO
    ///
    /// Note: Files are designed to contain at most
    /// 65536 elements.
    /// </summary>
    public static class CP_FileIO_CTM5
    {
        /// <summary>
        /// Loads a CTM5 project from a file
        /// </summary>
        public static CP_Project Load(string path)
        {
            /* Variables */
            int charCount, tileCount, tileWidth, tileHeight, tileSize, mapWidth, mapHeight;
            // idx walks items, idx2 walks bytes or columns, and idx3 walks rows in the
            // two-dimensional loops.
            int idx, idx2, idx3;
            bool error;
            byte[] buffer;
            // The expected total length, built up from the header fields; it must equal the real
            // file length exactly.
            long calcFileLength;

            //Feature flags
            bool hasTiles;
            // When set, the file holds no tile cell bytes and the tile cells are filled by
            // SequentializeData instead of being read.
            bool decompressedTiles;
            bool mcm;

            /* Init */
            FileStream file;
            // A null path, or any failure to open the file, gives null instead of an exception.
            if (path == null) { return null; }
            try
            {
                file = File.OpenRead(path);
            }
            catch
            {
                return null;
            }    

            // The header buffer stays in use after validation: bytes 4 to 8 later supply the
            // colours and the colouring method.
            buffer = new byte[20];
            // These are assigned only in the successful header branch, so zeroing them here
            // satisfies definite assignment for the code after the error check.
            calcFileLength = mapHeight = mapWidth = tileSize = tileHeight = tileWidth = tileCount = charCount = 0;
            hasTiles = decompressedTiles = mcm = false;

            /* Sanity Check */
            /* 3 bytes CTM, 1 byte version, 4 bytes colours, 1 byte colouring method, 1 byte feature flags, 2 bytes char count, 2 bytes tile count, 2 bytes tile dims, 2 bytes map width, 2 bytes map height */
            /* 20 bytes in total */
            error = false;
            // Shorter files are rejected before reading, so the 20 ReadByte calls below never
            // reach end of stream, which would yield -1 cast to 255.
            if (file.Length < 20) { error = true; }
            else
            {
                file.Seek(0, SeekOrigin.Begin);

                for (idx = 0; idx < 20; ++idx) { buffer[idx] = (byte)file.ReadByte(); }

                // 0x43 0x54 0x4D are ASCII "CTM"; byte 3 must be version 5.
                if (buffer[0] != 0x43 || buffer[1] != 0x54 || buffer[2] != 0x4D) { error = true; } //CTM
                else if (buffer[3] != 5 && error == false) { error = true; } //Version
                else
                {
                    //Build Header Data
                    //Set to 20 as header is 20 bytes long
                    calcFileLength = 20;

                    // Counts are stored as count minus one: bytes 0xFF,0x00 give 255 + 0 + 1 = 256
                    // chars, and 0xFF,0xFF gives the maximum of 65536.
                    charCount = buffer[10] + (buffer[11] << 8) + 1;
                    tileCount = buffer[12] + (buffer[13] << 8) + 1;

                    // Tile dimensions are single bytes; tileSize is cells per tile, so a 4x4 tile
                    // gives 16.
                    tileWidth = buffer[14];
                    tileHeight = buffer[15];

                    tileSize = tileWidth * tileHeight;
                    // Map dimensions are stored without the minus-one offset, so a zero here means
                    // an empty map.
                    mapWidth = buffer[16] + (buffer[17] << 8);

                    mapHeight = buffer[18] + (buffer[19] << 8);

                    // Byte 9 holds feature flags: bit 0 tiles present, bit 1 tiles decompressed,
                    // bit 2 multicolour.
                    if ((buffer[9] & 0x01) > 0) { hasTiles = true; }
                    else { hasTiles = false; }

                    if ((buffer[9] & 0x02) > 0) { decompressedTiles = true; }
                    else { decompressedTiles = false; }

                    if ((buffer[9] & 0x04) > 0) { mcm = true; }
                    else { mcm = false; }

                    //Calculate the file size
                    //chardata
                    calcFileLength += charCount * 8;
                    //charattrib
                    calcFileLength += charCount;
                    //mapData
                    calcFileLength += mapWidth * mapHeight * 2;
                    //tileData / Colour
                    if (hasTiles)
                    {
                        // Two bytes per tile cell, only when cells are stored; 256 tiles of 4x4
                        // add 256 * 16 * 2 = 8192 bytes.
                        if (decompressedTiles == false) { calcFileLength += tileCount * tileSize * 2; }
                        // Colouring method byte 1 adds one colour byte per tile, and only when
                        // tiles are present.
                        if (buffer[8] == 1) { calcFileLength += tileCount; } //PerTile
                    }
                    // Example: 256 chars, no tiles and a 40x25 map give 20 + 2048 + 256 + 2000 =
                    // 4324 bytes; any other length is rejected.
                    if (calcFileLength != file.Length) { error = true; } //Size mismatch
                }
            }

            if (error == true)
            {
                // The stream is closed before returning so the file handle is released.
                file.Close();
                return null;
            }
            
            /* Beginning */
            /* Load Data */
            /* Char Data */
            CP_Project newProj = new CP_Project(charCount, tileCount, tileWidth, tileHeight, mapWidth, mapHeight);

            // Eight bitmap bytes per char, read straight after the header in the order Save writes
            // them.
            for (idx = 0; idx < charCount; ++idx)
            {
                for (idx2 = 0; idx2 < 8; ++idx2)
                {
                    newProj.Chars.Items[idx].Data[idx2] = (byte)file.ReadByte();
                }
            }

            /* Char Attributes */
            for (idx = 0; idx < charCount; ++idx)
            {
                // One attribute byte per char follows all the bitmaps.
                newProj.Chars.Items[idx].SetAttributeByte((byte)file.ReadByte());
            }

            /* Tile Data and Colours */
            if (hasTiles == true)
            {
                /* Tile Data */
                if (decompressedTiles == false)
                {
                    // Cells are read row by row within each tile, low byte then high byte: bytes
                    // 0x05,0x01 give 0x0105 = 261.
                    for (idx = 0; idx < tileCount; ++idx)
                    {
                        for (idx3 = 0; idx3 < tileHeight; ++idx3)
                        {
                            for (idx2 = 0; idx2 < tileWidth; ++idx2)
                            {
                                //NOTE: This foolish writing because VB6
                                //versions of CharPad wrote this data the wrong way round...
                                newProj.Tiles.Items[idx].Data[idx3, idx2] = (uint)file.ReadByte();
                                newProj.Tiles.Items[idx].Data[idx3, idx2] += (uint)file.ReadByte() << 8;
                            }
                        }
                    }
                }
                else
                {
                    // No cell bytes are in the file here, so the stream position is already at the
                    // next section.
                    newProj.Tiles.SequentializeData();
                }
            }

            /* Tile Colours */
            if (hasTiles == true && buffer[8] == 1)
            {
                // Read only for method byte 1, the same condition the size check used.
                for (idx = 0; idx < tileCount; ++idx)
                {
                    newProj.Tiles.Items[idx].Colour = (byte)file.ReadByte();
                }
            }

            /* Map Data */
            for (idx3 = 0; idx3 < mapHeight; ++idx3)
            {
                for (idx2 = 0; idx2 < mapWidth; ++idx2)
                {
                    // Map cells are two bytes each, little-endian, row by row; this is the last
                    // section, so it ends at the end of the file.
                    newProj.Map.Data[idx3, idx2] = (uint)file.ReadByte();
                    newProj.Map.Data[idx3, idx2] += (uint)file.ReadByte() << 8;
                }
            }
            /* End of loading */

            /* Build the source project */
            if (mcm == true)
            {
                // Flag bit 2 selects multicolour mode; otherwise the project is hi-res.
                newProj.Settings.DisplayMode = DisplayModes.MCM;
            }
            else
            {
                newProj.Settings.DisplayMode = DisplayModes.HiRes;
            }

            /* Use the colours */
            newProj.Settings.Colr_Bg1 = buffer[4];
            // Header bytes 4 to 7 become the four stored colours; Colr_Bg4 is not in the file and
            // is set to the fixed value 12.
            newProj.Settings.Colr_Bg2Mc1 = buffer[5];
            newProj.Settings.Colr_Bg3Mc2 = buffer[6];
            newProj.Settings.Colr_Chr = buffer[7];
            newProj.Settings.Colr_Bg4 = 12; //Custom

            /* Colouring method */
            switch (buffer[8])
            {
                case 0:
                    newProj.Settings.ColouringMethod = ColouringMethods.PerMap;
                    break;
                case 1:
                    newProj.Settings.ColouringMethod = ColouringMethods.PerTile;
                    break;
                case 2:
                    newProj.Settings.ColouringMethod = ColouringMethods.PerChar;
                    break;
                // Any other method byte is treated as PerMap, which agrees with the size check,
                // since that only adds tile colours for value 1.
                default: //Should never happen
                    newProj.Settings.ColouringMethod = ColouringMethods.PerMap;
                    break;
            }


            // The project records the path it was loaded from.
            newProj.FilePath = String.Copy(path);
            
            file.Close();
            return newProj;
        }

        /// <summary>
        /// Saves a charpad CTM5 project to file.
        /// </summary>
        /// <param name="proj">CP_Project to save</param>
        /// <param name="path">path to save to</param>
        /// <returns>true on success</returns>
        public static bool Save(CP_Project proj, string path)
        {
            /* Input Check */
            if (path == null) { return false; }
            // Tiles may be null and are then saved as a project without tiles, but Chars and Map
            // must be present.
            if (proj == null) { return false; }
            if (proj.Chars == null) { return false; }
            if (proj.Map == null) { return false; }
            
            /* Variables */
            int charCount, tileCount, tileWidth, tileHeight, mapWidth, mapHeight;
            int idx, idx2, idx3;
            // Collects the feature flags with the same bit layout Load reads.
            byte byteMask;

            /* Init */
            FileStream file;
            try
            {
                // File.Create truncates an existing file; a failure to create it gives false.
                file = File.Create(path);
            }
            catch
            {
                return false;
            }    

            try
            {
                file.Seek(0, SeekOrigin.Begin);
                // Called before the header is written, so the counts and sizes written reflect the
                // project as it is after this call.
                proj.CorrectDataMax();


                /* Write Header */
                file.WriteByte(0x43); //CTM
                file.WriteByte(0x54);
                file.WriteByte(0x4D);
                file.WriteByte(5); //Version Major

                file.WriteByte(proj.Settings.Colr_Bg1);
                file.WriteByte(proj.Settings.Colr_Bg2Mc1);
                file.WriteByte(proj.Settings.Colr_Bg3Mc2);
                file.WriteByte(proj.Settings.Colr_Chr);
                // Load maps the values 0, 1 and 2 back to PerMap, PerTile and PerChar.
                file.WriteByte((byte)proj.Settings.ColouringMethod);

                //Feature flags
                byteMask = 0;
                if (proj.Tiles != null)
                {
                    // Bit 0 marks tiles present; adding 2 sets bit 1 when the tiles are
                    // decompressed.
                    byteMask++;
                    if (proj.Tiles.AreDecompressed() == true) { byteMask += 2; }
                }
                if (proj.Settings.DisplayMode == DisplayModes.MCM) { byteMask += 0x04; }

                file.WriteByte(byteMask);




                // Count minus one, split into low and high bytes: 256 chars become 255, written as
                // 0xFF,0x00.
                file.WriteByte((byte)((proj.Chars.Count - 1) & 0x00ff)); //(max + 1) number of char images
                file.WriteByte((byte)(((proj.Chars.Count - 1) & 0xff00) >> 8));

                if (proj.Tiles != null)
                {
                    file.WriteByte((byte)((proj.Tiles.Count - 1) & 0x00ff)); //(max + 1) number of tiles
                    file.WriteByte((byte)(((proj.Tiles.Count - 1) & 0xff00) >> 8));

                    file.WriteByte((byte)proj.Tiles.Width);
                    file.WriteByte((byte)proj.Tiles.Height);
                }
                else
                {
                    // With no tiles the header holds a count byte pair of 0 and 1x1 dimensions;
                    // flag bit 0 is clear, so Load's size check ignores them.
                    file.WriteByte(0);
                    file.WriteByte(0);

                    file.WriteByte(1);
                    file.WriteByte(1);
                }

                // Map dimensions are written unchanged, low byte first.
                file.WriteByte((byte)(proj.Map.Width & 0x00ff));
                file.WriteByte((byte)((proj.Map.Width & 0xff00) >> 8));
            
                file.WriteByte((byte)(proj.Map.Height & 0x00ff));
                file.WriteByte((byte)((proj.Map.Height & 0xff00) >> 8));

                /* Write Data */
                /* Char data */
                charCount = proj.Chars.Count;

                for (idx = 0; idx < charCount; ++idx)
                {
                    for (idx2 = 0; idx2 < 8; ++idx2)
                    {
                        // Eight bitmap bytes per char, in the order Load reads them.
                        file.WriteByte(proj.Chars.Items[idx].Data[idx2]);
                    }
                }

                /* Char Attributes */
                if (proj.Settings.ColouringMethod == ColouringMethods.PerChar) 
                { 
                }
                else
                {
                    // ResetColours runs on the project's own char array, not a copy, before the
                    // attribute bytes are read from it.
                    proj.Chars.ResetColours();
                }

                for (idx = 0; idx < charCount; ++idx)
                {
                    file.WriteByte(proj.Chars.Items[idx].GetAttributeByte());
                }

                /* Tile Data... */
                if (proj.Tiles != null)
                {
                    tileCount = proj.Tiles.Count;
                    tileWidth = proj.Tiles.Width;
                    tileHeight = proj.Tiles.Height;
                    // Decompressed tiles write no cell bytes, matching Load, which then skips
                    // reading them.
                    if (proj.Tiles.AreDecompressed() == false)
                    {
                        for (idx = 0; idx < tileCount; ++idx)
                        {
                            for (idx3 = 0; idx3 < tileHeight; ++idx3)
                            {
                                for (idx2 = 0; idx2 < tileWidth; ++idx2)
                                {
                                    //NOTE: This foolish writing because VB6
                                    //versions of CharPad read this data the wrong way round...
                                    file.WriteByte((byte)(proj.Tiles.Items[idx].Data[idx3, idx2] & 0x00ff));
                                    // Only the low 16 bits are kept: a cell of 0x10105 is written
                                    // as 0x05,0x01.
                                    file.WriteByte((byte)((proj.Tiles.Items[idx].Data[idx3, idx2] & 0xff00) >> 8));
                                }
                            }
                        }
                    }

                    // Tile colours are written only for PerTile, matching Load, which reads them
                    // when the method byte maps to PerTile.
                    if (proj.Settings.ColouringMethod == ColouringMethods.PerTile)
                    {
                        for (idx = 0; idx < tileCount; ++idx)
                        {
                            file.WriteByte(proj.Tiles.Items[idx].Colour);
                        }
                    }
                }
            
                /* Map data */
                if (proj.Map != null)
                {
                    // Map cells come last, two bytes each, row by row.
                    mapWidth = proj.Map.Width;
                    mapHeight = proj.Map.Height;
                    for (idx3 = 0; idx3 < mapHeight; ++idx3)
                    {
                        for (idx2 = 0; idx2 < mapWidth; ++idx2)
                        {
                            file.WriteByte((byte)(proj.Map.Data[idx3, idx2] & 0x00ff));
                            file.WriteByte((byte)((proj.Map.Data[idx3, idx2] & 0xff00) >> 8));
                        }
                    }
                }
            
                // FilePath changes only after all data has been written; an exception leaves it as
                // it was.
                proj.FilePath = String.Copy(path);
            }
            catch
            {
                // Any exception while writing gives false, and the truncated file may be left
                // partly written.
                return false;
            }
            finally
            {
                // Runs on success and on failure, so the stream is always closed.
                file.Close();
            }
            return true;
        }
    } //End of CP_FileIO_CTM5
}
