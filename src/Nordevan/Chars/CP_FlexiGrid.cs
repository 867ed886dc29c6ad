using System.Windows.Forms;
using Nordevan;
using Nordevan.Chars;

namespace Nordevan.Chars
{
    /// <summary>
    /// A resizable, colourable, overlay, 8x8-spaced grid.
    /// </summary>
    public class CP_FlexiGrid
    {
        #region Fields (other)
        public const int    WIDTH_DEF       = 10;           // default width on load
        public const int    WIDTH_MIN       = 1;            // min width
        public const int    WIDTH_MAX       = 256;          // max width
        public const int    HEIGHT_DEF      = 10;           // default height on load
        public const int    HEIGHT_MIN      = 1;            // min height
        public const int    HEIGHT_MAX      = 256;          // max height
        public const uint   LINECOLOUR_RED  = 0xFFFF0000;   // default line colour
        public const uint   LINECOLOUR_GREEN= 0xFF00FF00;   // green line colour
        public const uint   LINECOLOUR_BLUE = 0xFF0000FF;   // blue line colour
        public const uint   LINECOLOUR_BLACK= 0xFF000000;   // black line colour
        public const int    LINEWIDTHDEF    = 2;            // default line width in pixels

        private int width;      // size of grid, from WIDTH_MIN to WIDTH_MAX
        private int height;     // size of grid, from HEIGHT_MIN to HEIGHT_MAX

        public uint LineColourARGB;     // 32-bit value (A8-R8-G8-B8) for grid lines colour
        public int LineWidthPx;         // width of grid lines in Px
        public bool ApplyToMapCells;    // flag: apply the grid when painting on map cells
        #endregion

        #region Properties (the grid's parameters)
        /// <summary>
        /// Width of the grid. From WIDTH_MIN to WIDTH_MAX blocks wide.
        /// This is a mutator or accessor. Get it or set it.
        /// </summary>
        public int Width
        {
            get { return width; }
            set{
                // Out-of-range values are clamped, not rejected. For example, 0 becomes 1 and 300
                // becomes 256, so the width always stays within WIDTH_MIN..WIDTH_MAX.
                value = (value < WIDTH_MIN) ? (WIDTH_MIN) : (value > WIDTH_MAX) ? WIDTH_MAX : value;
                width = value;
            }
        }
        /// <summary>
        /// Height of the grid. From HEIGHT_MIN to HEIGHT_MAX blocks tall.
        /// This is a mutator or accessor. Get it or set it.
        /// </summary>
        public int Height
        {
            get { return height; }
            set
            {
                // Clamped the same way as Width, so the height always stays within
                // HEIGHT_MIN..HEIGHT_MAX.
                value = (value < HEIGHT_MIN) ? (HEIGHT_MIN) : (value > HEIGHT_MAX) ? HEIGHT_MAX : value;
                height = value;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Constructor for making a new grid with the default settings.
        /// </summary>
        public CP_FlexiGrid()
        {
            // Writes the fields directly without clamping. The defaults already lie inside the
            // allowed range.
            width = WIDTH_DEF;
            height = HEIGHT_DEF;
            LineColourARGB = LINECOLOUR_RED;
            LineWidthPx = LINEWIDTHDEF;
            ApplyToMapCells = true;
        }

        /// <summary>
        /// Constructor for making a new grid with the specified width and height.
        /// </summary>
        /// <param name="gridWidth">Blocks of 8x8 to display horizontally</param>
        /// <param name="gridHeight">Blocks of 8x8 to display vertically</param>
        public CP_FlexiGrid(int gridWidth, int gridHeight)
        {
            // Same clamp as the Width and Height setters, so a grid can never be built with a size
            // outside 1..256.
            width = (gridWidth < WIDTH_MIN) ? (WIDTH_MIN) : (gridWidth > WIDTH_MAX) ? (WIDTH_MAX) : (gridWidth);
            height = (gridHeight < HEIGHT_MIN) ? (HEIGHT_MIN) : (gridHeight > HEIGHT_MAX) ? (HEIGHT_MAX) : (gridHeight);
            LineColourARGB = LINECOLOUR_RED;
            LineWidthPx = LINEWIDTHDEF;
            ApplyToMapCells = true;
        }
        #endregion
    }
}
