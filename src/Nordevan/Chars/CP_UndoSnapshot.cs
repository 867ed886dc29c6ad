namespace Nordevan.Chars
{
    /// <summary>
    /// A snapshot of the charpad model
    /// </summary>
    public class CP_UndoSnapshot
    {
        #region Properties

        /// <summary>
        /// Chars...
        /// </summary>
        public CP_CharImageArray Chars;

        /// <summary>
        /// Tiles...
        /// </summary>
        public CP_TileArray Tiles;

        /// <summary>
        /// Map...
        /// </summary>
        public SOLDENIA_Map Map;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="project">project to snap</param>
        public CP_UndoSnapshot(CP_Project project)
        {
            // Sections missing from the project stay null in the snapshot, and a null project
            // gives an all-null snapshot.
            this.Chars = null;
            this.Tiles = null;
            this.Map = null;

            if (project == null) { return; }
            
            if (project.Chars != null)
            {
                // Each section is copied through Copy so that later edits to the project do not
                // change the snapshot.
                this.Chars = project.Chars.Copy();
            }

            if (project.Tiles != null)
            {
                this.Tiles = project.Tiles.Copy();
            }

            if (project.Map != null)
            {
                this.Map = project.Map.Copy();
            }
        }

        #endregion

    } //End of CP_UndoSnapshot
}
