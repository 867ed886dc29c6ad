/*
 * Turns a project's characters, tiles and map into 32-bit ARGB bitmaps for display. Each region
 * method fills an int pixel array cell by cell. It looks up pen slots from the project settings in
 * one of four palettes held by the colour manager, then copies the array into the locked bitmap in
 * one pass. DrawTile instead composes the 8x8 bitmaps returned by DrawChar through a Graphics
 * object. All paths share the same colour rules: the colouring method sets pen 3, MCM mode splits
 * on colour values above 7, ECM takes the background from the top two bits of a char number, and
 * material vision overlays a digit glyph.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;


namespace Nordevan.Chars {
	public class CP_Renderer
	{
		/// <summary>
		/// Where the material digit sits inside an 8x8 cell; the drawing loops apply the same
		/// offsets as the literals +2 on x and +1 on y.
		/// </summary>
		private const int DIGIT_OFST_X = 2;
		private const int DIGIT_OFST_Y = 1;

		/// <summary>
		/// Glyphs for material digits, indexed by material number. Each of the five rows holds
		/// three columns in its low bits, with the value-4 bit as the leftmost column, tested as 4
		/// &gt;&gt; x. Entry 0 is never drawn because only materials above 0 get a digit.
		/// </summary>
		private static byte[][] MatDigits = new byte[][]
		{               new byte[]{0,0,0,0,0}, //0 Unused
						new byte[]{2,6,2,2,7}, //1
						new byte[]{7,1,7,4,7}, //2
						new byte[]{7,1,7,1,7}, //3
						new byte[]{5,5,7,1,1}, //4
						new byte[]{7,4,7,1,7}, //5
						new byte[]{7,4,7,5,7}, //6
						new byte[]{7,1,1,1,1}, //7
						new byte[]{7,5,7,5,7}, //8
						new byte[]{7,5,7,1,1}, //9
						new byte[]{7,5,7,5,5}, //A
						new byte[]{6,5,6,5,6}, //B
						new byte[]{3,4,4,4,3}, //C
						new byte[]{6,5,5,5,6}, //D
						new byte[]{7,4,6,4,7}, //E
						new byte[]{7,4,6,4,4}  //F
		};

		/// <summary>
		/// ARGB colours written straight into the pixel arrays: GRID1 fills grid slots with no data
		/// behind them and DIGIT draws the material glyphs.
		/// </summary>
		public uint COLR_GRID1 = 0xff353535;
		public uint COLR_GRID2 = 0xff00ffff;
		public uint COLR_DIGIT = 0xff00ff00; 

		/// <summary>
		/// Supplies the normal, bright, material and bright-material palettes that map pen colour
		/// numbers to ARGB values.
		/// </summary>
		public SOLDENIA_ColourManagerARGB Coma;		

		public CP_Renderer(SOLDENIA_ColourManagerARGB colourManager)
		{
			this.Coma = colourManager;
			
		}

		/// <summary>
		/// Renders char n as an 8x8 bitmap, with drawBright and matVision together picking one of
		/// the four palettes. Returns null for a missing project or char list, or an out-of-range
		/// n.
		/// </summary>
		public Bitmap DrawChar(CP_Project proj, int n, bool drawBright, bool matVision)
		{
			if(proj == null) { return null; }
			if(proj.Chars == null) { return null; }
			if(n < 0 || n >= proj.Chars.Count) { return null; }

			Bitmap charBitmap;
			BitmapData bmpdat;

			int[] pixelArray;
			int pixelArrayLen;

			int x, y, yline;
			int cb, cp;
			int colrIndex;
			byte pixel;
			int curColr;
			byte[] colr;

			uint[] palette;
			bool isMCM = false;

			charBitmap = new Bitmap(8, 8, PixelFormat.Format32bppArgb);
			bmpdat = charBitmap.LockBits(new Rectangle(0, 0, charBitmap.Width, charBitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            // 32-bit rows carry no padding, so one int per pixel in row-major order later copies
            // straight into the locked buffer.
            pixelArrayLen = charBitmap.Width * charBitmap.Height;
            pixelArray = new int[pixelArrayLen];

			// colr holds a palette index per pen slot, with slot 0 the background and slot 3 the
			// character colour. A pixel value selects the slot, and the palette turns that slot's
			// index into ARGB.
			colr = proj.Settings.GetPenColours();

			// Pen 3 comes from the colouring method: one project colour, the current tile's colour
			// (proj.Tiles.Cs), or the char's own colour. In any other case, including PerTile
			// without tiles, pen 3 keeps what GetPenColours gave.
			if (proj.Settings.ColouringMethod == ColouringMethods.PerImage) {
				colr[3] = proj.Settings.Colr_Chr;
			}
			if (proj.Settings.ColouringMethod == ColouringMethods.PerTile) {
				if(proj.Tiles != null) {
					colr[3] = proj.Tiles.Items[proj.Tiles.Cs].Colour;
				}
			}
			if (proj.Settings.ColouringMethod == ColouringMethods.PerChar) {
				colr[3] = proj.Chars.Items[n].Colour;
			}

			// In MCM mode a colour value above 7 marks the char as multicolour, and only its low
			// three bits are the colour. For example, 13 gives multicolour with colour 5, while
			// values 0 to 7 stay hires.
			if(proj.Settings.DisplayMode == DisplayModes.MCM) {
				if (colr[3] > 7) {
					isMCM = true;
					colr[3] &= 7;
				}
			}

			if(matVision == false) {
				if(drawBright) {
					palette = Coma.PaletteNormalBright.GetValues();
				} else {
					palette = Coma.PaletteNormal.GetValues();
				}
			} else {
				if(drawBright) {
					palette = Coma.PaletteMatBright.GetValues();
				} else {
					palette = Coma.PaletteMat.GetValues();
				}
			}

			if(isMCM) {
				for (y = 0; y < 8; y++) {
					// Each pixel row starts at y * 8 in the 8-wide array.
					yline = y << 3;
					for (x = 0; x < 8; x += 2) {
                        cb = proj.Chars.Items[n].Data[y];
						// The mask walks the bit pairs from the top: x = 2 gives 0x30, and
						// shifting by 6 - x = 4 leaves a pen slot from 0 to 3. Each pair fills two
						// screen pixels, so a multicolour row is four double-wide pixels.
						cp = 0xc0 >> x; //  0000_0000 ... 1100_0000
                        pixel = (byte)((cb & cp) >> (6 - x));
                        curColr = (int)palette[colr[pixel]];
                        pixelArray[yline + x] = curColr;
                        pixelArray[yline + x+1] = curColr;
					}
				}
			} else {
				// Hires path: a set bit paints pen 3 and a clear bit paints pen 0. In ECM the top
				// two bits of n choose which of four background colours goes into pen 0, and only
				// the low six bits address the char data. For example, n = 130 uses Colr_Bg3Mc2
				// with the shape of char 2, while colour and material still come from the unmasked
				// n.
				colrIndex = n;
				if (proj.Settings.DisplayMode == DisplayModes.ECM) {
				    int bg = (n & 0b1100_0000) >> 6;
				    switch(bg) {
				        case 0: colr[0] = proj.Settings.Colr_Bg1; break;
				        case 1: colr[0] = proj.Settings.Colr_Bg2Mc1; break;
				        case 2: colr[0] = proj.Settings.Colr_Bg3Mc2; break;
				        case 3: colr[0] = proj.Settings.Colr_Bg4; break;
				    }
                    colrIndex &= 0b0011_1111;
				}
                for (y = 0; y < 8; y++) {
					yline = y << 3;
					for (x = 0; x < 8; x++) {
						cb = proj.Chars.Items[colrIndex].Data[y];
						// 0x80 >> x tests bit 7 - x, so the leftmost screen pixel is the char
						// byte's highest bit.
						cp = 0x80 >> x; //  0000_0000.. 1000_0000
                        if ((cb & cp) != 0) {
                            pixel = 3;
                        } else {
                            pixel = 0;
                        }

                        pixelArray[yline + x] = (int)palette[colr[pixel]];
                    }
				}
			}

			

            // The digit overlay goes last so it draws over the char pixels. It covers five rows
            // from pixel row 1 and three columns from column 2, lit only where the glyph bit is
            // set.
            if (matVision == true) {
                byte mtl = proj.Chars.Items[n].Material;
                if (mtl > 0) {

                    for (y = 0; y < 5; y++) { //Material digit lines
                        yline = (y + 1) << 3;
                        for (x = 0; x < 3; x++) {
                            colrIndex = x + 2;
                            pixel = MatDigits[mtl][y];
                            if ((pixel & (4 >> x)) > 0) {
                                pixelArray[yline + colrIndex] = (int)COLR_DIGIT;
                            }
                        }
                    }
                }
            }

			// Copies the whole pixel array into the locked bits; UnlockBits must follow before the
			// bitmap is used.
			Marshal.Copy(pixelArray, 0, bmpdat.Scan0, pixelArrayLen);
			charBitmap.UnlockBits(bmpdat);

			return charBitmap;
		}



		/// <summary>
		/// Renders a width x height grid of chars as one bitmap, counted in chars and starting yOff
		/// grid rows down the char list. Grid slots past the last char are filled with COLR_GRID1.
		/// Returns null for a missing project or char list, or a size below 1.
		/// </summary>
		public Bitmap DrawCharsetRegion(CP_Project proj, int width, int height, int yOff, bool brightSel, bool matVision)
		{
			if(proj == null) { return null; }
			if(proj.Chars == null) { return null; }
			if(width < 1 || height < 1) { return null; }
			int charsW, charsH, charsTotal;

			Bitmap charsetBitmap;
			BitmapData bmpdat;

			int[] pixelArray;
			int pixelArrayLen;

			int px, py;
			int gx, gy;
			int xline, yline;


			int colrIndex;
            int bg;
			byte pixel;
			int curColr;
			byte[] colr;
			uint[] palette;
			uint[] paletteOn, paletteOff;

            bool isMCM;

            byte mtl;
            byte digData;
 
            // Both palettes are fetched once, and each cell picks bright or normal depending on
            // whether it lies in the char selection.
            if(matVision) {
                paletteOff = Coma.PaletteMat.GetValues();
                paletteOn  = Coma.PaletteMatBright.GetValues();
            } else {
                paletteOff = Coma.PaletteNormal.GetValues();
                paletteOn  = Coma.PaletteNormalBright.GetValues();
            }

			

			charsTotal = proj.Chars.Count;
			// Each char is 8 pixels, so a 16 x 8 grid gives a 128 x 64 bitmap.
			charsW = width << 3;
			charsH = height << 3;
			pixelArrayLen = charsW * charsH;
			charsetBitmap = new Bitmap(charsW, charsH, PixelFormat.Format32bppArgb);
			bmpdat = charsetBitmap.LockBits(new Rectangle(0, 0, charsetBitmap.Width, charsetBitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			pixelArray = new int[pixelArrayLen];

			// colr is one array reused for every cell, so pen 3 is reassigned on each cell, and
			// pen 0 too in ECM. The other slots keep the settings' values for the whole region.
			colr = proj.Settings.GetPenColours();

			for (gy = 0; gy < height; gy++) { //Grid rows
				yline = gy << 3;
				for (gx = 0; gx < width; gx++) { //Grid Columns
					xline = gx << 3;

					// Char number for this grid slot; for example, width 16, yOff 2, gy 0 and gx 3
					// give char 35.
					colrIndex = (gy + yOff) * width + gx;
					if (colrIndex < charsTotal) {

						// Material is read before ECM masking can change colrIndex, so the digit
						// belongs to the char number in the grid slot.
						mtl = proj.Chars.Items[colrIndex].Material;

                        // Chars from Ca to Cb inclusive are drawn bright, but only when brightSel
                        // is on and the set holds more than one char.
                        if(brightSel && charsTotal > 1 && colrIndex >= proj.Chars.Ca && colrIndex <= proj.Chars.Cb) {
                            palette = paletteOn;
                        } else {
                            palette = paletteOff;
                        }
										

						isMCM = false;
						// As in DrawChar, PerTile takes the current tile's colour; unlike
						// DrawChar, any other case sets pen 3 to 0.
						if (proj.Settings.ColouringMethod == ColouringMethods.PerImage) {
							colr[3] = proj.Settings.Colr_Chr;
						} else if (proj.Settings.ColouringMethod == ColouringMethods.PerTile && proj.Tiles != null) {
							colr[3] = proj.Tiles.Items[proj.Tiles.Cs].Colour;
						} else if (proj.Settings.ColouringMethod == ColouringMethods.PerChar) {
							colr[3] = proj.Chars.Items[colrIndex].Colour;
						} else {
							colr[3] = 0;
						}

						if (proj.Settings.DisplayMode == DisplayModes.MCM) {
							if (colr[3] > 7) {
								isMCM = true;
								colr[3] = (byte)(colr[3] & 7);
							}
						}

						//****************** DRAW CHARS ******************
						if (isMCM) {
							for (py = 0; py < 8; py++) { //char rows
								// yline and xline are absolute pixel coordinates here, so the
								// array index is row times charsW plus column.
								yline = (gy << 3) + py; //+py
								for (px = 0; px < 8; px += 2) { //Char bit-pairs
									xline = (gx << 3) + px;
                                    // GetPixel with true reads the bit pair at px, and its result
                                    // serves as the pen slot; each pair covers two screen pixels.
                                    pixel = proj.Chars.Items[colrIndex].GetPixel(px, py, true);
                                    curColr = (int)palette[colr[pixel]];
									pixelArray[yline * charsW + xline] = curColr;
									pixelArray[yline * charsW + xline + 1] = curColr;
								}
							}
						} else {
							if (proj.Settings.DisplayMode == DisplayModes.ECM) {
							    // Same ECM rule as in DrawChar. The next cell recomputes colrIndex
							    // from its grid position, so the masking only affects this char's
							    // data.
							    bg = (colrIndex & 0b1100_0000) >> 6;
							    switch(bg) {
							        case 0: colr[0] = proj.Settings.Colr_Bg1; break;
							        case 1: colr[0] = proj.Settings.Colr_Bg2Mc1; break;
							        case 2: colr[0] = proj.Settings.Colr_Bg3Mc2; break;
							        case 3: colr[0] = proj.Settings.Colr_Bg4; break;
							    }
                                colrIndex &= 0b0011_1111;
                            }
							for (py = 0; py < 8; py++) { //char rows
								yline = (gy << 3) + py; //+py
								for (px = 0; px < 8; px++) { //Char bit-pairs
									xline = (gx << 3) + px;
                                    pixel = proj.Chars.Items[colrIndex].GetPixel(px, py, false);
                                    pixelArray[yline * charsW + xline] = (int)palette[colr[pixel]];
								}
							}
						}

						if (matVision) {
							if (mtl > 0) {
								for (py = 0; py < 5; py++) { //Mat digit rows
									// Here yline already includes the row stride; the digit starts
									// one row down and two columns in from the cell's corner.
									yline = ((gy << 3) + py + 1) * charsW; //+py
									for (px = 0; px < 3; px++) {
										digData = MatDigits[mtl][py];
										if ((digData & (4 >> px)) > 0) {
											xline = (gx << 3) + px + 2;
											pixelArray[yline + xline] = (int)COLR_DIGIT;
										}
									}
								}
							}
						}

						

					} else {

						//****************** DRAW GREY '?' CHARS ******************		
						for (py = 0; py < 8; py++) { //char rows
							// Fills the whole 8x8 slot so areas past the char list read as empty
							// grid.
							yline = ((gy << 3) + py) * charsW;
							for (px = 0; px < 8; px++) { //Char bit-pairs
								xline = (gx << 3) + px;
                    			pixelArray[yline + xline] = (int)COLR_GRID1;
							}
						}
						//*********************************************************

					}
				}
			}

            // Rows map one to one because the array width equals the bitmap width.
            Marshal.Copy(pixelArray, 0, bmpdat.Scan0, pixelArrayLen);
			charsetBitmap.UnlockBits(bmpdat);

			return charsetBitmap;
		}


		

		/// <summary>
		/// Composes tile n from per-char bitmaps made by DrawChar, placed at 8-pixel steps.
		/// drawBright brightens every char; otherwise brightSel brightens only chars inside the
		/// tile's selection rectangle. Returns null for a missing project, tiles or chars, or an
		/// out-of-range n.
		/// </summary>
		public Bitmap DrawTile(CP_Project proj, int n, bool drawBright, bool brightSel, bool matVision)
		{
			if(proj == null) { return null; }
			if(proj.Tiles == null || proj.Chars == null) { return null; }
			if(n < 0 || n >= proj.Tiles.Count) { return null; }

			int tileW = proj.Tiles.Width;
			int tileH = proj.Tiles.Height;
			int imgW = tileW << 3;
			int imgH = tileH << 3;

			Bitmap tileBitmap;
			Graphics dm;
			int gx, gy;
			int celX, celY;
			bool brightChr;
			int chrNr;
			SOLDENIA_Rect selRect;

			tileBitmap = new Bitmap(imgW, imgH, PixelFormat.Format32bppArgb);
			Bitmap cellBitmap = null;

			dm = Graphics.FromImage(tileBitmap);
			

			for(gy = 0; gy < tileH; gy++) { //Character rows
				celY = gy << 3;
				for(gx = 0; gx < tileW; gx++) { //Character columns
					celX = gx << 3;

					brightChr = false;
					if(drawBright) {
						brightChr = true;
					} else {
						if(brightSel) {
							// The selection is built from the tile's two corner points; a cell is
							// inside when gy falls in [Y, Y + Height) and gx in [X, X + Width).
							selRect = new SOLDENIA_Rect(proj.Tiles.Items[n].SelPointA, proj.Tiles.Items[n].SelPointB);
							if(selRect != null) {
								if(gy >= selRect.Y && gy < selRect.Y + selRect.Height) {
									if (gx >= selRect.X && gx < selRect.X + selRect.Width) {
										brightChr = true;
									}
								}
							}
						}
					}

					// Tile data is indexed row first, then column.
					chrNr = (int)proj.Tiles.Items[n].Data[gy, gx];
					// DrawChar returns null for a char number outside the char list; such a cell
					// is skipped and keeps the tile bitmap's initial pixels.
					cellBitmap = DrawChar(proj, chrNr, brightChr, matVision);
					if (cellBitmap != null) {
						dm.DrawImageUnscaled(cellBitmap, celX, celY);
						cellBitmap.Dispose();
					}
				}
			}

			// The Graphics object and the cell bitmaps from DrawChar are disposed before returning.
			dm.Dispose();
			return tileBitmap;
		}


		//Draw closeup of tiles that has been selected into tilesetBitmap
		public Bitmap DrawTilesetRegion(CP_Project proj, int width, int height, int yOff, bool brightSel, bool matVision)
		{
			// Renders a width x height grid of whole tiles, each spanning tileW x tileH chars,
			// starting yOff grid rows down the tile list. Slots past the last tile are filled with
			// COLR_GRID1.
			if(proj == null) { return null; }
			if(proj.Tiles == null) { return null; }
			if(proj.Chars == null) { return null; }
			if(width < 1 || height < 1) { return null; }

			int charsTotal, tilesTotal;
			int tileW, tileH;
			int preViewW, prevViewH;
			int pixelArrayLen;
			int[] pixelArray;
			Bitmap tilesetBitmap;
			BitmapData bmpdat;

			int gx, gy; //Grid coordinates
			int celX, celY; //cell coordinates
			int px, py;
			int xline, yline;
			int tlx, tly;
			int chrNr;
			int colrIndex;
			byte pixel;
			byte mtl;
			byte digData;
			int cb, cp;
			int curColr;

			byte[] colr;
			uint[] palette;
			uint[] paletteOn, paletteOff;

			bool isMCM;

            if(matVision) {
                paletteOff = Coma.PaletteMat.GetValues();
                paletteOn  = Coma.PaletteMatBright.GetValues();
            } else {
                paletteOff = Coma.PaletteNormal.GetValues();
                paletteOn  = Coma.PaletteNormalBright.GetValues();
            }

            charsTotal = proj.Chars.Count;
            tilesTotal = proj.Tiles.Count;
			tileW = proj.Tiles.Width;
            tileH  = proj.Tiles.Height;
            // For example, 4 tiles across with tileW 2 gives 4 * 2 * 8 = 64 pixels across.
            preViewW = width * tileW * 8; //width is horisontal tiles, height is vetical tiles
			prevViewH = height * tileH * 8;
			pixelArrayLen = preViewW * prevViewH;
			tilesetBitmap = new Bitmap(preViewW, prevViewH, PixelFormat.Format32bppArgb);
			bmpdat = tilesetBitmap.LockBits(new Rectangle(0, 0, preViewW, prevViewH), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			pixelArray = new int[pixelArrayLen];

			colr = proj.Settings.GetPenColours(); //Background stays fix through loops

			for (gy = 0; gy < height; gy++) { //Grid display rows
				celY = (gy * tileH) << 3;
				for (gx = 0; gx < width; gx++) { //Grid Display columns
					celX = (gx * tileW) << 3;

					// Tile index for the grid slot, counting width tiles per grid row from yOff
					// rows down.
					colrIndex = (yOff + gy) * width + gx;
					if (colrIndex < tilesTotal) {

                        // Tiles from Ca to Cb inclusive draw with the bright palette when
                        // brightSel is set and there is more than one tile.
                        if (brightSel && tilesTotal > 1 && colrIndex >= proj.Tiles.Ca && colrIndex <= proj.Tiles.Cb) {
							palette = paletteOn;
						} else {
							palette = paletteOff;
						}

						//Draw chars in tile
						for (tly = 0; tly < tileH; tly++) { //Tile char rows
							yline = (celY + (tly << 3)); //+py
							for (tlx = 0; tlx < tileW; tlx++) { //Tile char columns
								xline = (celX + (tlx << 3));
								chrNr = (int)proj.Tiles.Items[colrIndex].GetCell(tlx, tly);
                                // Char numbers past the char list fall back to char 0, so an
                                // out-of-range tile cell still draws.
                                if(chrNr > (charsTotal-1)) { chrNr = 0; }

								//Always check for material
                                mtl = proj.Chars.Items[chrNr].Material;

								//In "Per tile" coloring methid, it must be consistent for the whole tile
                                if (proj.Settings.ColouringMethod == ColouringMethods.PerImage) {
									colr[3] = proj.Settings.Colr_Chr;
								} else if (proj.Settings.ColouringMethod == ColouringMethods.PerTile) {
									// PerTile here takes the colour of the tile being drawn, not
									// the current tile Cs used by DrawChar and DrawCharsetRegion.
									colr[3] = proj.Tiles.Items[colrIndex].Colour;
								} else if (proj.Settings.ColouringMethod == ColouringMethods.PerChar) {
									colr[3] = proj.Chars.Items[chrNr].Colour;
								} else {
                                    colr[3] = 0;
                                }

								isMCM = false;
								if (proj.Settings.DisplayMode == DisplayModes.MCM) {
									if (colr[3] > 7) {
										isMCM = true;
										colr[3] = (byte)(colr[3] & 7);
									}
								}

                                //Draw char cells
                                if (isMCM) {
									for (py = 0; py < 8; py++) { //char rows
										// Here cp is the absolute pixel row offset and cb the
										// absolute column in the preview.
										cp = (yline + py) * preViewW;
										for (px = 0; px < 8; px += 2) { //Char bit-pairs
											cb = xline + px;
                                            pixel = proj.Chars.Items[chrNr].GetPixel(px, py, true);
                                            curColr = (int)palette[colr[pixel]];
											pixelArray[cp + cb] = (int)curColr;
											pixelArray[cp + cb + 1] = (int)curColr;
										}
									}
								} else {
									// The ECM mask rewrites chrNr only for this char, since the
									// next char number is read fresh from the tile.
									if (proj.Settings.DisplayMode == DisplayModes.ECM) {
									    int bg = (chrNr & 0b1100_0000) >> 6;
									    switch(bg) {
									        case 0: colr[0] = proj.Settings.Colr_Bg1; break;
									        case 1: colr[0] = proj.Settings.Colr_Bg2Mc1; break;
									        case 2: colr[0] = proj.Settings.Colr_Bg3Mc2; break;
									        case 3: colr[0] = proj.Settings.Colr_Bg4; break;
									    }
                                        chrNr &= 0b0011_1111;
                                    }
									for (py = 0; py < 8; py++) { //char rows
										cp = (yline + py) * preViewW;
										for (px = 0; px < 8; px++) { //Char bit-pairs
											cb = xline + px;
                                            pixel = proj.Chars.Items[chrNr].GetPixel(px, py, false);
                                            pixelArray[cp + cb] = (int)palette[colr[pixel]];
										}
									}
								}
                                if (matVision && (mtl > 0)) {
									for (py = 0; py < 5; py++) { //Mat digit rows
										// xline is reused as the row offset for the digit rows,
										// starting one row below the char's top.
										xline = (celY + (tly << 3) + py + 1) * preViewW;
										for (px = 0; px < 3; px++) {
											digData = MatDigits[mtl][py];
											if ((digData & (4 >> px)) > 0) {
												cb = celX + (tlx << 3) + px + 2;
												pixelArray[xline + cb] = (int)COLR_DIGIT;
											}
										}
									}
								}

							}
						}

					} else {

                        //****************** DRAW GREY '?' CHARS ******************		
						for (py = 0; py < (tileH << 3); py++) { //char rows
							// A slot past the last tile fills its whole tileW x tileH char area
							// with COLR_GRID1.
							yline = (celY + py) * preViewW;
							for (px = 0; px < (tileW << 3); px++) { //Char bit-pairs
								xline = celX + px;
                                pixelArray[yline + xline] = (int)COLR_GRID1;
							}
						}
						//*********************************************************

					}
				}
			}

            Marshal.Copy(pixelArray, 0, bmpdat.Scan0, pixelArrayLen);
			tilesetBitmap.UnlockBits(bmpdat);

			return tilesetBitmap;
		}

		

		/// <summary>
		/// Renders widthCells x heightCells map cells starting at cellOffX, cellOffY. With tiles
		/// present each map cell holds a tile number and spans tileW x tileH chars; without tiles
		/// each cell is one char number drawn as one 8x8 block.
		/// </summary>
		public Bitmap DrawMapRegion(CP_Project proj, int widthCells, int heightCells, int cellOffX, int cellOffY, bool brightSel, bool matVision)
		{
			if(proj == null) { return null; }
			if(proj.Chars == null || proj.Map == null) { return null; }
			if(widthCells < 1 || heightCells < 1) { return null; }

			int charsTotal;
			int tileW, tileH;
			int img_wid, img_hgt;
			int pixelArrayLen;
			int[] pixelArray;
			Bitmap mapExportBitmap;
			BitmapData bmpdat;
			int cellNr, chrNr;

			int gx, gy; //Displayed grid coordinate
			int celX, celY; //Displayed cell(s) position
			int tlx, tly;
			int px, py;
			int xline, yline;
			int cp, cb;
			byte pixel;
			byte mtl;
			byte digData;
			int curColr;

			byte[] colr;
			uint[] palette;
			uint[] paletteOn, paletteOff;

			bool isMCM;

            if(matVision) {
                paletteOff = Coma.PaletteMat.GetValues();
                paletteOn  = Coma.PaletteMatBright.GetValues();
            } else {
                paletteOff = Coma.PaletteNormal.GetValues();
                paletteOn  = Coma.PaletteNormalBright.GetValues();
            }

			charsTotal = proj.Chars.Count;

            if(proj.Tiles != null) {
                tileW = proj.Tiles.Width;
                tileH = proj.Tiles.Height;
            } else {
                // Without tiles a map cell is one char, so the image is widthCells * 8 pixels
                // wide.
                tileW = tileH = 1;
            }
            img_wid = (widthCells * tileW) << 3;
			img_hgt = (heightCells * tileH) << 3;

			pixelArrayLen = img_wid * img_hgt;
			mapExportBitmap = new Bitmap(img_wid, img_hgt, PixelFormat.Format32bppArgb);
			bmpdat = mapExportBitmap.LockBits(new Rectangle(0, 0, img_wid, img_hgt), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			pixelArray = new int[pixelArrayLen];

			colr = proj.Settings.GetPenColours();
            // Built once from the map's two selection corners; cells are tested against it in map
            // coordinates, offsets included.
            SOLDENIA_Rect selRect = new SOLDENIA_Rect(proj.Map.SelPointA, proj.Map.SelPointB);

			for (gy = 0; gy < heightCells; gy++) { //Grid display rows
				celY = (gy * tileH) << 3;
				for (gx = 0; gx < widthCells; gx++) { //Grid Display columns
					celX = (gx * tileW) << 3;

                    // A GetCell result of -1 counts as no cell and is drawn as grid.
                    cellNr = proj.Map.GetCell(cellOffX+gx, cellOffY+gy);
					if (cellNr != -1) {

                        // A cell draws bright only when its map position lies in [Y, Y + Height)
                        // and [X, X + Width) of the selection; every char in that cell shares the
                        // choice.
                        if (brightSel && (cellOffY + gy) >= selRect.Y && (cellOffY + gy) < (selRect.Y + selRect.Height)) {
                            if ((cellOffX + gx) >= selRect.X && (cellOffX + gx) < (selRect.X + selRect.Width)) {
                                palette = paletteOn;
                            } else {
                                palette = paletteOff;
                            }
                        } else {
                            palette = paletteOff;
                        }

						//************** DRAW CHARS IN CELL *****************
						for (tly = 0; tly < tileH; tly++) { //Tile char rows
							// yline and xline are the pixel corner of this char: the cell's corner
							// plus 8 pixels per char row or column within the tile.
							yline = ((gy * tileH) << 3) + (tly << 3);
							for (tlx = 0; tlx < tileW; tlx++) { //Tile char columns
								xline = ((gx * tileW) << 3) + (tlx << 3);
								if(proj.Tiles != null) {
									chrNr = (int)proj.Tiles.Items[cellNr].GetCell(tlx, tly);
								} else {
									chrNr = cellNr; //In this case, cellNr is really charNr
								}
                                // Char numbers past the char list draw as char 0.
                                if(chrNr >= charsTotal) { chrNr = 0; }

								//Always check for material
								mtl = proj.Chars.Items[chrNr].Material;

								//In "Per tile" coloring method, this should be consistent for the whole tile
                                if (proj.Settings.ColouringMethod == ColouringMethods.PerImage) {
									colr[3] = proj.Settings.Colr_Chr;
								} else if (proj.Settings.ColouringMethod == ColouringMethods.PerTile && proj.Tiles != null) {
									// PerTile uses the colour of the tile in this cell; without
									// tiles the chain falls through to pen 3 = 0.
									colr[3] = proj.Tiles.Items[cellNr].Colour;
								} else if (proj.Settings.ColouringMethod == ColouringMethods.PerChar) {
									colr[3] = proj.Chars.Items[chrNr].Colour;
								} else {
                                    colr[3] = 0;
                                }

								isMCM = false;
								if (proj.Settings.DisplayMode == DisplayModes.MCM) {
									if (colr[3] > 7) {
										isMCM = true;
										colr[3] = (byte)(colr[3] & 7);
									}
								}

                                if (isMCM) {
									for (py = 0; py < 8; py++) { //char rows
										cp = (yline + py) * img_wid;
										for (px = 0; px < 8; px += 2) { //Char bit-pairs
											cb = xline + px;
                                            pixel = proj.Chars.Items[chrNr].GetPixel(px, py, true);
                                            curColr = (int)palette[colr[pixel]];
											pixelArray[cp + cb] = (int)curColr;
											pixelArray[cp + cb + 1] = (int)curColr;
										}
									}
								} else {
									if (proj.Settings.DisplayMode == DisplayModes.ECM) {
									    int bg = (chrNr & 0b1100_0000) >> 6;
									    switch(bg) {
									        case 0: colr[0] = proj.Settings.Colr_Bg1; break;
									        case 1: colr[0] = proj.Settings.Colr_Bg2Mc1; break;
									        case 2: colr[0] = proj.Settings.Colr_Bg3Mc2; break;
									        case 3: colr[0] = proj.Settings.Colr_Bg4; break;
									    }
                                        chrNr &= 0b0011_1111;

                                    }
									for (py = 0; py < 8; py++) { //char rows
										cp = (yline + py) * img_wid;
										for (px = 0; px < 8; px++) { //Char bit-pairs
											cb = xline + px;
                                            pixel = proj.Chars.Items[chrNr].GetPixel(px, py, false);
                                            pixelArray[cp + cb] = (int)palette[colr[pixel]];
										}
									}
								}
                                if (matVision && (mtl > 0)) {
                                    for (py = 0; py < 5; py++) { //Mat digit rows
                                        // yline already includes this char's row within the tile,
                                        // so only celX plus the char column is added for x.
                                        xline = (yline + py + 1) * img_wid;
                                        for (px = 0; px < 3; px++) {
                                            digData = MatDigits[mtl][py];
                                            if ((digData & (4 >> px)) > 0) {
                                                cb = xline + celX + (tlx << 3) + px + 2;
                                                pixelArray[cb] = (int)COLR_DIGIT;
                                            }
                                        }
                                    }
                                }

							}
						}
						//***************************************************
					} else {

                        //****************** DRAW GREY '?' CHARS ******************		
						for (py = 0; py < (tileH << 3); py++) { //char rows
							yline = (celY + py) * img_wid;
							for (px = 0; px < (tileW << 3); px++) { //Char bit-pairs
								xline = celX + px;
                                pixelArray[yline + xline] = (int)COLR_GRID1;
							}
						}
						//*********************************************************

					}
				}
			}

            // The single copy works because img_wid is both the array row width and the bitmap
            // width.
            Marshal.Copy(pixelArray, 0, bmpdat.Scan0, pixelArrayLen);
			mapExportBitmap.UnlockBits(bmpdat);

			return mapExportBitmap;
		}


	}
}
