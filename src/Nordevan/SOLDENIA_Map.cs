using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Nordevan
{
    // Base class for maps, stores cell data in a buffer area.
    // Essentially a 2D array of cell values.
    public class SOLDENIA_Map
    {
        // Default space value.
        public const int DefaultSpaceValue = 0;

        //internal data as a 2D array of cell values
        public uint[,] Data;

        //width & height.
        protected int width;
        protected int height;

        // Data selectors/cursor
        public SOLDENIA_Point SelPointA;
        public SOLDENIA_Point SelPointB;

        // the default empty space value for char data
        protected uint spaceValue;

        // Properties:
        public int Width { get { return width; } }           // important to make this read only, so we can guarantee that data buffer and the width parameter are concordant.
        public int Height { get { return height; } }
        public int Area { get { return height * width; } }

        // spaceValue property
        public uint SpaceValue
        {
            get { return spaceValue; }
            set { spaceValue = value; }
        }

        /****************** CONSTRUCTORS */

        // Constructors
        public SOLDENIA_Map()
        {
            width = 1; height = 1;
            // A fresh 1x1 buffer is filled with the space value by Reset below.
            Data = new uint[height, width];
            SelPointA = new SOLDENIA_Point(0, 0);
            SelPointB = new SOLDENIA_Point(0, 0);
            Reset();
        }

        public SOLDENIA_Map(int mapWidth, int mapHeight)
        {
            // Sizes below 1 are clamped to 1, so a map never has an empty buffer. For example, (0,
            // -3) gives a 1x1 map.
            mapWidth = (mapWidth < 1) ? 1 : mapWidth;
            mapHeight = (mapHeight < 1) ? 1 : mapHeight;
            Data = new uint[mapHeight, mapWidth];
            width = mapWidth;
            height = mapHeight;
            SelPointA = new SOLDENIA_Point(0, 0);
            SelPointB = new SOLDENIA_Point(0, 0);
            Reset();
        }

        /****************** CLASS OP */

        // Reset. clears map, resets selections, etc.
        public void Reset()
        {
            // The space value is reset before Clear, so the whole buffer is filled with 0.
            spaceValue = 0;
            Clear();
            ResetSelectors();
        }

        // resize the map
        public bool Resize(int mapWidth, int mapHeight)
        {
            int x, y;

            // Save existing data
            uint[,] d;

            // must have data buffer
            if (Data == null) return false;

            // can't make maps smaller than 1x1
            if (mapWidth < 1 || mapHeight < 1) return false;

            // don't change size if the values are the same.
            if (mapWidth == width && mapHeight == height) return false;

            // A new buffer is needed because a 2D array cannot change size in place.
            d = new uint[mapHeight, mapWidth];

            //fill with space value
            for (y = 0; y < mapHeight; y++)
            {
                for (x = 0; x < mapWidth; x++)
                {
                    // Cells that the old map did not cover keep the space value after the copy
                    // below.
                    d[y, x] = spaceValue;
                }
            }

            //copy existing old values (if they can fit, accounting for possibly smaller sizes)
            for (y = 0; y < mapHeight && y < height; y++)
            {
                for (x = 0; x < mapWidth && x < width; x++)
                {
                    // Only the overlap of the old and new sizes is kept. Shrinking 10x8 to 6x8
                    // drops columns 6 to 9.
                    d[y, x] = Data[y, x];
                }
            }

            //set to new data
            Data = d;

            // update param
            width = mapWidth;
            height = mapHeight;

            // clip sel ponters
            ClipSelectors();

            // done.
            return true;
        }

        // map data sequence (0, 1, 2, ... etc)
        public bool SequentializeData()
        {
            int x, y;

            if (Data == null) return false;

            // clear data to sequential digits
            for (y = 0; y < height; y++)
            {
                for (x = 0; x < width; x++)
                {
                    // This numbers cells row by row. On a 4-wide map, cell (x=1, y=2) gets 2*4+1 =
                    // 9.
                    Data[y, x] = (uint)(y * width) + (uint)x;
                }
            }

            return true;
        }

        // starts at given position and copies data 1 row lower; bottom row is discarded.
        // also grows data area by 1 row; new row at the top is filled with space codes.
        public bool InsertBlankRow(int y)
        {

            //must have valid data
            if (Data == null) return false;

            //range must be valid
            if (y < 0 || y > height) return false;        //y off 1 row below the map will degenerate to a blank row on the bottom.

            //copy lower rows after last row, 1 row lower than current.
            if (Resize(width, height + 1))
            {
                // Resize has already added a space-filled bottom row, so height is the new height
                // here. Scrolling rows y..end down without wrap moves that blank row's slot to y
                // and fills row y with space. With y == old height, the rectangle is just the new
                // bottom row.
                ScrollDown(new SOLDENIA_Rect(0, y, width, height - y), true);
                return true;
            }

            //else failed
            return false;
        }

        // starts at given position and copies data 1 column to the right; rightmost column is discarded.
        // also grows data area by 1 column; at x position in each row is filled with space codes.
        public bool InsertBlankColumn(int x)
        {

            //must have valid data
            if (Data == null) return false;

            //range must be valid
            if (x < 0 || x > width) return false;        //x off 1 column next to the map will degenerate to a blank column on the right.

            //copy right-most columns one column over, starting from x position (i.e. rightmost cell in that row is destroyed - but data array grows for that cell)
            //insert space code in the gap between x and the previous position.
            if (Resize(width + 1, height))
            {
                // The same scheme as InsertBlankRow, for columns. After the resize, shifting
                // columns x..end right without wrap leaves column x filled with space, and the old
                // last column lands in the added column.
                ScrollRight(new SOLDENIA_Rect(x, 0, width - x, height), true);
                return true;
            }

            //else failed
            return false;
        }

        // delete row at given offset
        public bool DeleteRow(int y)
        {

            //must have valid data
            if (Data == null) return false;

            //array must be greater than 1x1 at present
            if (height == 1) return false;

            //range must be valid
            if (y < 0 || y >= height) return false;

            //copy lower rows up one row, starting from y position
            if (ScrollUp(new SOLDENIA_Rect(0, y, width, height - y), false))
            {
                // ScrollUp without wrap moves rows y+1.. up one and fills the bottom row with
                // space. Dropping that bottom row removes exactly the row that was at y.
                Resize(width, height - 1);

                return true;
            }

            //else failed
            return false;
        }

        // delete column at given offset
        public bool DeleteColumn(int x)
        {
            //must have valid data
            if (Data == null) return false;

            //array must be greater than 1x1 at present
            if (width == 1) return false;

            //range must be valid
            if (x < 0 || x >= width) return false;

            //copy columns left one column, starting from x position
            if (ScrollLeft(new SOLDENIA_Rect(x, 0, width - x, height), false))
            {
                // Mirrors DeleteRow. The space-filled right column left by ScrollLeft is the one
                // this resize drops.
                Resize(width - 1, height);
                return true;
            }

            //else failed
            return false;
        }

        // returns true if any of the values in the data buffer is greater than the given unsigned quantity.
        public bool ContainsGreaterThan(uint v)
        {
            int x, y;

            if (Data == null) return false;

            for (y = 0; y < height; y++)
            {
                for (x = 0; x < width; x++)
                {
                    // The uint comparison means that no value counts as greater than
                    // uint.MaxValue.
                    if (Data[y, x] > v) return true;
                }
            }

            //else return
            return false;
        }

        // returns true if map contains value given
        public bool Contains(uint v)
        {
            int x, y;

            if (Data == null) return false;

            for (y = 0; y < height; y++)
            {
                for (x = 0; x < width; x++)
                {
                    if (Data[y, x] == v) return true;
                }
            }

            //else return
            return false;
        }

        // counts elements of data matching the given integer
        public int GetElementCount(int n)
        {
            int x, y, c = 0;

            if (Data == null) return 0;        // can't count, so return 0

            for (y = 0; y < height; y++)
            {
                for (x = 0; x < width; x++)
                {
                    // This compares a uint cell with an int argument, so both are widened to long.
                    // A negative n therefore never matches and gives 0.
                    if (Data[y, x] == n) c++;
                }
            }

            return c;        //return the count.
        }

        // tests whether the data matches the 'clear value' for the map.
        public bool IsClear()
        {
            int x, y;

            if (Data == null) return false;

            for (y = 0; y < height; y++)
            {
                for (x = 0; x < width; x++)
                {
                    // An empty map is one where every cell equals spaceValue, not 0.
                    if (Data[y, x] != spaceValue) return false;
                }
            }

            //else return true
            return true;
        }

        // tile data ops:

        // get cell; by default returns a -1
        public int GetCell(int x, int y)
        {
            if (Data == null) return (-1);
            // Off-map positions return -1. No uint cell can produce -1 after the cast for values
            // below 2^31, so callers can use -1 as "outside".
            if (x < 0 || x > width - 1) return (-1);
            if (y < 0 || y > height - 1) return (-1);

            return (int)(Data[y, x]);
        }

        // set cell; returns true if value changed (ie is a change to the map happened)
        public bool SetCell(int x, int y, uint v)
        {
            if (Data == null) return false;
            if (x < 0 || x > width - 1) return false;
            if (y < 0 || y > height - 1) return false;
            // The result reports whether a change happened. Writing the value a cell already holds
            // returns false.
            if (Data[y, x] != v)
            {
                Data[y, x] = v;
                return true;
            }
            else return false;
        }

        // Recursive flood fill.
        public bool FloodFill(int x, int y, uint target, uint v)
        {
            int t;

            if (Data == null) return false;
            // Without this guard, filled cells would still equal target and the recursion would
            // never stop.
            if (target == v) return false;

            t = GetCell(x, y);
            // GetCell returns -1 for off-map positions. That never equals target, so the recursion
            // stops at the map edges.
            if (t != target) return false;

            // The cell is changed before the neighbours are visited, so each cell is filled once
            // and is not revisited.
            SetCell(x, y, v);

            // fill neighbour cells
            FloodFill(x - 1, y, target, v);        //west
            FloodFill(x + 1, y, target, v);        //east

            FloodFill(x, y - 1, target, v);        //north
            FloodFill(x, y + 1, target, v);        //south

            return true;
        }

        // block copy ops

        // fills given area with given cell number
        public bool Fill(SOLDENIA_Rect r, uint v)
        {
            int x, y;

            if (Data == null) return false;
            // Only the origin must be inside the map. The loops below clip the width and height to
            // the map edge, so an oversized rectangle fills up to the border.
            if (r.X < 0 || r.X > width - 1) return false;
            if (r.Y < 0 || r.Y > height - 1) return false;
            if (r.Width < 1 || r.Height < 1) return false;

            for (y = r.Y; y < r.Y + r.Height && y < height; y++)
            {
                for (x = r.X; x < r.X + r.Width && x < width; x++)
                {
                    Data[y, x] = v;
                }
            }

            return true;
        }

        // fills given area with digits from start to end at indicated offset
        public bool FillInc(SOLDENIA_Rect r, uint start, uint end)
        {
            int x, y;
            uint v;

            if (Data == null) return false;
            if (r.X < 0 || r.X > width - 1) return false;
            if (r.Y < 0 || r.Y > height - 1) return false;
            if (r.Width < 1 || r.Height < 1) return false;
            // An empty range, where start is greater than end, is rejected before anything is
            // written.
            if (start > end) return false;

            // Values count up from start and wrap to 0, not back to start, once they pass end.
            // With start=5 and end=7, six cells get 5,6,7,0,1,2.
            v = start;        //start

            for (y = r.Y; y < r.Y + r.Height && y < height; y++)
            {
                for (x = r.X; x < r.X + r.Width && x < width; x++)
                {
                    Data[y, x] = v++;
                    if (v > end) v = 0;
                }
            }

            return true;
        }

        // random data in given region
        public bool FillRandom(SOLDENIA_Rect r, uint min, uint max)
        {
            int x, y;
            // A new Random is created on each call, seeded from the system clock.
            Random rnd = new Random();

            if (Data == null) return false;
            if (r.X < 0 || r.X > width - 1) return false;
            if (r.Y < 0 || r.Y > height - 1) return false;
            if (r.Width < 1 || r.Height < 1) return false;

            for (y = r.Y; y < r.Y + r.Height && y < height; y++)
            {
                for (x = r.X; x < r.X + r.Width && x < width; x++)
                {
                    // Random.Next treats its upper bound as exclusive, so +1 makes max inclusive.
                    // Random.Next throws if min is greater than max.
                    Data[y, x] = (uint)rnd.Next((int)min, (int)max + 1);
                }
            }

            return true;
        }

        // Crop the map to the given rectangle.
        public bool Crop(SOLDENIA_Rect r)
        {
            SOLDENIA_Map m;

            // Use the copy function to get the cropped piece.
            if ((m = Copy(r)) != null)
            {
                // The map takes the cropped copy's buffer and size. The selectors are then pulled
                // back inside the new bounds.
                Data = m.Data;
                width = m.Width;
                height = m.Height;
                ClipSelectors();
                return true;
            }

            return false;
        }

        // return the data inside of the rectangle; clearing it in this map.
        public SOLDENIA_Map Cut(SOLDENIA_Rect r)
        {
            SOLDENIA_Map m;

            // Copy the rect, if it is successful clear the rectangle in question.
            if ((m = Copy(r)) != null)
            {
                // Clear runs only after a successful copy, so a rejected rectangle leaves the map
                // untouched and returns null.
                Clear(r);
                return m;
            }
            else return null;
        }

        // non-cropping copy (copies whole map to a new map; returns null if error occured)
        public SOLDENIA_Map Copy()
        {
            SOLDENIA_Map m;

            if ((m = Copy(new SOLDENIA_Rect(0, 0, width, height))) != null) return m;
            else return null;
        }

        // copy a rectangle of data to a new target map. [might be worthwhile using the crop/paste ops instead for space overlapping maps]
        public SOLDENIA_Map Copy(SOLDENIA_Rect r)
        {
            int x, y;

            if (Data == null) return null;
            if (r.X < 0 || r.X > width - 1) return null;
            if (r.Y < 0 || r.Y > height - 1) return null;
            if (r.Width < 1 || r.Height < 1) return null;       // no 0x0 maps please
            // Unlike Fill, the rectangle must fit entirely inside the map. A rectangle that runs
            // past the edge gives null instead of being clipped.
            if (r.X + r.Width > width) return null;
            if (r.Y + r.Height > height) return null;

            SOLDENIA_Map m = new SOLDENIA_Map(r.Width, r.Height);
            for (y = 0; y < r.Height; y++)
            {
                for (x = 0; x < r.Width; x++)
                {
                    m.Data[y, x] = Data[r.Y + y, r.X + x];
                }
            }
            // The copy carries this map's space value, so non-wrapping scrolls on the copy fill
            // with the same value as the source.
            m.spaceValue = spaceValue;
            return m;
        }

        // covers the map with the given map at position x, y.
        public bool Paste(SOLDENIA_Map mapRegion, int x, int y)
        {
            int tx, ty;

            if (Data == null) return false;
            if (mapRegion == null) return false;
            if (mapRegion.Data == null) return false;
            // Only the target origin is checked. Any part of mapRegion that runs past the right or
            // bottom edge is dropped.
            if (x < 0 || x > width - 1) return false;
            if (y < 0 || y > height - 1) return false;

            for (ty = 0; ty < mapRegion.Height && (y + ty) < height; ty++)        //stop if off map
            {
                for (tx = 0; tx < mapRegion.Width && (x + tx) < width; tx++)
                {
                    Data[y + ty, x + tx] = mapRegion.Data[ty, tx];        //map cells to this map.
                }
            }

            return true;
        }

        // fill whole map with space value
        public bool Clear()
        {
            if (Fill(new SOLDENIA_Rect(0, 0, width, height), spaceValue)) return true;
            else return false;
        }

        // clear a rectangular region with space value
        public bool Clear(SOLDENIA_Rect r)
        {
            if (Fill(r, spaceValue)) return true;
            else return false;
        }

        // map scrolling region funcs

        // scroll map up 1 cell (wrap meaning row 0 comes to bottom, if true, else space-filled)
        public bool ScrollUp(bool wrap)
        {
            int x, y;
            uint v;

            if (Data == null) return false;

            for (x = 0; x < width; x++)
            {
                // The top cell is saved before the loop overwrites it, so it can be wrapped to the
                // bottom.
                v = Data[0, x];        //store top element in column for wrap op
                for (y = 0; y < height - 1; y++)
                {
                    Data[y, x] = Data[y + 1, x];
                }

                // copy save value to bottom
                if (wrap) Data[height - 1, x] = v;
                else Data[height - 1, x] = spaceValue;
            }

            return true;
        }

        // scroll area up 1 cell (wrap meaning row 0 comes to bottom, if true, else space-filled)
        public bool ScrollUp(SOLDENIA_Rect r, bool wrap)
        {
            // The rectangle versions work on a copy and paste it back, so cells outside the
            // rectangle never move.
            SOLDENIA_Map m;

            // do copying
            if ((m = Copy(r)) != null)
            {
                m.ScrollUp(wrap);
                Paste(m, r.X, r.Y);
                return true;
            }

            return false;
        }

        // scroll map down 1 cell (wrap meaning bottom comes to top, if true, else space-filled at top)
        public bool ScrollDown(bool wrap)
        {
            int x, y;
            uint v;

            if (Data == null) return false;

            for (x = 0; x < width; x++)
            {
                // The loop runs bottom-up so that each cell is read before it is overwritten.
                v = Data[height - 1, x];        //store bottom row for wrapping;
                for (y = height - 1; y > 0; y--)
                {
                    Data[y, x] = Data[y - 1, x];
                }

                //copy stored value to top if wrapped, otherwise space-fill.
                if (wrap) Data[0, x] = v;
                else Data[0, x] = spaceValue;
            }

            return true;
        }

        // scroll rectangle down 1 cell (wrap meaning bottom comes to top, if true, else space-filled at top)
        public bool ScrollDown(SOLDENIA_Rect r, bool wrap)
        {
            SOLDENIA_Map m;

            // do copying
            if ((m = Copy(r)) != null)
            {
                m.ScrollDown(wrap);
                Paste(m, r.X, r.Y);
                return true;
            }

            return false;
        }

        // scroll left (xpos 0 to 'n'  to total width of map)
        public bool ScrollLeft(bool wrap)
        {
            int x, y;
            uint v;

            if (Data == null) return false;

            for (y = 0; y < height; y++)
            {
                // The leftmost cell is saved before the left-to-right shift overwrites it.
                v = Data[y, 0];        // save leftmost value.

                for (x = 0; x < width - 1; x++)       // move areas over as far as the one cell that the map doesn't have room for anymore
                {
                    Data[y, x] = Data[y, x + 1];
                }

                if (wrap) Data[y, width - 1] = v;
                else Data[y, width - 1] = spaceValue;           //copy saved value, or space value to rightmost element of map.
            }

            return true;
        }

        // scroll rectangle left (wrap meaning leftmost cell comes to rightmost position, if true, else space-filled at right)
        public bool ScrollLeft(SOLDENIA_Rect r, bool wrap)
        {
            SOLDENIA_Map m;

            // do copying
            if ((m = Copy(r)) != null)
            {
                m.ScrollLeft(wrap);
                Paste(m, r.X, r.Y);
                return true;
            }

            return false;
        }

        // scroll right
        public bool ScrollRight(bool wrap)
        {
            int x, y;
            uint v;

            if (Data == null) return false;

            for (y = 0; y < height; y++)
            {
                v = Data[y, width - 1];        // save rightmost value.

                // The loop runs right-to-left so that each source cell is read before it is
                // replaced.
                for (x = width - 1; x > 0; x--)            //stop one before wraparound position
                {
                    Data[y, x] = Data[y, x - 1];
                }

                if (wrap) Data[y, 0] = v;
                else Data[y, 0] = spaceValue;          //copy saved value, or space value to leftmost element of map.
            }

            return true;
        }

        // scroll rectangle right (wrap meaning rightmost cell comes to leftmost position, if true, else space-filled at left)
        public bool ScrollRight(SOLDENIA_Rect r, bool wrap)
        {
            SOLDENIA_Map m;

            // do copying
            if ((m = Copy(r)) != null)
            {
                m.ScrollRight(wrap);
                Paste(m, r.X, r.Y);
                return true;
            }

            return false;
        }

        // non-wrapping map flipping functions (just exchange map values, in an array copy to another internal buffer, then the internal buffer 'becomes' the map.)
        // flip left-to-right
        public bool FlipLR()
        {
            int x, y;
            uint[,] d;

            if (Data == null) return false;

            // A separate buffer is used because swapping in place with this loop would overwrite
            // cells before they are read.
            d = new uint[height, width];          // memory space for changed image
            for (y = 0; y < height; y++)
            {
                for (x = 0; x < width; x++)
                {
                    // On a 5-wide row, x=0 goes to 4 and x=1 goes to 3.
                    d[y, width - 1 - x] = Data[y, x];          // swap cells
                }
            }

            // set to new data.
            Data = d;

            return true;
        }

        // flip a rectangle left-to-right
        public bool FlipLR(SOLDENIA_Rect r)
        {
            SOLDENIA_Map m;

            // do copying
            if ((m = Copy(r)) != null)
            {
                m.FlipLR();
                Paste(m, r.X, r.Y);
                return true;
            }

            return false;
        }

        // flip top-to-bottom
        public bool FlipTB()
        {
            int x, y;
            uint[,] d;

            if (Data == null) return false;

            d = new uint[height, width];          // memory space for changed image
            for (x = 0; x < width; x++)
            {
                for (y = 0; y < height; y++)
                {
                    // On a 4-high map, row 0 goes to 3 and row 1 goes to 2.
                    d[height - 1 - y, x] = Data[y, x];          // swap cells
                }
            }

            // set to new data.
            Data = d;

            return true;
        }

        // flip a rectangle top-to-bottom
        public bool FlipTB(SOLDENIA_Rect r)
        {
            SOLDENIA_Map m;

            // do copying
            if ((m = Copy(r)) != null)
            {
                m.FlipTB();
                Paste(m, r.X, r.Y);
                return true;
            }

            return false;
        }

        // reflect map left to right (doesn't change image size)
        public bool ReflectLR()
        {
            int x, y;

            if (Data == null) return false;

            for (y = 0; y < height; y++)
            {
                // Only the left half is copied onto the right, so the right half's old values are
                // lost. On an odd width the centre column stays as it is. With width 5, columns 0
                // and 1 go to 4 and 3, and column 2 is kept.
                for (x = 0; x < width / 2; x++)
                {
                    Data[y, width - 1 - x] = Data[y, x];          // change element to element at leftside reversed (fixes off-by-one-at-center columns)
                }
            }

            return true;
        }

        // reflect a rectangle left-to-right
        public bool ReflectLR(SOLDENIA_Rect r)
        {
            SOLDENIA_Map m;

            // do copying
            if ((m = Copy(r)) != null)
            {
                m.ReflectLR();
                Paste(m, r.X, r.Y);
                return true;
            }

            return false;
        }

        // reflect map top to bottom (doesn't change image size)
        public bool ReflectTB()
        {
            int x, y;

            if (Data == null) return false;

            for (x = 0; x < width; x++)
            {
                // The same scheme as ReflectLR: the top half overwrites the bottom half, and an
                // odd middle row is unchanged.
                for (y = 0; y < height / 2; y++)
                {
                    Data[height - 1 - y, x] = Data[y, x];          // change element to element at top side reversed (fixes off-by-one-at-center rows)
                }
            }

            return true;
        }

        // reflect a rectangle top-to-bottom
        public bool ReflectTB(SOLDENIA_Rect r)
        {
            SOLDENIA_Map m;

            // do copying
            if ((m = Copy(r)) != null)
            {
                m.ReflectTB();
                Paste(m, r.X, r.Y);
                return true;
            }

            return false;
        }

        // rotates map by 90 degrees in each direction. map might not be square, so this changes the height & width parameters
        public bool Rotate90(bool antiClockwise)
        {
            int x, y, temp;
            uint[,] d;

            if (Data == null) return false;

            // The new buffer has its dimensions swapped. A map 3 wide and 2 high becomes 2 wide
            // and 3 high.
            d = new uint[width, height];          // destination for rotation (reversed width & height space)
            for (y = 0; y < height; y++)
            {
                for (x = 0; x < width; x++)
                {
                    if (antiClockwise)
                    {
                        // Anticlockwise: the rightmost column becomes the top row. With width 3,
                        // x=2 goes to row 0.
                        d[width - 1 - x, y] = Data[y, x];
                    }
                    else d[x, height - 1 - y] = Data[y, x];

                }
            }

            // swap width and height
            temp = width; width = height; height = temp;

            // set to new data.
            Data = d;

            return true;
        }

        // export the data
        public bool SaveDataBinary(string path)
        {
            int x, y;

            // save file
            FileStream fs;

            // nothing to do for us
            if ((path == null) || (Data == null)) return false;

            try
            {
                fs = File.Create(path);
            }
            catch
            {
                return false;
            }
            try
            {
                // write bytes
                fs.Seek(0, SeekOrigin.Begin);
                for (y = 0; y < height; y++)
                {
                    for (x = 0; x < width; x++)
                    {
                        // Only the low 8 bits of each cell are written, one byte per cell in row
                        // order. A cell value of 300 is saved as 44.
                        fs.WriteByte((byte)Data[y, x]);
                    }
                }
            }
            finally
            {
                fs.Close();
            }
            return true;
        }

        // import the data
        public bool LoadDataBinary(string path)
        {
            int x, y, count, bValue;

            // load file
            FileStream fs;

            // nothing to do for us
            if ((path == null) || (Data == null)) return false;

            try
            {
                fs = File.OpenRead(path);
            }
            catch
            {
                return false;
            }

            // file must not be empty
            fs.Seek(0, SeekOrigin.Begin);
            // An empty file is rejected and the map is left unchanged.
            if (fs.Length == 0)
            {
                fs.Close();
                return false;
            }

            // read bytes whilst EOF not reached, or until we've copied enough to fill our data buffer.
            count = 0;
            // Reading stops at Area or at end of file. A short file overwrites only the first
            // cells and leaves the rest as they were, and extra bytes are ignored.
            while ((bValue = fs.ReadByte()) != -1 && count < Area)
            {
                // The index is turned into row-major coordinates. With width 40, count 85 gives
                // y=2 and x=5.
                y = count / width;
                x = count % width;

                // store data
                Data[y, x] = (uint)bValue;

                // increment counter of cells copied
                count++;
            }

            fs.Close();
            return true;
        }

        // character pointer editing funcs

        // Blank selection pointers
        public void ResetSelectors()
        {
            SelPointA.X = SelPointA.Y = 0;
            SelPointB.X = SelPointB.Y = 0;
        }

        // clips pointers to map dimensions
        public void ClipSelectors()
        {
            // clip primary selection pointer.
            SelPointA.X = (SelPointA.X) < 0 ? 0 : ((SelPointA.X) > width - 1 ? width - 1 : SelPointA.X);
            // Each coordinate is clamped into 0..size-1. The selectors must be re-clipped after
            // any size change.
            SelPointA.Y = (SelPointA.Y) < 0 ? 0 : ((SelPointA.Y) > height - 1 ? height - 1 : SelPointA.Y);

            // clip secondary pointer
            SelPointB.X = (SelPointB.X) < 0 ? 0 : ((SelPointB.X) > width - 1 ? width - 1 : SelPointB.X);
            SelPointB.Y = (SelPointB.Y) < 0 ? 0 : ((SelPointB.Y) > height - 1 ? height - 1 : SelPointB.Y);
        }

        // make primary and secondary selectors eq'l to A
        public void SelectionPointsUnite()
        {
            SelPointB.X = SelPointA.X;
            SelPointB.Y = SelPointA.Y;
        }

        // Cursor simulator to allow us to input text into the current tilemap.
        // truncates gracefully - at the end of area (does not go past)

        // Print a string to the map at the cursor (overwrites).
        public bool CursorPrintString(string str, byte[] convTable)
        {
            int i;
            char[] charr;

            if (str == null) return false;
            if (str.Length == 0) return false;
            if (convTable == null) return false;

            //convert to char array
            charr = str.ToCharArray();

            // if no room, move to next line
            if (SelPointA.X + (str.Length) > width) CursorCRLF();

            for (i = 0; i < str.Length; i++)
            {
                // Only the low 7 bits of each char are used as the index, so convTable needs at
                // least 128 entries.
                CursorPrintCell(convTable[charr[i] & 127]);
            }

            return true;
        }

        // Print a character to the map at the cursor (overwrites).
        public void CursorPrintCell(uint v)
        {
            CursorSetCell(v);
            CursorAdvance();
        }












        // cell & cursor

        // Set the cell at the current cursor position.
        public bool CursorSetCell(uint v)
        {
            if (Data == null)
            {
                return false;
            }

            //we know the cursor is in the map - we do validation at the cursor move functions below.
            SetCell(SelPointA.X, SelPointA.Y, v);

            // make B selector equal
            SelectionPointsUnite();

            // done.
            return true;
        }

        // Move cursor [text editor caret] right, wrapping to the start of the next row; stops at the end of the map.
        public bool CursorAdvance()
        {
            // move to next character to the right, if can't because at the end of the line
            if (SelPointA.X < width - 1)
            {
                SelPointA.X++;
                SelectionPointsUnite();
                return true;
            }

            // if can't move right at end of row, wrap around to the beginning and move down a row
            // if can't move down (bottom right corner of map) - line can't be completed.
            else if (SelPointA.Y < height - 1)
            {
                SelPointA.Y++;
                SelPointA.X = 0;
                SelectionPointsUnite();
                return true;
            }

            // At the bottom-right cell the cursor stays where it is, so further printing keeps
            // overwriting that last cell.
            return false;
        }

        // Move cursor [text editor caret] left around, might pass end of map (wrap from previous line) - map is not resized in this case.
        public bool CursorRetreat()
        {

            // move back to previous character,
            if (SelPointA.X > 0)
            {
                SelPointA.X--;
                SelectionPointsUnite();
                return true;
            }

            else if (SelPointA.Y > 0)
            {
                SelPointA.Y--;
                // The cursor goes to the end of the previous row, then steps back over trailing
                // space cells.
                SelPointA.X = width - 1;

                // if blank spaces follow column where we were previously, move back to previous char
                while (GetCell(SelPointA.X, SelPointA.Y) == (int)(spaceValue) && SelPointA.X > 0)
                {
                    SelPointA.X--;
                }

                // advance cursor a bit to be directly after the last typed char (because we were travelling backwards).
                if (GetCell(SelPointA.X, SelPointA.Y) != (int)(spaceValue) && SelPointA.X != width - 1) SelPointA.X++;

                SelectionPointsUnite();
                return true;
            }

            return false;
        }

        // move cursor up a row at same position if possible (move primary and secondary pointers)
        public bool CursorPreviousLine()
        {
            if (SelPointA.Y > 0)
            {
                SelPointA.Y--;
                SelectionPointsUnite();
                return true;
            }
            else return false;
        }

        // move cursor 1 row down same position if possible
        public bool CursorNextLine()
        {
            if (SelPointA.Y < height - 1)
            {
                SelPointA.Y++;
                SelectionPointsUnite();
                return true;
            }
            else return false;
        }

        // insert a new row below the cursor, move the rest of the current line (from the cursor on)
        // down to the new row starting at x=0, and place the cursor at the beginning of that row.
        public void CursorCRLF()
        {
            SOLDENIA_Map m;

            // The blank row is inserted below the cursor, so the rest of the current row can be
            // moved into it.
            if (InsertBlankRow(SelPointA.Y + 1))
            {
                //cut from cursor down to x = width.
                m = Cut(new SOLDENIA_Rect(SelPointA.X, SelPointA.Y, width - SelPointA.X, 1));

                // The cursor moves only after the cut, because the cut rectangle is based on the
                // old cursor position.
                SelPointA.Y++;
                SelPointA.X = 0;
                SelectionPointsUnite();

                //paste at new cursor pos.
                Paste(m, SelPointA.X, SelPointA.Y);
            }
        }

        // cursor to beginning of line
        public void CursorHome()
        {
            SelPointA.X = 0;
            SelectionPointsUnite();
        }

        // cursor cell at end of line
        public void CursorEnd()
        {
            SelPointA.X = (width - 1);
            SelectionPointsUnite();
        }

        // data corrections
        // expand/truncate:

        // zero elements bigger than max.
        public bool CorrectDataMax(int max)
        {
            int x, y;
            int i = 0;

            if (Data == null) return false;

            for (y = 0; y < height; y++)
            {
                for (x = 0; x < width; x++)
                {
                    // The uint cell is compared with an int as a long. A negative max therefore
                    // zeroes every cell.
                    if (Data[y, x] > max)
                    {
                        Data[y, x] = 0;
                        i++;
                    }
                }
            }

            // The result is true only if at least one cell was changed.
            if (i > 0) return true;
            else return false;
        }

        // swap element a with element b in data.
        public bool CorrectDataSwap(int a, int b)
        {
            int x, y;

            if (Data == null) return false;

            for (y = 0; y < height; y++)
            {
                for (x = 0; x < width; x++)
                {
                    // Both directions are swapped in a single pass. A cell that was a becomes b
                    // and is not swapped back on the same visit.
                    Data[y, x] =
                    (Data[y, x] ==
                        a) ? (uint)b : ((Data[y, x] ==
                            b) ? (uint)a : Data[y, x]);
                }
            }

            return true;
        }

        // move all elements in data in range [a, b] to [0, b-a] inclusive. crop the extra data.
        public bool CorrectDataCrop(int a, int b)
        {
            int x, y;

            if (Data == null) return false;

            for (y = 0; y < height; y++)
            {
                for (x = 0; x < width; x++)
                {
                    // Values outside a..b become 0. Values inside are shifted to start at 0. With
                    // a=10 and b=20, 15 becomes 5 and 25 becomes 0.
                    if (Data[y, x] < a || Data[y, x] > b) Data[y, x] = 0;        //erase off-range data
                    else Data[y, x] -= (uint)a;
                }
            }

            return true;
        }

        // remove a range of characters from data
        public bool CorrectDataDeletion(int a, int b, bool charModeECM)
        {
            if (Data == null) return false;

            int x, y, n;
            uint v;

            // if in ECM and characters made 0 to 63, 64 to 127, etc, each block of 64 characters has to be treated separately.
            if (charModeECM)
            {
                // stay modulo 64
                a &= 63;
                // In ECM mode only the index within each 64-value block counts, so a and b are
                // reduced to 0..63.
                b &= 63;

                // clamp b to 63 to avoid overflow.
                if (a > b) b = 63;

                // make n the size of the range we'll delete
                n = (b - a + 1);

                for (y = 0; y < height; y++)
                {
                    for (x = 0; x < width; x++)
                    {
                        // The cell's position within its block is tested, while the upper bits
                        // stay in place. With a=2 and b=4 (n=3), the value 70 (index 6) becomes
                        // 67.
                        v = Data[y, x] & 63;
                        if (v >= a && v <= b) Data[y, x] = 0;        //replace with '0'
                        else if (v > b) Data[y, x] -= (uint)((n & 63));  //move range down by size of cropping (stay modulo 64)
                    }
                }
            }
            else
            {
                // Values in a..b become 0, and values above b close the gap. With a=2 and b=4, 9
                // becomes 6.
                n = (b - a + 1);           // range size

                for (y = 0; y < height; y++)
                {
                    for (x = 0; x < width; x++)
                    {
                        v = Data[y, x];
                        if (v >= a && v <= b) Data[y, x] = 0;        //replace with '0'
                        else if (v > b) Data[y, x] -= (uint)n;  //move range down by size of cropping
                    }
                }
            }

            return true;
        }

        // insert element q in data at position p by adjusting the area at p and greater up by q.
        public bool CorrectDataInsertion(int p, int q, bool charModeECM)
        {
            if (Data == null) return false;

            int x, y;

            // if in ECM case, to insert q is always less than 64 (i.e. less than a block size), and we are inserting
            // q into a range where all characters above p must be incremented by q. (else they will go past the ECM block size).
            if (charModeECM)
            {
                // q must always be less than 64 (i.e. less than a block size).
                p &= 63;      // item where we start inserting

                for (y = 0; y < height; y++)
                {
                    for (x = 0; x < width; x++)
                    {
                        uint v = Data[y, x] & 63;

                        // A cell at or above p whose block index would pass 63 after adding q is
                        // set to 0 rather than spilling into the next block; cells below p stay.
                        if (v >= p && (v + q) > 63) Data[y, x] = 0;       // zero-off ran over the limit
                        else if (v >= p) Data[y, x] += (uint)((q & 63));  //move range up by q (stay modulo 64)
                    }
                }
            }
            else
            {
                for (y = 0; y < height; y++)
                {
                    for (x = 0; x < width; x++)
                    {
                        // With p=5 and q=2, the values 5 and above move up by 2 and values below 5
                        // stay the same.
                        if (Data[y, x] >= p) Data[y, x] += (uint)q;        //move range up by q
                    }
                }
            }

            return true;
        }

        // mapping int array must be sized for the highest used value in the mapping.
        // the point of the list is to use it as a by-value conversion table from one tile-numbering scheme to another.

        public bool CorrectDataMovements(int[] movementList)
        {
            if (Data == null || movementList == null) return false;

            int x, y;
            uint v;
            for (y = 0; y < height; y++)
            {
                for (x = 0; x < width; x++)
                {
                    v = Data[y, x];

                    // items outside the range we don't care about and don't need to worry about overflow.
                    if (v < movementList.Length)
                    {
                        // get value from index (unless -1).
                        if (movementList[v] != (int)-1) Data[y, x] = (uint)movementList[v];
                        else Data[y, x] = 0;         // -1 in this list is a special number, meaning that the character at this index location will be blanked.
                    }
                }
            }

            return true;
        }

        // Analysis ops:

        // Scan the map and return a hashset of the values used in this map.
        public HashSet<uint> GetUsedDataValuesHashSet()
        {
            if (Data == null) return null;

            int x, y;

            // Each distinct value appears once, whatever the number of cells that hold it.
            HashSet<uint> hs = new HashSet<uint>();

            for (y = 0; y < height; y++)
            {
                for (x = 0; x < width; x++)
                {
                    hs.Add(Data[y, x]);
                }
            }

            return (hs);
        }




    }
}
