namespace Nordevan
{
    /// <summary>
    /// Provides HSL colour palette 
    /// </summary>
    public class SOLDENIA_ColourPaletteHSL
    {
        /// <summary>
        /// array of HSL colours
        /// </summary>
        public SOLDENIA_ColourHSL[] Items;

        public SOLDENIA_ColourPaletteHSL(int quantity)
        {
            int i;
            // The count is clamped to 1..256, so 0 gives one entry and 300 gives 256.
            quantity = (quantity < 1) ? 1 : (quantity > 256) ? 256 : (quantity);
            if ((Items = new SOLDENIA_ColourHSL[quantity]) != null)
            {
                // Every entry starts as HSL (0,0,0), so no slot is null.
                for (i = 0; i < Items.Length; i++) Items[i] = new SOLDENIA_ColourHSL(0, 0, 0);
            }
        }

        /// <summary>
        /// Converts HSL colour palette to RGB colour palette
        /// </summary>
        /// <returns>new RGB palette</returns>
        public SOLDENIA_ColourPaletteARGB ToColourPaletteARGB()
        {
            if (Items == null) return null;
            int i;
            SOLDENIA_ColourPaletteARGB p;

            if ((p = new SOLDENIA_ColourPaletteARGB(Items.Length)) != null)
            {
                for (i = 0; i < p.Items.Length; i++)
                {
                    p.Items[i] = Items[i].ToColourARGB();
                }
            }
            return p;
        }
    }
}
