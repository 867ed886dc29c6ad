using System;
using System.Linq;

namespace Nordevan.Chars
{
    public class CP_Tile : SOLDENIA_Map
    {

        // 8x8 tile. We can make one of these by resize()-ing the map down to 8x8.
        public const int TileNameMaxLength = 32;
        /// <summary>
        /// This default goes through the private field, so it is not masked until it is read
        /// through Colour.
        /// </summary>
        public const byte DefaultColour = 3;
        public const string DefaultName = "Untitled";
        public const byte DefaultTag = 0;

        // member vars
        private byte colour;
        public string Name;                   //we can use string, don't have to use 8-bit-clean data.
        public byte Tag;                        //no fixed size requirement here (since not binary data)... a few extra meg in memory for tile names = no biggie

        // properties:
        public byte Colour
        {
            // Only the low four bits are kept. Setting 0x1B stores 0x0B.
            get { return ((byte)(colour & (byte)15)); }
            set { colour = (byte)(value & 0x0F); }
        }

        // constructors

        public CP_Tile(int tileWidth, int tileHeight)
        {
            // Sizes below 1 are clamped to 1, as in the base map constructor.
            tileWidth = (tileWidth < 1) ? 1 : tileWidth;
            tileHeight = (tileHeight < 1) ? 1 : tileHeight;

            // make data array from width x height given.
            Data = new uint[tileHeight, tileWidth];
            // The implicit base constructor has already built a 1x1 map. This replaces its buffer
            // and size before Reset clears it.
            width = tileWidth; height = tileHeight;
            Reset();
        }

        // class op
        // Reset can be used here.
        public void Reset()
        {
            Clear();
            ResetSelectors();
            spaceValue = 0;
            colour = CP_Tile.DefaultColour;

            Name = string.Copy(CP_Tile.DefaultName);
            Tag = CP_Tile.DefaultTag;
        }

        // Reset tag and name
        public void ResetName()
        {
            Name = string.Copy(CP_Tile.DefaultName);
        }

        public void ResetTag()
        {
            Tag = CP_Tile.DefaultTag;
        }

        // Tag and name text functions.
        public void NameToLowerCase() { Name = Name.ToLower(); }

        public void NameToUpperCase() { Name = Name.ToUpper(); }

        public void NameToTitleCase()
        {
            // The empty-name guard is needed so that c[0] is not indexed on an empty string.
            if (Name == "") return;

            Name = Name.ToLower();
            char[] c = Name.ToCharArray();
            // Only the first character is raised. "hELLO world" becomes "Hello world".
            c[0] = char.ToUpper(c[0]);

            Name = new string(c);
            // done.
        }

        /// <summary>
        /// This hides the base Copy, so only a CP_Tile reference returns a tile with its name, tag
        /// and colour.
        /// </summary>
        public CP_Tile Copy()
        {
            if (Data == null) return null;

            int x, y;

            // The new tile starts from constructor defaults. Only the cells, colour, name and tag
            // are taken from this tile.
            CP_Tile t = new CP_Tile(width, height);
            for (y = 0; y < height; y++)
            {
                for (x = 0; x < width; x++)
                {
                    t.Data[y, x] = Data[y, x];
                }
            }
            t.colour = colour;
            t.Name = string.Copy(Name);
            t.Tag = Tag;
            return t;
        }

        public bool Paste(CP_Tile tile)
        {
            int x, y;

            if ((tile == null) || (Data == null)) return false;
            if (tile.Data == null) return false;

            // A tile paste needs matching sizes. Unlike the base Paste, it does no clipping.
            if (tile.Width != width || tile.Height != height) return false;

            for (y = 0; y < height; y++)
            {
                for (x = 0; x < width; x++)
                {
                    Data[y, x] = tile.Data[y, x];
                }
            }

            colour = tile.colour;
            Name = string.Copy(tile.Name);
            Tag = tile.Tag;
            return true;
        }

        // check multicolour bit (MSB of colour).
        public bool IsMulticolour()
        {
            // Bit 3 of the stored colour is the multicolour flag, so colours 8 to 15 report true.
            return !((colour & 0x08) == 0);
        }

    }
}
