using System;
using System.Drawing;

namespace Nordevan.Chars
{
	public class CP_HybridImage
	{
		// A 2D array of "pixels", each of which contain 0-15 ...
		public byte[,]				Data;	// height (Y), width (X)

		// Real width and height.
		protected int				width;
		protected int				height;

		// The default or "pen" colour
		// 0-15
		public byte					Colour;

		// Declare if the 4x8 image is multicolour hires (4 colours, 2 pixels per unit), 
		// standard hires (2 colours, 1 pixel per unit), or in other terms, the true-raw
		// pixel values are...

		// false means standard hires, per-unit = 2 "pixels" (so width should be 8)
		// true means multicolour hires, per unit = 4 "pixels"  (so width should be 4)

		// This should be in step with the multi-colour unit-head of Char/Tile images.
		public bool					MulticolourMode;

		public int Width
		{
			get { return this.width; }
		}

		public int Height
		{
			get { return this.height; }
		}

		public int Area
		{
			get { return this.height * this.width; }
		}

		// For INT -> BYTE conversion, we could use intArr[y, x] & 0xff.
		// For BYTE -> INT conversion, just assigning them works.

		// Constructor for blank.
		public CP_HybridImage(int imageWidth, int imageHeight)
		{
			// Sizes below 1 are raised to 1, so this constructor never produces an empty or null
			// Data array.
			imageWidth = imageWidth < 1 ? 1 : imageWidth;
			imageHeight = imageHeight < 1 ? 1 : imageHeight;

			this.Data = new byte[imageHeight, imageWidth];

			int j, i;
			for (j = 0; j < imageHeight; j++)
			{
				for (i = 0; i < imageWidth; i++)
				{
					this.Data[j, i] = 0;
				}
			}

			this.width = imageWidth;
			this.height = imageHeight;
		}

		// Constructor for conversion from CharImages (KCS/GCS).
		public CP_HybridImage(CP_CharImage charImage, bool mcMode)
		{
			int j, i, pel, bit;
			byte memb;

			this.width = 8;
			this.height = 8;
			// The data is allocated before the null check, so a null charImage still yields a
			// blank 8x8 image with Colour and MulticolourMode left at their defaults.
			this.Data = new byte[this.height, this.width];

			if (charImage == null)
				return;

			// Convert the B&W bytes into "pixels".
			if (mcMode)
			{
				// Multi-colour HiRes.
				for (j = 0; j < 8; j++)
				{
					for (i = 0; i < 8; i++)
					{
						memb = charImage.Data[j];	// test bit for this byte
						// Each pixel is a 2-bit pair, so columns 0-1 read bits 7-6, 2-3 read 5-4,
						// 4-5 read 3-2 and 6-7 read 1-0; i & 6 makes both columns of a pair share
						// one value, e.g. i=3 gives mask 0x30 and a right shift of 4.
						pel = memb & (0xc0 >> (i & 6));	// 0b11 restricted to one of 4 bit-pairs in byte

						bit = (pel >> (6 - (i & 6)));	// convert to number of 2-bit right-shifts of byte for pel.
						this.Data[j, i] = (byte) bit;
					}
				}
			}
			else
			{
				// Std HiRes.
				for (j = 0; j < 8; j++)
				{
					for (i = 0; i < 8; i++)
					{
						memb = charImage.Data[j];		// test bit for this byte
						// One bit per column, leftmost column taken from bit 7: i=2 gives mask
						// 0x20, shifted right by 5 to leave 0 or 1.
						pel = memb & (0x80 >> (i & 7));	// 1 restricted to one of 8 bits in this byte

						bit = (pel >> (7 - (i & 7)));	// convert to number of 1-bit right-shifts of byte for pel.
						this.Data[j, i] = (byte) bit;
					}
				}
			}

			this.MulticolourMode = mcMode;
			this.Colour = charImage.Colour;
		}

		// Create from a bitmap, each pixel matched to the closest palette colour.
		public CP_HybridImage(System.Drawing.Bitmap bitmapImage, SOLDENIA_ColourPaletteARGB palette)
		{
			// With a null bitmap or palette the image is left with null Data and zero size; the
			// other methods check Data for null and then return false, null or 0.
			this.width = 0;
			this.height = 0;
			this.Data = null;

			if (bitmapImage == null)
				return;
			if (palette == null)
				return;

			this.width = bitmapImage.Width;
			this.height = bitmapImage.Height;
			this.Data = new byte[this.height, this.width];

			int i, j;
			// Seeded with an arbitrary value so the first pixel is looked up; after that the
			// palette search runs only when the colour differs from the one just before it, which
			// pays off on runs of identical pixels.
			uint pixel, lastpixel = 0x31415926; 
			byte cindex = 0;

			for (j = 0; j < this.height; j++)
			{
				for (i = 0; i < this.width; i++)
				{
					// GetPixel is called for every pixel, so the cost grows with the bitmap area.
					pixel = (uint) bitmapImage.GetPixel(i, j).ToArgb();
					if (pixel != lastpixel)
					{
						cindex = palette.FindClosestColour(pixel);
						lastpixel = pixel;
					}
					this.Data[j, i] = cindex;
				}
			}
		}

		// create a copy of the CP_HybridImage.
		public CP_HybridImage Copy()
		{
			if (this.Data == null)
				return null;

			int j, i;
			CP_HybridImage copy = new CP_HybridImage(this.width, this.height);

			for (j = 0; j < this.height; j++)
			{
				for (i = 0; i < this.width; i++)
				{
					copy.Data[j, i] = this.Data[j, i];
				}
			}

			copy.Colour = this.Colour;
			copy.MulticolourMode = this.MulticolourMode;

			return copy;
		}

		public int CountColours()
		{
			// try to find as many colours as we can, using the limit of 16.
			// we count occurences in an array, then count how many occurences there are!

			int i, j, total;
			int[] colourList = new int[16];

			if (Data == null)
				return 0;

			for (i = 0; i < 16; i++)
			{
				colourList[i] = 0;
			}
			for (j = 0; j < this.height; j++)
			{
				for (i = 0; i < this.width; i++)
				{
					// Only the low nybble is counted, so any value above 15 is counted as its
					// value modulo 16.
					colourList[(this.Data[j, i] & 0x0f)]++;
				}
			}

			total = 0;
			for (i = 0; i < 16; i++)
			{
				if (colourList[i] != 0)
					total++;
			}

			return total;
		}

		public bool ContainsColour(byte c)
		{
			// Return true if "pixel" data contains the given colour.

			int i, j;
			if (this.Data == null)
				return false;

			if (c < 0)
				return false;
			if (c > 15)
				return false;

			for (j = 0; j < this.height; j++)
			{
				for (i = 0; i < this.width; i++)
				{
					if(this.Data[j, i] == c)
						return true;
				}
			}
			return false;
		}

		public bool IsWidePixel()
		{
			// return true if the image is composed of only "2 by 1 pixel" units.

			int i, j;
			if (this.Data == null)
				return false;
			// An odd width cannot be made of 2x1 units, and the check also keeps i + 1 inside the
			// row.
			if (this.width % 2 != 0)
				return false;

			for (j = 0; j < this.height; j++)
			{
				for (i = 0; i < this.width; i += 2)
				{
					if (this.Data[j, i] != this.Data[j, i + 1])
					{
						return false;
					}
				}
			}
			return true;
		}

		public bool ReflectLR()
		{
			// Reflect the image HORIZONTALLY (LEFT <-> RIGHT).

			if (this.Data == null)
				return false;

			int i, j;
			for (j = 0; j < this.height; j++)
			{
				for (i = 0; i < (this.width >> 1); i++)
				{
					// The right half is overwritten from the left half and the left half is
					// unchanged, so the result is symmetric about the vertical centre.
					this.Data[j, (this.width - 1) - i] = this.Data[j, i];
				}
			}
			return true;
		}

		public bool ReflectTB()
		{
			// Reflect the image VERTICALLY (TOP <-> BOTTOM).

			if (this.Data == null)
				return false;

			int i, j;
			for (j = 0; j < (this.height >> 1); j++)
			{
				for (i = 0; i < this.width; i++)
				{
					// The bottom half is overwritten from the top half and the top half is
					// unchanged, so the result is symmetric about the horizontal centre.
					this.Data[(this.height - 1) - j, i] = this.Data[j, i];
				}
			}
			return true;
		}

		// Rotate image about central point
		// by an autorenderable angle.
		public bool Rotate(int angle, int angles)
		{
			if (this.Data == null)
				return false;

			CP_HybridImage x;
			if ((x = this.RotateCopy(angle, angles)) != null)
			{
				// Only Data is replaced; width, height, Colour and MulticolourMode stay as they
				// were, which holds because RotateCopy only accepts 24x21 images.
				this.Data = x.Data;
				return true;
			}
			return false;
		}

		public CP_HybridImage RotateCopy(int angle, int angles)
		{
			// Rotate image about central point, making a copy.

			if (this.Data == null)
				return null;
			// Only a 24x21 image is rotated; any other size returns null, and Rotate then returns
			// false.
			if (this.width != 24 || this.height != 21)
				return null;

			CP_HybridImage t = new CP_HybridImage(24, 21);

			int checkcol, checkrow, writecol, writerow;
			double coli, rowi;
			double xx, yy, xxx, yyy;
			double midc = 12.0, midr = 10.0;
			double rotd, rad, mag;
			double rax, cax;

			// Steps of rotation per radian.
			rad = angles / 2.0 / Math.PI;

			// Loop through all locations of target image...
			for (rowi = 0.5; rowi < 21.0; rowi += 1.0)
			{
				// Sampling at cell centres (+0.5) means xx and yy are never both 0 for the
				// 12.0/10.0 centre, so the centre branch below is not reached.
				for (coli = 0.5; coli < 24.0; coli += 1.0)
				{
					// from centre, calculate direction away and distance away.
					xx = coli - midc;
					yy = rowi - midr;
					xxx = xx * xx;
					yyy = yy * yy;
					xxx = Math.Abs(xxx);
					yyy = Math.Abs(yyy);
					// and distance away...
					mag = Math.Sqrt((double) xxx + (double) yyy);


					if (xx == 0.0 && yy == 0.0)
					{
						// The center works differently.
						writecol = (int) midc;
						writerow = (int) midr;
						t.Data[writerow, writecol] = this.Data[writerow, writecol];
					}
					else
					{
						// and direction away, in radians... 
						rax = Math.Atan2(xx, yy);

						// calculate rotation, in radians...
						rotd = angle / rad;

						// apply rotation to radians of direction away.

						// calculate future point in terms of source image...
						xxx = (Math.Sin(rax + rotd) * mag) + midc;
						yyy = (Math.Cos(rax + rotd) * mag) + midr;
					
						// get X Y Positions... (floor'd downwards to integer positions)
						checkcol = (int) Math.Floor(xxx);
						checkrow = (int) Math.Floor(yyy);

						// Check valid X Y position in source, write it if valid...
						if (checkcol > -1 && checkcol < 24 && checkrow > -1 && checkrow < 21)
						{
							cax = this.Data[checkrow, checkcol];
						}
						else
						{
							// Source points that fall outside the image are filled with colour 0.
							cax = (double) 0;
						}

						// Take the drawing location before we add 0.5 offset...
						writecol = (int) coli;
						writerow = (int) rowi;

						// Write the target pos in the destination image...
						t.Data[writerow, writecol] = (byte) cax;
					}
				}
			}
			return t;
		}

		public CP_HybridImageArray CollectSubImages(int subimgWidth, int subimgHeight)
		{
			if (this.Data == null)
				return null;

			int i, j, k, l, count;

			// Any remainder on the right or bottom that does not fill a whole sub-image is
			// dropped.
			int subCols = this.width / subimgWidth;
			int subRows = this.height / subimgHeight;
			int subAmount = subCols * subRows;

			// Returns null when the image is smaller than one sub-image in either direction.
			if (subAmount == 0)
				return null;

			CP_HybridImageArray array = new CP_HybridImageArray(subAmount, subimgWidth, subimgHeight);
			array.MapWidth = subCols;
			array.MapHeight = subRows;

			count = 0;
			for (j = 0; j < subRows; j++)
			{
				for (i = 0; i < subCols; i++)
				{
					for (l = 0; l < subimgHeight; l++)
					{
						for (k = 0; k < subimgWidth; k++)
						{
							// Sub-images are numbered row by row across the grid, e.g. a 16x16
							// image cut into 8x8 pieces gives 0 1 on top and 2 3 below.
							array.Items[count].Data[l, k] = this.Data[(j * subimgHeight) + l, (i * subimgWidth) + k];
						}
					}
					count++;
				}
			}
			return array;
		}

		public CP_HybridImageArray CollectTiledSubImages(int subimgWidth, int subimgHeight, int tileWidth, int tileHeight)
		{
			if (this.Data == null)
				return null;

			int i, j, k, l, a, b, count;

			int subCols = this.width / subimgWidth;
			int subRows = this.height / subimgHeight;
			int subAmount = subCols * subRows;

			int subCols2 = subCols / tileWidth;
			int subRows2 = subRows / tileHeight;
			int subAmount2 = subCols2 * subRows2;

			if (subAmount2 == 0)
				return null;

			// The array is sized for every sub-image, but only subCols2 * subRows2 * tileWidth *
			// tileHeight of them are filled; the rest keep whatever the array constructor put
			// there, and MapWidth and MapHeight are not set.
			CP_HybridImageArray array = new CP_HybridImageArray(subAmount, subimgWidth, subimgHeight);

			b = 0;
			for (j = 0; j < subRows2; j++)
			{
				for (i = 0; i < subCols2; i++)
				{
					for (l = 0; l < tileHeight; l++)
					{
						for (k = 0; k < tileWidth; k++)
						{
								// Sub-images are numbered tile by tile, each tile's pieces running
								// row by row, so every tile's pieces sit next to each other in the
								// array.
								array.Items[b] = new CP_HybridImage(subimgWidth, subimgHeight);
								for (a = 0; a < subimgHeight; a++)
								{
									for (count = 0; count < subimgWidth; count++)
									{
										array.Items[b].Data[a, count] = 
											this.Data[(((j * tileHeight) + l) * subimgHeight) + a, ((i * tileWidth) + k) * subimgWidth + count];
									}
								}
								b++;
						}
					}
				}
			}
			return array;
		}
	}
}
