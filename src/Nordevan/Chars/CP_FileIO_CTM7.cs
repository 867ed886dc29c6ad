using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Nordevan;

namespace Nordevan.Chars
{
    /// <summary>
    /// Save and load a CTM project file in format v7.
    /// </summary>
    public static class CP_FileIO_CTM7
    {
        #region Public methods
        /// <summary>
        /// Load a project from a .CTM format 7 file.
        /// </summary>
        /// <param name="path">The filename to load</param>
        /// <returns>Returns a CP_Project object with the loaded project contents, or null on error</returns>
        public static CP_Project Load (string path)
        {
            if (path == null) { return null; }
            int i, j, wd, ht, l, m, n;
            byte nameByte;
            // The fixed header is 12 bytes: "CTM", version, five colours, colouring method,
            // display mode, flags.
            byte[] header = new byte[0x0c];
            FileStream fs;
            try { fs = File.OpenRead (path); }
            catch { return null; }
            bool abort = false;
            bool metadt = false;
            int quant_chars = 0, quant_tiles = 0;
            CP_TileArray tiles;
            
            //Header (bytes 0 to 12 inc.)
            if (fs.Length < 0x0c) { abort = true; }     //File isn't big enough to have a header block
            else
            {
                fs.Seek (0, SeekOrigin.Begin);
                for (i = 0; i < 0x0c; i++) { header[i] = (byte)fs.ReadByte (); }//Read the header block
                if ((header[0] != 0x43) || (header[1] != 0x54) || (header[2] != 0x4D))
                { abort = true; }   //File signature is not "CTM"
                else if (header[3] != 0x07)
                { abort = true; }   //File format version is not supported, only supports v7
                else if ((header[0x0B] & 0x01) != 0)
                { metadt = true; }   //File has CharPad metadata
                else
                { metadt = false; }  //File has NoMetadata, or could be mixture.
            }
            if (abort) { fs.Close (); return null; }
            //Char set
            if (fs.ReadByte () == 0xDA)    //Header id of the charset
            { fs.ReadByte (); }//Ignore compression flag
            else { fs.Close(); return null; }   //File is corrupt
            // Counts are stored minus one, low byte first. For example, bytes FF 00 give 256
            // chars, and the range is 1..65536.
            quant_chars = fs.ReadByte () + (fs.ReadByte () << 8) + 1;//The quantity of the char set is 2 bytes, read the low byte first
            // Each char is 8 bytes, one per pixel row.
            if ((fs.Length - fs.Position) < ((long)quant_chars * 8)) { fs.Close (); return null; }   //File is truncated
            CP_CharImageArray chars = new CP_CharImageArray (quant_chars);//Load charset into memory
            for (j = 0; j < quant_chars; j++)
            {
                for (i = 0; i < 0x08; i++) { chars.Items[j].Data[i] = (byte)fs.ReadByte (); }
            }
            //Attributes
            if (fs.ReadByte () == 0xDA)    //Header id of the attribute arrays
            { fs.ReadByte (); }//Ignore compression flag
            else { fs.Close (); return null; }   //File is corrupt
            // Exactly one attribute byte per char, in the same order as the char data.
            for (j = 0; j < quant_chars; j++) { chars.Items[j].SetAttributeByte ((byte)fs.ReadByte ()); }
            if (metadt)
            {
                //Tile set
                if (fs.ReadByte () == 0xDA)    //Header id of the tileset
                { fs.ReadByte (); }//Ignore compression flag
                else { fs.Close (); return null; }   //File is corrupt
                quant_tiles = fs.ReadByte () + (fs.ReadByte () << 8) + 1;//The quantity of the tile set is 2 bytes, read the low byte first
                wd = fs.ReadByte ();                  //Tile width
                ht = fs.ReadByte ();                  //Tile height
                // The cell data is 2 bytes per cell. For example, 10 tiles of 4x4 need 320 bytes
                // remaining.
                if ((wd < 0) || (ht < 0) || ((fs.Length - fs.Position) < ((long)quant_tiles * wd * ht * 2)))
                { fs.Close (); return null; }   //File is truncated
                tiles = new CP_TileArray (quant_tiles, wd, ht);//Load tileset into memory
                for (j = 0; j < quant_tiles; j++)
                {
                    for (n = 0; n < ht; n++)
                    {   //height
                        for (m = 0; m < wd; m++)
                        {   //width
                            tiles.Items[j].Data[n, m] = (uint)fs.ReadByte();    //Char no
                            // Each cell is 16-bit little-endian: the low byte is read first, the
                            // high byte is shifted into bits 8..15.
                            tiles.Items[j].Data[n, m] += (uint)(fs.ReadByte () << 8);//Charmode
                        }
                    }
                }
                // The tile colour block exists only when the colouring method is 1 (per tile).
                // This mirrors the condition in Save, so both must change together.
                if (header[9] == 0x01)
                {
                    if (fs.ReadByte () == 0xDA)    //Header id of the attribute arrays
                    { fs.ReadByte (); }//Ignore compression flag
                    else { fs.Close (); return null; }   //File is corrupt
                    for (j = 0; j < quant_tiles; j++) { tiles.Items[j].Colour = (byte)fs.ReadByte (); }
                }
                
                if (fs.ReadByte () == 0xDA)    //Header id of the attribute arrays
                { fs.ReadByte (); }//Ignore compression flag
                else { fs.Close (); return null; }   //File is corrupt
                for (j = 0; j < quant_tiles; j++) { tiles.Items[j].Tag = (byte)fs.ReadByte (); }
                
                if (fs.ReadByte () == 0xDA)    //Header id of the attribute arrays
                { fs.ReadByte (); }//Ignore compression flag
                else { fs.Close (); return null; }   //File is corrupt
                // The name buffer is padded with spaces and trimmed afterwards, so the unused tail
                // does not appear in the name.
                byte[] asc = new byte[33];
                for (j = 0; j < quant_tiles; j++)
                {
                    for (l = 0; l < asc.Length; l++) { asc[l] = 0x20; }
                    l = 0;
                    // Reads stop at the 0 terminator (or the end of the file); only the first 33
                    // bytes of a longer name are kept.
                    do
                    {
                        nameByte = (byte)fs.ReadByte (); 
                        if (nameByte != 0x00 && l < 33) { asc[l++] = nameByte; }
                    }
                    while ((nameByte != 0x00) && (fs.Position < fs.Length));
                    tiles.Items[j].Name = Encoding.Default.GetString (asc).Trim ();
                }
            }
            else { tiles = null; }

            //Map
            if (fs.ReadByte () == 0xDA)    //Header id of the map
            { fs.ReadByte (); }//Ignore compression flag
            else { fs.Close (); return null; }   //File is corrupt
            // Map sizes are plain 16-bit values, with no plus-one as used for counts. A 0x0 map is
            // allowed.
            wd = fs.ReadByte () + (fs.ReadByte () << 8);                  //Map width
            ht = fs.ReadByte () + (fs.ReadByte () << 8);                  //Map height
            if ((wd < 0) || (ht < 0) || ((fs.Length - fs.Position) < ((long)wd * ht * 2)))
            { fs.Close (); return null; }   //File is truncated
            SOLDENIA_Map map = new SOLDENIA_Map (wd, ht);
            for (n = 0; n < ht; n++)
            {   //height
                for (m = 0; m < wd; m++)
                {   //width
                    map.Data[n, m] = (uint)fs.ReadByte();    //Char no
                    map.Data[n, m] += (uint)(fs.ReadByte () << 8);//Charmode
                }
            }

            // The constructor needs non-zero sizes. Its chars, tiles and map are replaced by the
            // loaded ones below.
            CP_Project project = new CP_Project (1, 1, 2, 2, 1, 1);    //require at least 1 char and 1 tile to initialise properly
            project.Settings.Colr_Bg1 = header[4];
            project.Settings.Colr_Bg2Mc1 = header[5];
            project.Settings.Colr_Bg3Mc2 = header[6];
            project.Settings.Colr_Bg4 = header[7];
            project.Settings.Colr_Chr = header[8];
            byte cm = header[9];
            // Unknown colouring method values fall back to per-map.
            switch (cm)
            {
                case (0x00):
                    project.Settings.ColouringMethod = ColouringMethods.PerMap;
                    break;
                case (0x01):
                    project.Settings.ColouringMethod = ColouringMethods.PerTile;
                    break;
                case (0x02):
                    project.Settings.ColouringMethod = ColouringMethods.PerChar;
                    break;
                default:
                    project.Settings.ColouringMethod = ColouringMethods.PerMap;
                    break;
            }
            // Unknown display mode values leave whatever the constructor set.
            switch (header[0x0A])
            {
                case (0x00):
                    project.Settings.DisplayMode = DisplayModes.HiRes;
                    break;
                case (0x01):
                    project.Settings.DisplayMode = DisplayModes.MCM;
                    break;
                case (0x02):
                    project.Settings.DisplayMode = DisplayModes.ECM;
                    break;
            }
            project.Chars = chars;
            project.Tiles = tiles;
            project.Map = map;
            // FilePath is set only after every block has been read successfully.
            project.FilePath = string.Copy(path);
            fs.Close ();
            return project;
        }

        /// <summary>
        /// Save a document to the path specified.
        /// (It is not your job to check if the project will fit in 256 chars etc. This function
        /// handles that automatically.)
        /// </summary>
        /// <param name="proj">The project object to save</param>
        /// <param name="path">The filename to save to</param>
        /// <returns>True on success, false on error.</returns>
        public static bool Save(CP_Project proj, string path)
        {
            int i, j, q, quant_chars, quant_tiles, tilehight, tilewidth, mapwidth, mapheight, l;
            byte cd, ha = 0xDA, hb = 0xB0;
            if (path == null) { return false; }
            if (proj == null) { return false; }
            if (proj.Chars == null) { return false; }
            if (proj.Map == null) { return false; }
            FileStream fs;
            try
            {
                // File.Create truncates an existing file, so a failed save after this point loses
                // its previous contents.
                fs = File.Create(path);
            }
            catch
            {
                return false;
            }
            try
            {
                fs.Seek(0, SeekOrigin.Begin);
                // Called before anything is written, so the counts and sizes read below are the
                // corrected ones.
                proj.CorrectDataMax();
                //Header (bytes 0 to 12 inc.)
                fs.WriteByte(0x43);                     //'C'
                fs.WriteByte(0x54);                     //'T'
                fs.WriteByte(0x4D);                     //'M'
                fs.WriteByte(0x07);                     //Version
                fs.WriteByte(proj.Settings.Colr_Bg1);
                fs.WriteByte(proj.Settings.Colr_Bg2Mc1);
                fs.WriteByte(proj.Settings.Colr_Bg3Mc2);
                fs.WriteByte(proj.Settings.Colr_Bg4);
                fs.WriteByte(proj.Settings.Colr_Chr);
                // The enum values must stay 0, 1 and 2 in the order Load decodes them.
                fs.WriteByte((byte)proj.Settings.ColouringMethod);
                fs.WriteByte((byte)proj.Settings.DisplayMode);
                cd = 0x00;
                // The flags byte tells Load whether a tile block follows, so it must match the
                // proj.Tiles check below.
                if (proj.Tiles != null) { cd++; }
                fs.WriteByte(cd);
                //char set
                if (proj.Chars != null)
                {
                    quant_chars = (int)proj.Chars.Count;
                    fs.WriteByte(ha);
                    // Each block's second byte is a running number starting at 0xB0. Load skips it.
                    fs.WriteByte(hb++);
                    // Stored as count minus one, low byte first. For example, 256 chars are written as
                    // FF 00.
                    fs.WriteByte((byte)((quant_chars - 1) & 0xFF));
                    fs.WriteByte((byte)(((quant_chars - 1) & 0xFF00) >> 8));
                    for (j = 0; j < quant_chars; j++)
                    {
                        for (i = 0; i < 8; i++)
                        {
                            fs.WriteByte(proj.Chars.Items[j].Data[i]);
                        }
                    }
                    fs.WriteByte(ha);
                    fs.WriteByte(hb++);
                    // When colour is not per char, the char colours are reset in the project itself,
                    // not just in the file.
                    if (proj.Settings.ColouringMethod != ColouringMethods.PerChar)
                    {
                        proj.Chars.ResetColours();
                    }
                    for (j = 0; j < quant_chars; j++)
                    {
                        fs.WriteByte(proj.Chars.Items[j].GetAttributeByte());
                    }
                }
                //tile set
                if (proj.Tiles != null)
                {
                    quant_tiles = (int)proj.Tiles.Count;
                    tilewidth = proj.Tiles.Width;
                    tilehight = proj.Tiles.Height;
                    fs.WriteByte(ha);
                    fs.WriteByte(hb++);
                    fs.WriteByte((byte)((quant_tiles - 1) & 0xFF));
                    fs.WriteByte((byte)(((quant_tiles - 1) & 0xFF00) >> 8));
                    fs.WriteByte((byte)(proj.Tiles.Width));//width of tiles
                    fs.WriteByte((byte)(proj.Tiles.Height));//hight of tiles
                    for (j = 0; j < quant_tiles; j++)
                    {
                        for (q = 0; q < tilehight; q++)
                        {
                            //vertical
                            for (l = 0; l < tilewidth; l++)
                            {
                                //horizontal
                                fs.WriteByte((byte)(proj.Tiles.Items[j].Data[q, l] & 0xFF));
                                // Only the low 16 bits of each cell are written, matching the two
                                // bytes Load reads back.
                                fs.WriteByte((byte)((proj.Tiles.Items[j].Data[q, l] & 0xFF00) >> 8));
                            }
                        }
                    }
                    // The colour block is written only in per-tile mode, which is the same condition
                    // Load tests through header[9].
                    if (proj.Settings.ColouringMethod == ColouringMethods.PerTile)
                    {
                        fs.WriteByte(ha);
                        fs.WriteByte(hb++);
                        for (j = 0; j < quant_tiles; j++)
                        {
                            fs.WriteByte((byte)proj.Tiles.Items[j].Colour);
                        }
                    }
                    fs.WriteByte(ha);
                    fs.WriteByte(hb++);
                    for (j = 0; j < quant_tiles; j++)
                    {
                        fs.WriteByte((byte)proj.Tiles.Items[j].Tag);
                    }
                    fs.WriteByte(ha);
                    fs.WriteByte(hb++);
                    for (j = 0; j < quant_tiles; j++)
                    {
                        // Names are encoded as Load decodes them, and at most 32 bytes are written.
                        byte[] asc = Encoding.Default.GetBytes(proj.Tiles.Items[j].Name);
                        for (l = 0; l < asc.Length && l < 32; l++)
                        {
                            fs.WriteByte(asc[l]);
                        }
                        // A 0 byte ends each name.
                        fs.WriteByte(0x00);
                    }
                }
                //map
                if (proj.Map != null)
                {
                    mapwidth = (int)proj.Map.Width;
                    mapheight = (int)proj.Map.Height;
                    fs.WriteByte(ha);
                    fs.WriteByte(hb++);
                    fs.WriteByte((byte)(mapwidth & 0xFF));
                    fs.WriteByte((byte)((mapwidth & 0xFF00) >> 8));
                    fs.WriteByte((byte)(mapheight & 0xFF));
                    fs.WriteByte((byte)((mapheight & 0xFF00) >> 8));
                    for (j = 0; j < mapheight; j++)
                    {
                        //vertical
                        for (l = 0; l < mapwidth; l++)
                        {
                            //horizontal
                            fs.WriteByte((byte)(proj.Map.Data[j, l] & 0xFF));
                            // Map cells are 16-bit little-endian, like tile cells.
                            fs.WriteByte((byte)((proj.Map.Data[j, l] & 0xFF00) >> 8));
                        }
                    }
                }
                // FilePath changes only after all data has been written.
                proj.FilePath = string.Copy(path);
            }
            catch
            {
                return false;
            }
            finally
            {
                fs.Close();
            }
            return true;
        }
        #endregion
    }
}
