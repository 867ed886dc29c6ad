using System;
using System.Text;
using System.IO;

namespace Nordevan.Chars
{
    /// <summary>
    /// Charpad CTM6 Project File IO
    ///
    /// Note: Files are designed to contain at most
    /// 65536 elements.
    /// </summary>
    public static class CP_FileIO_CTM6
    {
        /// <summary>
        /// Loads a CTM6 project from a file
        /// </summary>
        public static CP_Project Load(string path)
        {
            /* Variables */
            int charCount, tileCount, tileWidth, tileHeight, mapWidth, mapHeight;
            // idx3 walks rows and idx2 walks columns, matching the [row, column] indexing of the
            // tile and map arrays.
            int idx, idx2, idx3;
            bool error;
            byte[] buffer;
            // bOp receives each segment's sub-marker byte, which is read past without being
            // checked, and later each name byte.
            byte bOp;

            //First byte of every data segment
            byte firstMarker = 218;

            //Feature flags
            bool hasTiles;
            bool mcm;

            /* Init */
            FileStream file;
            // A null path, or a file that cannot be opened, returns null instead of throwing.
            if (path == null) { return null; }
            try
            {
                file = File.OpenRead(path);
            }
            catch
            {
                return null;
            }    

            // The 10-byte header is kept after parsing because the colours and colouring method in
            // it are applied to the project at the end.
            buffer = new byte[10];

            
            charCount = 0;
            tileCount = 0;
            tileWidth = 0;
            tileHeight = 0;
            tileWidth = 0;
            mapHeight = mapWidth = 0;

            hasTiles = false;
            mcm = false;

            error = false;
            // Anything under 10 bytes cannot hold a header. After the header, a short file makes
            // ReadByte return -1, which is cast to 255 and not caught.
            if (file.Length < 10) { error = true; }
            else
            {
                //Read header [10 bytes]

                file.Seek(0, SeekOrigin.Begin);
                
                //Check the constant data in header

                for (idx = 0; idx < 10; ++idx) { buffer[idx] = (byte)file.ReadByte(); }

                // The first three bytes must be the ASCII letters C, T and M.
                if (buffer[0] != 0x43 || buffer[1] != 0x54 || buffer[2] != 0x4D)
                {
                    error = true;
                } //Check for "CTM" magic
                else if (buffer[3] != 6) 
                {
                    error = true;
                } //Check for correct version
                else
                {
                    //Check feature flags

                    if ((buffer[9] & 0x01) > 0) { mcm = true; }
                    else { mcm = false; }

                    // Bit 0 of the flags byte selects multicolour mode and bit 1 says tile
                    // segments are present; this order differs from CTM5.
                    if ((buffer[9] & 0x02) > 0) { hasTiles = true; }
                    else { hasTiles = false; }
                }
            }

            // Every failure path closes the stream before it returns null.
            if (error == true)
            {
                file.Close();
                return null;
            }

            //CHAR DATA

            //Check for Char data marker (218a)
            if (file.ReadByte() == firstMarker) 
            {
                // Every segment starts with marker 218 followed by a letter byte. Only the 218 is
                // checked, and segments are expected in a fixed order.
                bOp = (byte)file.ReadByte();
            }
            else //Marker missing, abort
            {
                file.Close();
                return null;
            }

            //Read char length
            charCount = file.ReadByte() + (file.ReadByte() << 8) + 1;

            //Create CharArray 
            CP_CharImageArray chrs = new CP_CharImageArray(charCount);

            //Load char data
            for (idx = 0; idx < charCount; ++idx)
            {
                // Each character is 8 bytes of bitmap data.
                for (idx2 = 0; idx2 < 8; ++idx2)
                {
                    chrs.Items[idx].Data[idx2] = (byte)file.ReadByte();
                }
            }

            /* CHAR ATTRIB DATA */
            //Check for CharAtrib marker (218b)
            if (file.ReadByte() == firstMarker)
            {
                bOp = (byte)file.ReadByte();
            }
            else //Marker missing, abort
            {
                file.Close();
                return null;
            }
            for (idx = 0; idx < charCount; ++idx)
            {
                // One attribute byte per character, in the same order as the bitmaps.
                chrs.Items[idx].SetAttributeByte((byte)file.ReadByte());
            }


            //TILE DATA
            CP_TileArray tls;

            if (hasTiles == true)
            {
                //Check for tile data marker (218c)
                if (file.ReadByte() == firstMarker)
                {
                    bOp = (byte)file.ReadByte();
                }
                else //Marker missing, abort
                {
                    file.Close();
                    return null;
                }

                //Read tile count
                tileCount = file.ReadByte() + (file.ReadByte() << 8) + 1;
                tileWidth = file.ReadByte();
                tileHeight = file.ReadByte();

                tls = new CP_TileArray(tileCount, tileWidth, tileHeight);

                //Tile Data
                for (idx = 0; idx < tileCount; ++idx)
                {
                    for (idx3 = 0; idx3 < tileHeight; ++idx3)
                    {
                        for (idx2 = 0; idx2 < tileWidth; ++idx2)
                        {
                            //NOTE: This foolish writing because VB6
                            //versions of CharPad wrote this data the wrong way round...
                            
                            tls.Items[idx].Data[idx3, idx2] = (uint)file.ReadByte();
                            // Each cell is a little-endian 16-bit char index: low byte first, then
                            // high byte.
                            tls.Items[idx].Data[idx3, idx2] += (uint)file.ReadByte() << 8;
                        }
                    }
                }

                //Colours if required
                if (buffer[8] == 1)
                {
                    //Check for Colour marker (218d)
                    if (file.ReadByte() == firstMarker)
                    {
                        bOp = (byte)file.ReadByte();
                    }
                    else //Marker missing, abort
                    {
                        file.Close();
                        return null;
                    }

                    for (idx = 0; idx < tileCount; ++idx)
                    {
                        tls.Items[idx].Colour = (byte)file.ReadByte();
                    }
                }

                //Check for Tag marker (218e)
                if (file.ReadByte() == firstMarker)
                {
                    bOp = (byte)file.ReadByte();
                }
                else //Marker missing, abort
                {
                    file.Close();
                    return null;
                }

                //Tags
                for (idx = 0; idx < tileCount; ++idx)
                {
                    tls.Items[idx].Tag = (byte)file.ReadByte();
                }

                //Check for Name marker (218f)
                if (file.ReadByte() == firstMarker)
                {
                    bOp = (byte)file.ReadByte();
                }
                else //Marker missing, abort
                {
                    file.Close();
                    return null;
                }

                //Names 
                byte[] byteName = new byte[33];
                for (idx = 0; idx < tileCount; ++idx)
                {
                    for (idx2 = 0; idx2 < byteName.Length; ++idx2)
                    {
                        byteName[idx2] = 32;
                    }
                    
                    //One-by-one loading while looking for terminating 0
                    idx2 = 0;
                    // Reads stop at the 0 terminator (or the end of the file); only the first 33
                    // bytes of a longer name are kept.
                    do
                    {
                        bOp = (byte)file.ReadByte();
                        if (bOp != 0 && idx2 < 33)
                        {
                            byteName[idx2++] = bOp;
                        }
                    }
                    while (bOp != 0 && file.Position < file.Length);

                    // Bytes are decoded with the system ANSI code page, and Trim removes the space
                    // padding.
                    tls.Items[idx].Name = Encoding.Default.GetString(byteName).Trim();
                }

            }
            else //No tiles
            {
                // Without tile segments the project has no tile set, and Tiles is left null.
                tls = null;
            }

            //MAP DATA

            //Check for Map marker (218g)
            if (file.ReadByte() == firstMarker)
            {
                bOp = (byte)file.ReadByte();
            }
            else //Marker missing, abort
            {
                file.Close();
                return null;
            }

            // Unlike the counts, the map width and height are stored as-is, not minus one.
            mapWidth = file.ReadByte() + (file.ReadByte() << 8);
            mapHeight = file.ReadByte() + (file.ReadByte() << 8);

            SOLDENIA_Map map = new SOLDENIA_Map(mapWidth, mapHeight);
            for (idx3 = 0; idx3 < mapHeight; ++idx3)
            {
                for (idx2 = 0; idx2 < mapWidth; ++idx2)
                {
                    map.Data[idx3, idx2] = (uint)file.ReadByte();
                    map.Data[idx3, idx2] += (uint)file.ReadByte() << 8;
                }
            }

            /* BUILD PROJECT */
            CP_Project newProj = new CP_Project(1, 1, 2, 2, 1, 1);
            if (mcm == true)
            {
                newProj.Settings.DisplayMode = DisplayModes.MCM;
            }
            else
            {
                newProj.Settings.DisplayMode = DisplayModes.HiRes;
            }

            //Use the colours
            newProj.Settings.Colr_Bg1 = buffer[4];
            newProj.Settings.Colr_Bg2Mc1 = buffer[5];
            newProj.Settings.Colr_Bg3Mc2 = buffer[6];
            newProj.Settings.Colr_Chr = buffer[7];
            // The format has no fourth background colour, so it is always set to 12 on load.
            newProj.Settings.Colr_Bg4 = 12; //Custom

            //Colouring method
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
                // Unknown colouring method values fall back to PerMap.
                default: //Should never happen
                    newProj.Settings.ColouringMethod = ColouringMethods.PerMap;
                    break;
            }

            //Data
            newProj.Chars = chrs;
            newProj.Tiles = tls;
            newProj.Map = map;

            // FilePath is set only on success.
            newProj.FilePath = String.Copy(path);
            
            file.Close();
            return newProj;
        }

        /// <summary>
        /// Saves a charpad CTM6 project to file.
        /// </summary>
        /// <param name="proj">CP_Project to save</param>
        /// <param name="path">path to save to</param>
        /// <returns>true on success</returns>
        public static bool Save(CP_Project proj, string path)
        {
            /* Input Check */
            if (path == null) { return false; }
            // Chars and Map are required; Tiles may be null and is then left out of the file.
            if (proj == null) { return false; }
            if (proj.Chars == null) { return false; }
            if (proj.Map == null) { return false; }
            
            /* Variables */
            int charCount, tileCount, tileWidth, tileHeight, mapWidth, mapHeight;
            int idx, idx2, idx3;
            byte byteMask;
            
            //First byte of every data segment
            byte firstMarker = 218;
            //Second byte of every data segment (labelled a - z)
            byte subMarker = 176;
            //0 - charData, 1 - charAttributes, 2 - tileData.... 
            //(a is 176, b is 177, c is 178 etc)

            /* Init */
            FileStream file;
            try
            {
                // File.Create truncates any existing file. A failed write after this point
                // returns false and leaves a partial file behind.
                file = File.Create(path);
            }
            catch
            {
                return false;
            }    

            try
            {
                file.Seek(0, SeekOrigin.Begin);
                // CorrectDataMax runs before any data is written, so the values saved are the
                // corrected ones.
                proj.CorrectDataMax();

                        
                /* Write Header */
                file.WriteByte(0x43); //CTM
                file.WriteByte(0x54);
                file.WriteByte(0x4D);
                file.WriteByte(6); //Version Major

                file.WriteByte(proj.Settings.Colr_Bg1);
                file.WriteByte(proj.Settings.Colr_Bg2Mc1);
                file.WriteByte(proj.Settings.Colr_Bg3Mc2);
                file.WriteByte(proj.Settings.Colr_Chr);
                // The enum is written as its raw value, and Load expects 0 = PerMap, 1 = PerTile, 2 =
                // PerChar.
                file.WriteByte((byte)proj.Settings.ColouringMethod);


                //Feature flags
                byteMask = 0;
                // Bit 0 = multicolour, bit 1 = tiles present; this must match the flag bits read in
                // Load.
                if (proj.Settings.DisplayMode == DisplayModes.MCM) { byteMask++; }
                if (proj.Tiles != null) { byteMask += 0x02; }

                file.WriteByte(byteMask);

                //BUILD CHARS

                //Write Char Data (218a)
                if (proj.Chars != null)
                {
                    charCount = proj.Chars.Count;
                    file.WriteByte(firstMarker);

                    /* Char Data */
                    file.WriteByte(subMarker++);
                    // Count minus one keeps 65536 within 16 bits; larger counts would be truncated by
                    // the masks.
                    file.WriteByte((byte)((charCount - 1) & 0x00ff)); //(max + 1) number of char images
                    file.WriteByte((byte)(((charCount - 1) & 0xff00) >> 8));

                    for (idx = 0; idx < charCount; ++idx)
                    {
                        for (idx2 = 0; idx2 < 8; ++idx2)
                        {
                            file.WriteByte(proj.Chars.Items[idx].Data[idx2]);
                        }
                    }

                    file.WriteByte(firstMarker);
                    file.WriteByte(subMarker++);

                    // Unless colouring is per char, the character colours in the project are reset
                    // before the attribute bytes are written. This changes the project being saved,
                    // not only the file.
                    if (proj.Settings.ColouringMethod != ColouringMethods.PerChar)
                    {
                        proj.Chars.ResetColours();
                    }
                
                    //Char Attributes
                    for (idx = 0; idx < charCount; ++idx)
                    {
                        file.WriteByte(proj.Chars.Items[idx].GetAttributeByte());
                    }
                }

                //BUILD COLOURS / TILES
                if (proj.Tiles != null)
                {
                    tileCount = proj.Tiles.Count;
                    tileWidth = proj.Tiles.Width;
                    tileHeight = proj.Tiles.Height;

                    //Write tile data (218c)
                    file.WriteByte(firstMarker);
                    file.WriteByte(subMarker++);

                    file.WriteByte((byte)((tileCount - 1) & 0x00ff)); //(max + 1) number of tiles
                    file.WriteByte((byte)(((tileCount - 1) & 0xff00) >> 8));

                    file.WriteByte((byte)proj.Tiles.Width);
                    file.WriteByte((byte)proj.Tiles.Height);

                    //Write data here
                    for (idx = 0; idx < tileCount; ++idx)
                    {
                        for (idx3 = 0; idx3 < tileHeight; ++idx3)
                        {
                            for (idx2 = 0; idx2 < tileWidth; ++idx2)
                            {
                                // Only the low 16 bits of each cell are stored, so a value above 65535
                                // would lose its upper bits.
                                file.WriteByte((byte)(proj.Tiles.Items[idx].Data[idx3, idx2] & 0x00ff));
                                file.WriteByte((byte)((proj.Tiles.Items[idx].Data[idx3, idx2] & 0xff00) >> 8));
                            }
                        }
                    }

                    //Colour data if required
                    if (proj.Settings.ColouringMethod == ColouringMethods.PerTile)
                    {
                        file.WriteByte(firstMarker);
                        file.WriteByte(subMarker++);

                        for (idx = 0; idx < tileCount; ++idx)
                        {
                            file.WriteByte(proj.Tiles.Items[idx].Colour);
                        }
                    }

                    //Tag data (218e)
                    file.WriteByte(firstMarker);
                    file.WriteByte(subMarker++);

                    for (idx = 0; idx < tileCount; ++idx)
                    {
                        file.WriteByte(proj.Tiles.Items[idx].Tag);
                    }

                    //NAME data (218f)
                    file.WriteByte(firstMarker);
                    file.WriteByte(subMarker++);

                    for (idx = 0; idx < tileCount; ++idx)
                    {
                        // Names are encoded as Load decodes them, and at most 32 bytes are written.
                        byte[] arr = Encoding.Default.GetBytes(proj.Tiles.Items[idx].Name);
                        for (idx2 = 0; idx2 < arr.Length && idx2 < 32; ++idx2)
                        {
                            file.WriteByte(arr[idx2]);
                        }

                        // A 0 byte ends each name, so a name must not contain one.
                        file.WriteByte(0);
                    }
                }//HasTiles


                //BUILD MAP
                if (proj.Map != null)
                {
                    mapWidth = proj.Map.Width;
                    mapHeight = proj.Map.Height;

                    //Write Map data (218g)
                    file.WriteByte(firstMarker);
                    file.WriteByte(subMarker++);

                    file.WriteByte((byte)(mapWidth & 0x00ff));
                    file.WriteByte((byte)((mapWidth & 0xff00) >> 8));

                    file.WriteByte((byte)(mapHeight & 0x00ff));
                    file.WriteByte((byte)((mapHeight & 0xff00) >> 8));

                    for (idx3 = 0; idx3 < mapHeight; ++idx3)
                    {
                        for (idx2 = 0; idx2 < mapWidth; ++idx2)
                        {
                            file.WriteByte((byte)(proj.Map.Data[idx3, idx2] & 0x00ff));
                            file.WriteByte((byte)((proj.Map.Data[idx3, idx2] & 0xff00) >> 8));
                        }
                    }
                }
            
                proj.FilePath = String.Copy(path);
            }
            catch
            {
                return false;
            }
            finally
            {
                file.Close();
            }
            return true;
        }
    } //End of CP_FileIO_CTM6
}
