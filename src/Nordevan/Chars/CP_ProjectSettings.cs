namespace Nordevan.Chars
{
    #region Modes

    /// <summary>
    /// Char display modes; the numbers are stored in project files.
    /// </summary>
    public enum DisplayModes : byte
    {
        HiRes = 0,
        MCM = 1,
        ECM = 2,
    }

    /// <summary>
    /// Char colouring methods; the numbers are stored in project files. Global and PerImage are
    /// the per-map method under other names.
    /// </summary>
    public enum ColouringMethods : byte
    {
        PerMap = 0,
        PerTile = 1,
        PerChar = 2,
        Global = PerMap,
        PerImage = PerMap,
    }

    #endregion

    /// <summary>
    /// stores settings for CharPad Project
    /// </summary>
    public class CP_ProjectSettings
    {
        /// <summary>
        /// Default pen colour indices; the constructor copies them into the pens, and the file
        /// loaders overwrite the first four from the header.
        /// </summary>
        public const byte DEF_COLR_CHR = 3;
        public const byte DEF_COLR_BG1 = 9;
        public const byte DEF_COLR_BG2MC1 = 0;
        public const byte DEF_COLR_BG3MC2 = 1;
        public const byte DEF_COLR_BG4 = 12;

        // unpacked pen colours
        public byte Colr_Chr;
        public byte Colr_Bg1;
        public byte Colr_Bg2Mc1;
        public byte Colr_Bg3Mc2;
        public byte Colr_Bg4;

        // settings
        public DisplayModes DisplayMode;
        public ColouringMethods ColouringMethod;
        public int ActiveColour; // active attribute code 0-3

        public CP_ProjectSettings()
        {
            Colr_Bg1 = DEF_COLR_BG1;
            Colr_Bg2Mc1 = DEF_COLR_BG2MC1;
            Colr_Bg3Mc2 = DEF_COLR_BG3MC2;
            Colr_Bg4 = DEF_COLR_BG4;
            Colr_Chr = DEF_COLR_CHR;

            DisplayMode = DisplayModes.MCM;
            ColouringMethod = ColouringMethods.PerMap;
            // ActiveColour is an attribute code 0-3, so this default of 3 selects the character
            // pen rather than a colour index.
            ActiveColour = DEF_COLR_CHR;
        }

        /// <summary>
        /// Order is Bg1, Bg2Mc1, Bg3Mc2, Chr, Bg4, so index 3 is the character pen and matches
        /// ActiveColour 3.
        /// </summary>
        public byte[] GetPenColours()   // as an index array
        {
            return new byte[] { Colr_Bg1, Colr_Bg2Mc1, Colr_Bg3Mc2, Colr_Chr, Colr_Bg4 };
        }

        // True, if pen stores 4 bit brush
        public bool ActivePenIsWide()      
        {
            bool ret = false;

            // Codes 1 and 2 are always wide; codes 0 and 3 are wide only in MCM with a character
            // colour above 7, and anything else is never wide.
            switch (ActiveColour)
            {
                case 0: 
                    if (DisplayMode == DisplayModes.MCM)
                    {
                        if (Colr_Chr > 7) ret = true;
                    }
                    break;
                case 1: ret = true; break;
                case 2: ret = true; break;
                case 3:
                    if (DisplayMode == DisplayModes.MCM)
                    {
                        if (Colr_Chr > 7) ret = true;
                    }
                    break;
            }
            if (ret) return true;
            return false;
        }
    }
}
