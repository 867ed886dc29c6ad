using System;
using System.Drawing.Imaging;


namespace Nordevan.Chars
{
	public class CP_XTile
	{
		#region Constants

		public const byte DefaultColour = 3;

		#endregion

		#region Members

		// Main chardata. In addition to holding Pixels, the fourth byte of each member (i.e. the Colour property of a CP_CharImage instance) is used to store the "MC-ENABLE" flag or colour. If the 0x08 bit is absent then the char is in HiRes mode, otherwise it's in Multicolour mode, and the low four bits are the Colour value.
		public CP_CharImage[,] Images;

		// Members with getter only
		protected int _Width;
		protected int _Height;

		// Global members
		public byte Colour;  // Used only for colouring set to "per-tile".
		public string Name;
		public byte Tag;  // Used by the GUI and available to third-party programs

		#endregion

		#region Accessors

		public int Width { get { return _Width; } }
		public int Height { get { return _Height; } }
		public int Area { get { return _Height * _Width; } }

		#endregion

		#region Constructors

		public CP_XTile(int width, int height)
		{
			width = width < 1 ? 1 : width;
			height = height < 1 ? 1 : height;

			// Images is indexed [row, column], so every access in this class is Images[y, x]; the
			// size is clamped to at least 1x1 so the scroll and flip loops always have a first and
			// last cell.
			this.Images = new CP_CharImage[height, width];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					this.Images[y, x] = new CP_CharImage();
			_Width = width;
			_Height = height;

			this.Colour = CP_XTile.DefaultColour;
			this.Name = "Untitled";
			this.Tag = 0;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Pixel coordinates span 8 pixels per char, so a 3x2 tile accepts x in 0..23 and y in
		/// 0..15; anything outside, or a null Images, gives 0xFF rather than a colour.
		/// </summary>
		public byte GetPixel(int x, int y, bool mcMode)
		{
			if (this.Images == null) return 0xFF;
			if (x < 0 || x >= _Width << 3) return 0xFF;
			if (y < 0 || y >= _Height << 3) return 0xFF;
			// x / 8 picks the char cell and x & 7 the pixel inside it, e.g. x = 19 lands in cell 2
			// at column 3.
			int x1 = x / 8;
			int y1 = y / 8;
			byte val = this.Images[y1, x1].GetPixel(x & 7, y & 7, mcMode);
			return val;
		}

		/// <summary>
		/// Colours 1 and 2 force multicolour mode, because only a multicolour cell can show them;
		/// colour 3 in per-char colouring also overwrites the cell's colour with Colr_Chr.
		/// </summary>
		public bool SetPixel(int x, int y, byte colour, bool mcMode, CP_ProjectSettings settings)
		{
			if (this.Images == null || settings == null) return false;
			if (x < 0 || x >= _Width << 3) return false;
			if (y < 0 || y >= _Height << 3) return false;
			if (colour > 3) return false;
			int x1 = x / 8;
			int y1 = y / 8;
			if (colour == 1 || colour == 2)
				mcMode = true;
			if (settings.ColouringMethod == ColouringMethods.PerChar)
			{
				if (mcMode)
				{
					if (!this.Images[y1, x1].IsMulticolour())
					{
						// Turning on the 0x08 bit switches the cell to multicolour, and the cell
						// is then cleared so the old pixels are not read back in the new mode.
						this.Images[y1, x1].Colour |= 0x08;
						this.Images[y1, x1].Clear();  // There are graphical problems when an HiRes char was intially drawn with MC off, but MC is turned on and then a pixel is drawn with that HiRes colour.
					}
				}
				else
				{
					if (settings.DisplayMode == DisplayModes.MCM && this.Images[y1, x1].IsMulticolour())
					{
						// Keeping only the low three bits drops the multicolour flag, and here too
						// the cell is cleared when its mode changes.
						this.Images[y1, x1].Colour &= 0x07;
						this.Images[y1, x1].Clear();  // There are graphical problems when an MC char was intially drawn with MC off, but MC is turned on and then a pixel is drawn with that MC colour.
					}
				}
				if (colour == 3)
					this.Images[y1, x1].Colour = settings.Colr_Chr;
			}
			this.Images[y1, x1].SetPixel(x & 7, y & 7, colour, mcMode);
			return true;
		}

		/// <summary>
		/// This is a recursive four-way fill, so a large area can recurse deeply. It stops at once
		/// when the target equals the fill colour, because otherwise every filled pixel would still
		/// match the target and the recursion would never end.
		/// </summary>
		public bool FloodFill(int x, int y, byte colourTarget, byte colour, bool mcMode, CP_ProjectSettings settings)
		{
			if (this.Images == null) return false;
			if (settings == null) return false;
			if (x < 0 || x >= _Width << 3) return false;
			if (y < 0 || y >= _Height << 3) return false;
			if (colourTarget > 3 || colour > 3) return false;
			if (colourTarget == colour) return false;
			if (colour == 1 || colour == 2)
				mcMode = true;
			byte curCol = GetPixel(x, y, mcMode);
			if (curCol != colourTarget) return false;
			SetPixel(x, y, colour, mcMode, settings);
			int dx;
			// In multicolour mode one pixel is two screen pixels wide, so horizontal neighbours
			// are two x positions apart.
			if (mcMode)
				dx = 2;
			else
				dx = 1;
			FloodFill(x - dx, y, colourTarget, colour, mcMode, settings);
			FloodFill(x + dx, y, colourTarget, colour, mcMode, settings);
			FloodFill(x, y - 1, colourTarget, colour, mcMode, settings);
			FloodFill(x, y + 1, colourTarget, colour, mcMode, settings);
			return true;
		}

		public bool ScrollUp()
		{
			if (this.Images == null) return false;
			for (int x = 0; x < _Width; x++)
			{
				// Scroll each column of chars
				int i;
				// The top row is copied first because the loop overwrites it; the copy then feeds
				// the bottom row, so the scroll wraps around.
				CP_CharImage temp = this.Images[0, x].Copy();
				for (i = 0; i < _Height-1; i++)
					this.Images[i, x].PairScrollUp(this.Images[i + 1, x], 1);
				this.Images[_Height - 1, x].PairScrollUp(temp, 1);
			}
			return true;
		}

		public bool ScrollDown()
		{
			if (this.Images == null) return false;
			for (int x = 0; x < _Width; x++)
			{
				// Scroll each column of chars
				int i;
				// The bottom row is copied first because the loop overwrites it; the copy then
				// feeds the top row, so the scroll wraps around.
				CP_CharImage temp = this.Images[_Height - 1, x].Copy();
				for (i = _Height - 1; i > 0; i--)
					this.Images[i, x].PairScrollDown(this.Images[i - 1, x], 1);
				this.Images[0, x].PairScrollDown(temp, 1);
			}
			return true;
		}

		/// <summary>
		/// In MCM display, a shift of 2 keeps multicolour pixel pairs aligned. The same step is
		/// used for the whole tile, so in per-char colouring one multicolour char makes every char
		/// shift by 2. settings must not be null.
		/// </summary>
		public bool ScrollLeft(CP_ProjectSettings settings)
		{
			if (this.Images == null) return false;
			int dx = 1;
			if (settings.DisplayMode == DisplayModes.MCM)
			{
				if (settings.ColouringMethod == ColouringMethods.PerMap && settings.Colr_Chr > 0x07)
					dx = 2;
				if (settings.ColouringMethod == ColouringMethods.PerTile && this.Colour > 0x07)
					dx = 2;
				if (settings.ColouringMethod == ColouringMethods.PerChar && this.ContainsMulticolourChar())
					dx = 2;
			}
			for (int y = 0; y < _Height; y++)
			{
				// Scroll each row of chars
				int i;
				// Each char row is scrolled through its neighbours, with a copy of the leftmost
				// cell wrapped round into the rightmost one.
				CP_CharImage temp = this.Images[y, 0].Copy();
				for (i = 0; i < _Width - 1; i++)
					this.Images[y, i].PairScrollLeft(this.Images[y, i + 1], dx);
				this.Images[y, _Width-1].PairScrollLeft(temp, dx);
			}
			return true;
		}

		public bool ScrollRight(CP_ProjectSettings settings)
		{
			if (this.Images == null) return false;
			int dx = 1;
			if (settings.DisplayMode == DisplayModes.MCM)
			{
				if (settings.ColouringMethod == ColouringMethods.PerMap && settings.Colr_Chr > 0x07)
					dx = 2;
				if (settings.ColouringMethod == ColouringMethods.PerTile && this.Colour > 0x07)
					dx = 2;
				if (settings.ColouringMethod == ColouringMethods.PerChar && this.ContainsMulticolourChar())
					dx = 2;
			}
			for (int y = 0; y < _Height; y++)
			{
				// Scroll each row of chars
				int i;
				// A copy of the rightmost cell is taken before the loop overwrites it, and it
				// wraps round into the leftmost cell.
				CP_CharImage temp = this.Images[y, _Width - 1].Copy();
				for (i = _Width - 1; i > 0; i--)
					this.Images[y, i].PairScrollRight(this.Images[y, i - 1], dx);
				this.Images[y, 0].PairScrollRight(temp, dx);
			}
			return true;
		}

		/// <summary>
		/// Each cell is mirrored using its own multicolour state, so pixel pairs stay together;
		/// after that, whole cells swap across the vertical centre. With an odd width the middle
		/// column stays in place.
		/// </summary>
		public bool FlipLR(CP_ProjectSettings settings)
		{
			if (this.Images == null) return false;
			int x;
			for (int y = 0; y < _Height; y++)
			{
				for (x = 0; x < _Width; x++)
				{
					// First flip the pixels in each char
					bool mc;
					if (this.CellIsMulticolour(x, y, settings)) mc = true; else mc = false;
					this.Images[y, x].FlipLR(mc);
				}
			}
			for (int y = 0; y < _Height; y++)
			{
				for (x = 0; x < _Width / 2; x++)
				{
					// Then swap the X columns
					CP_CharImage temp = this.Images[y, x].Copy();
					// The right-hand cell is copied before pasting, because the left cell is
					// overwritten first and its original lives only in temp.
					this.Images[y, x].PasteOver(this.Images[y, _Width - 1 - x].Copy());
					this.Images[y, _Width - 1 - x].PasteOver(temp);
				}
			}
			return true;
		}

		public bool FlipTB()
		{
			if (this.Images == null) return false;
			for (int x = 0; x < _Width; x++)
			{
				for (int y = 0; y < _Height; y++)
				{
					// First flip the pixels in each char
					this.Images[y, x].FlipTB();
				}
			}
			for (int x = 0; x < _Width; x++)
			{
				for (int y = 0; y < _Height / 2; y++)
				{
					// Then swap the Y columns
					CP_CharImage temp = this.Images[y, x].Copy();
					this.Images[y, x].PasteOver(this.Images[_Height - 1 - y, x].Copy());
					this.Images[_Height - 1 - y, x].PasteOver(temp);
				}
			}
			return true;
		}

		/// <summary>
		/// The left half is mirrored onto the right half, and the left half itself is left as it
		/// is.
		/// </summary>
		public bool ReflectLR(CP_ProjectSettings settings)
		{
			if (this.Images == null) return false;
			int x;
			for (int y = 0; y < _Height; y++)
			{
				for (x = 0; x < _Width / 2; x++)
				{
					// First the firsts half of the row occuring before the divide
					CP_CharImage temp = this.Images[y, x].Copy();
					this.Images[y, _Width - 1 - x].PasteOver(temp);
					bool mc;
					if (CellIsMulticolour(x, y, settings))
						mc = true;
					else
						mc = false;
					this.Images[y, _Width - 1 - x].FlipLR(mc);
				}
			}
			if (_Width % 2 > 0)
			{
				// If the width is odd, reflect the middle column
				x = _Width / 2;
				for (int y = 0; y < _Height; y++)
				{
					// The middle column is reflected in its cell's own colour mode, so multicolour
					// pixel pairs stay together.
					bool mc = CellIsMulticolour(x, y, settings);
					this.Images[y, x].ReflectLR(mc);
				}
			}
			return true;
		}

		public bool ReflectTB()
		{
			if (this.Images == null) return false;
			for (int x = 0; x < _Width; x++)
			{
				for (int y = 0; y < _Height / 2; y++)
				{
					// First the firsts half of the column occuring before the divide
					CP_CharImage temp = this.Images[y, x].Copy();
					this.Images[_Height - 1 - y, x].PasteOver(temp);
					this.Images[_Height - 1 - y, x].FlipTB();
				}
			}
			if (_Height % 2 > 0)
			{
				// If the height is odd, to flip the middle character
				int y = _Height / 2;
				for (int x = 0; x < _Width; x++)
					this.Images[y, x].ReflectTB();
			}
			return true;
		}

		public bool Negative()
		{
			if (this.Images == null) return false;
			for (int y = 0; y < _Height; y++)
				for (int x = 0; x < _Width; x++)
					this.Images[y, x].Negative();
			return true;
		}

		public bool SwapMulticolours(byte c1, byte c2)
		{
			if (this.Images == null) return false;
			if (c1 == c2) return false;
			for (int y = 0; y < _Height; y++)
				for (int x = 0; x < _Width; x++)
					this.Images[y, x].SwapMulticolours(c1, c2);
			return true;
		}

		public bool Clear()
		{
			if (this.Images == null) return false;
			for (int y = 0; y < _Height; y++)
				for (int x = 0; x < _Width; x++)
					this.Images[y, x].Clear();
			return true;
		}

		/// <summary>
		/// The rectangle is in char cells and must lie wholly inside the tile; it is rejected
		/// instead of being clipped.
		/// </summary>
		public bool Clear(SOLDENIA_Rect r)
		{
			if (this.Images == null) return false;
			if (r.X < 0 || r.X > _Width - 1) return false;
			if (r.Y < 0 || r.Y > _Height - 1) return false;
			if (r.Width < 1 || r.Height < 1) return false;
			if (r.X + r.Width > _Width) return false;
			if (r.Y + r.Height > _Height) return false;
			for (int y = 0; y < r.Height && r.Y + y < _Height; y++)
			{
				for (int x = 0; x < r.Width && r.X + x < _Width; x++)
				{
					this.Images[r.Y + y, r.X + x].Clear();
				}
			}
			return true;
		}

		/// <summary>
		/// Cut returns null and leaves the tile untouched if the rectangle is invalid, because Copy
		/// then fails before Clear runs.
		/// </summary>
		public CP_XTile Cut(SOLDENIA_Rect r)
		{
			CP_XTile temp;
			if ((temp = this.Copy(r)) != null)
			{
				if (this.Clear(r))
				{
					return temp;
				}
			}
			return null;
		}

		public CP_XTile Copy(SOLDENIA_Rect r)
		{
			if (this.Images == null) return null;
			if (r.X < 0 || r.X > _Width - 1) return null;
			if (r.Y < 0 || r.Y > _Height - 1) return null;
			if (r.Width < 1 || r.Height < 1) return null;
			if (r.X + r.Width > _Width) return null;
			if (r.Y + r.Height > _Height) return null;
			int x, y;
			// Initialise xtile as a blank status
			CP_XTile xtile = new CP_XTile(r.Width, r.Height);
			// Next copy over the data.
			for (y = 0; y < r.Height && r.Y + y < _Height; y++)
				for (x = 0; x < r.Width && r.X + x < _Width; x++)
					xtile.Images[y, x] = this.Images[r.Y + y, r.X + x].Copy();
			// Copy the colour across as well
			xtile.Colour = this.Colour;
			return xtile;
		}

		/// <summary>
		/// Paste clips the pasted tile at the right and bottom edges; only its top-left corner has
		/// to lie inside the tile.
		/// </summary>
		public bool Paste(CP_XTile xtile, int x, int y)
		{
			if (this.Images == null || xtile == null) return false;
			if (xtile == null) return false;
			if (x < 0 || x > _Width - 1) return false;
			if (y < 0 || y > _Height - 1) return false;
			for (int v = 0; v < xtile.Height && y + v < _Height; v++)
			{
				for (int h = 0; h < xtile.Width && x + h < _Width; h++)
				{
					CP_CharImage temp = xtile.Images[v, h].Copy();
					this.Images[y + v, x + h].PasteOver(temp);
				}
			}
			return true;
		}

		/// <summary>
		/// The check is on cell coordinates, not pixels, and they must be in range. Any colour
		/// above 7, which means the 0x08 bit is set, counts as multicolour only in MCM display
		/// mode.
		/// </summary>
		public bool CellIsMulticolour(int x, int y, CP_ProjectSettings settings)
		{
			if (settings.DisplayMode == DisplayModes.MCM)
			{
				if ((settings.ColouringMethod == ColouringMethods.PerMap) && (settings.Colr_Chr > 0x07))
					return true;
				else if ((settings.ColouringMethod == ColouringMethods.PerTile) && (this.Colour > 0x07))
					return true;
				else if ((settings.ColouringMethod == ColouringMethods.PerChar) && (this.Images[y, x].Colour > 0x07))
					return true;
			}
			return false;
		}

		public bool PixelsCellIsMulticolour(int x, int y, CP_ProjectSettings settings)
		{
			if (this.Images == null) return false;
			if (x < 0 || x > (_Width << 3) - 1) return false;
			if (y < 0 || y > (_Height << 3) - 1) return false;
			int x1 = x >> 3;
			int y1 = y >> 3;
			if (this.CellIsMulticolour(x1, y1, settings))
				return true;
			return false;
		}

		public bool ContainsMulticolourChar()
		{
			for (int y = 0; y < _Height; y++)
				for (int x = 0; x < _Width; x++)
					if (this.Images[y, x].Colour > 0x07)
						return true;
			return false;
		}

		/// <summary>
		/// Only the colours of cells that show their own colour are counted, so the result is
		/// between 0 and 16.
		/// </summary>
		public int CountVisibleCharColoursInTile(CP_ProjectSettings settings)
		{
			int i, x, y, sum;
			bool[] cols = new bool[16];
			if (this.Images == null) return 0;
			Array.Clear(cols, 0, cols.Length);
			for (y = 0; y < _Height; y++)
				for (x = 0; x < _Width; x++)
					if (this.Images[y,x].UsingNativeColour(settings.DisplayMode == DisplayModes.MCM))
						cols[this.Images[y, x].Colour] = true;
			sum = 0;
			for (i = 0; i < 16; i++)
				if (cols[i]) sum++;
			return sum;
		}

		public byte GetDominantCharColour(CP_ProjectSettings settings)
		{
			// Counts the visible colours in each of the chars of the tile image and returns that with the highest count.
			int i, x, y, max;
			int[] cols = new int[16];
			if (this.Images == null) return 0;
			Array.Clear(cols, 0, cols.Length);
			byte val, res;
			bool mc, rbool = false;
			for (y = 0; y < _Height; y++)
				for (x = 0; x < _Width; x++)
				{
					if (this.CellIsMulticolour(x, y, settings))  // This takes the ColouringMethods into account
					{
						mc = true;
						rbool = true;
					}
					else
						mc = false;
					val = this.Images[y, x].Colour;
					if (this.Images[y, x].UsingNativeColour(mc))
						cols[val]++;
				}
			// If there is a tie, or nothing is counted, the lowest index wins. With no counted
			// cells the result is 8 when any cell is multicolour and 0 otherwise.
			if (rbool)
				res = 8;
			else
				res = 0;
			max = 0;
			for (i = 0; i < 16; i++)
				if (cols[i] > max)
				{ max = cols[i]; res = (byte)i; }
			return res;
		}

		#endregion
	}
}
