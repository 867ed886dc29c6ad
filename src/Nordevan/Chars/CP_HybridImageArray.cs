//
// A 1-dimensional array of the custom CP_HybridImage object (above for old apps)
//


namespace Nordevan.Chars
{
	/// <summary>
	/// Holds a fixed number of same-sized hybrid char images, created up front; Count equals the
	/// quantity passed in, clamped to at least 1.
	/// </summary>
	public class CP_HybridImageArray
	{
		#region

		public CP_HybridImage[] Items;
		private int count = 0;
		public int Count { get { return count; } }
		public int MapWidth;
		public int MapHeight;
		#endregion

		#region constructor

		/// <summary>
		/// Quantity, width and height below 1 are raised to 1, so Items is never empty and every
		/// image has at least one pixel.
		/// </summary>
		public CP_HybridImageArray(int quantity, int width, int height)
		{
			// check
			if (quantity < 1) { quantity = 1; }
			if (width < 1) { width = 1; }
			if (height < 1) { height = 1; }

			// create
			Items = new CP_HybridImage[quantity];
			for (int n = 0; n < quantity; n++)
			{
				Items[n] = new CP_HybridImage(width, height);
			}
			count = quantity;

			// re-initialize
			MapWidth = MapHeight = 0;
		}

		#endregion

		#region other

		/// <summary>
		/// True as soon as any image uses more than two colours, regardless of pixel width.
		/// </summary>
		public bool ContainsMC()
		{
			for (int n = 0; n < count; n++)
			{
				if (Items[n].CountColours() > 2) { return true; }
			}
			return false;
		}


		/// <summary>
		/// Counts only narrow-pixel images with exactly two colours; wide-pixel images never
		/// qualify even with two colours.
		/// </summary>
		public bool ContainsHR2()
		{
			for (int n = 0; n < count; n++)
			{
				if (!Items[n].IsWidePixel())
				{
					if (Items[n].CountColours() == 2) { return true; }
				}
			}
			return false;
		}


		public int CountHR2()
		{
			int result = 0;
			for (int n = 0; n < count; n++)
			{
				if (!Items[n].IsWidePixel())
				{
					if (Items[n].CountColours() == 2) { result++; }
				}
			}
			return result;
		}


		/// <summary>
		/// Only wide-pixel images with exactly four colours are counted.
		/// </summary>
		public int CountMC4()
		{
			int result = 0;
			for (int n = 0; n < count; n++)
			{
				if (Items[n].IsWidePixel())
				{
					if (Items[n].CountColours() == 4) { result++; }
				}
			}
			return result;
		}


		/// <summary>
		/// Rewrites every image's Data in place from palette indexes to cell values (0-1 hires, 0-3
		/// multicolour), so it must run only once per image.
		/// </summary>
		public void ToFourColour(bool mcMode, byte ci_bgr, byte ci_mc1, byte ci_mc2, SOLDENIA_ColourPaletteARGB palette)
		{
			int n; int x; int y;
			int ni;

			// MC or HR? This controls how we convert from 99-colours to 4.
			if (mcMode == true)
			{
				for (n = 0; n < count; n++)
				{
					// does it contain any colours other than: 0, ci_bgr, ci_mc1 and ci_mc2?
					// (or can we get away with using MCM?)
					// bg-colour is always added as common between colour sets
					// if any of the set will have one of the 'big' colours (8 to 99), it has to be MCM
					bool setToMCM;
					// More than two colours, or wide pixels, force multicolour; a narrow
					// two-colour image can stay hires and keep full resolution.
					if (Items[n].CountColours() > 2) { setToMCM = true; }
					else if (Items[n].IsWidePixel()) { setToMCM = true; }
					else { setToMCM = false; }

					if (setToMCM == true)
					{
						// MCM char
						Items[n].MulticolourMode = true;
						Items[n].Colour = 13;  // (unimportant detail used only to put the char in the right place in a tileset)
						for (y = 0; y < Items[n].Height; y++)
						{
							for (x = 0; x < Items[n].Width; x++)
							{
								if (Items[n].Data[y, x] == ci_bgr) { ni = 0; }                    // bg-colour
								else if (Items[n].Data[y, x] == ci_mc1) { ni = 1; }               // MC1
								else if (Items[n].Data[y, x] == ci_mc2) { ni = 2; }               // MC2
								else
								{
									// Every colour other than the three shared ones maps to value
									// 3, so with several such colours the last one scanned sets
									// Colour.
									ni = 3;                                                      // equiv. 'big' colour in the palette
									if (Items[n].Data[y, x] < 8)    // small colour
									{
										Items[n].MulticolourMode = true;
										// Colours below 8 become 8 plus the index, e.g. colour 3
										// gives Colour 11.
										Items[n].Colour = (byte)(8 + Items[n].Data[y, x]);
									}
									else    // big colour (find closest except this time don't allow to be one of the smalls)
									{
										Items[n].MulticolourMode = true;
										// The nearest match is searched only among entries from 8
										// up; the result is offset by 8 back into full-palette
										// numbering.
										SOLDENIA_ColourPaletteARGB palette2 = palette.Copy(8);      // ignores first 8 colours
										Items[n].Colour = (byte)(8 + palette2.FindClosestColour(palette.Items[Items[n].Data[y, x]].GetValue()));
									}
								}
								Items[n].Data[y, x] = (byte)ni;
							}
						}
					}
					else
					{
						// HR char
						Items[n].MulticolourMode = false;
						Items[n].Colour = 5;      // (unimportant detail used only to put the char in the right place in a tileset)
						for (y = 0; y < Items[n].Height; y++)
						{
							for (x = 0; x < Items[n].Width; x++)
							{
								if (Items[n].Data[y, x] == ci_bgr) { ni = 0; }                    // bg-colour
								else
								{
									ni = 1;                                                      // FG pixel
									Items[n].MulticolourMode = false;
									// Hires colour is limited to the low three bits, so e.g.
									// colour 10 gives 2; the last non-background pixel wins.
									Items[n].Colour = (byte)(Items[n].Data[y, x] & 7);
								}
								Items[n].Data[y, x] = (byte)ni;
							}
						}
					}
				}
			}
			else // HR
			{
				for (n = 0; n < count; n++)
				{
					Items[n].MulticolourMode = false;
					Items[n].Colour = 5;     // (unimportant detail used only to put the char in the right place in a tileset)
					for (y = 0; y < Items[n].Height; y++)
					{
						for (x = 0; x < Items[n].Width; x++)
						{
							if (Items[n].Data[y, x] == ci_bgr) { ni = 0; }                    // bg-colour
							else
							{
								ni = 1;                                                      // FG pixel
								Items[n].MulticolourMode = false;
								Items[n].Colour = Items[n].Data[y, x];
							}
							Items[n].Data[y, x] = (byte)ni;
						}
					}
				}
			}
		}

		#endregion
	}
}
