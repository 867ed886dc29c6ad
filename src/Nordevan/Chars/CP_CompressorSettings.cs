namespace Nordevan.Chars
{
    /// <summary>
    /// Options for compressing the char and tile sets
    /// </summary>
    public class CP_CompressorSettings
    {
        #region Properties

        /// <summary>
        /// Remove duplicate chars
        /// </summary>
        public bool RemoveDupeChars;

        /// <summary>
        /// Remove duplicate tiles
        /// </summary>
        public bool RemoveDupeTiles;

        /// <summary>
        /// Remove unused chars
        /// </summary>
        public bool RemoveUnusedChars;

        /// <summary>
        /// Remove unused tiles
        /// </summary>
        public bool RemoveUnusedTiles;

        /// <summary>
        /// Sort chars by colour, ascending
        /// </summary>
        public bool SortCharsByColourAsc;

        /// <summary>
        /// Sort chars by material, ascending
        /// </summary>
        public bool SortCharsByMaterialAsc;

        /// <summary>
        /// Sort tiles by colour, ascending
        /// </summary>
        public bool SortTilesByColourAsc;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public CP_CompressorSettings()
        {
            // By default only duplicate characters are removed; every other clean-up and sort step
            // is opt-in.
            this.RemoveDupeChars = true;
            this.RemoveDupeTiles = false;
            this.RemoveUnusedChars = false;
            this.RemoveUnusedTiles = false;
            this.SortCharsByColourAsc = false;
            this.SortCharsByMaterialAsc = false;
            this.SortTilesByColourAsc = false;
        }

        #endregion

    } //End of CP_CompressorSettings
}
