/*
 * Stores one 8x8 character as eight row bytes, with bit 7 as the leftmost pixel, plus a 4-bit
 * colour and a 4-bit material that pack into one attribute byte. The same bytes can be read as
 * eight one-bit pixels or as four two-bit pixel pairs, and each pixel method takes an mcMode flag
 * to choose which. Pixel values pass in and out as 0..3, and hires reads return only 0 or 3. The
 * CP_HybridImage constructor can leave Data null; most methods check for this first and then
 * return false, null or 0xff. Paired methods pull rows or bits in from a neighbouring image while
 * moving this one.
 */
namespace Nordevan.Chars
{
	/// <summary>
	/// Contains the data for a single 8x8 character image. The pixels can be
	/// read as hires single colour (1 bit per pixel) or as multi-colour
	/// (2 bits per pixel at half the horizontal resolution).
	///
	/// The image also holds a colour (0..15) and a material (0..15). Both are
	/// packed into one attribute byte: the colour in the low nybble and the
	/// material in the high nybble.
	/// Bit 3 of the colour marks the image as multi-colour.
	/// </summary>
	public class CP_CharImage
	{
		#region public declarations

		/// <summary>
		/// Reset gives these values to a new or reset image, and CP_Project.NewDataLoaded uses
		/// DefaultColour as the active colour. Value 3 has bit 3 clear, so a reset image is not
		/// multi-colour.
		/// </summary>
		public const byte DefaultColour = 3;
		public const byte DefaultMaterial = 0;

		#endregion

		#region private init

		/// <summary> Contains the raw 8x8 pixel data, one byte per row </summary>
		public byte[] Data;
		
		/// <summary> Colour 0..15 of the image </summary>
		byte colour;
		
		/// <summary> Lower 4-bits (0..15) represent the material type </summary>
		byte material;

		#endregion

		#region properties

		/// <summary>
		/// Both properties keep only the low four bits on read and on write, so assigning 18 stores
		/// 2. The mask on read also covers values written straight into the fields, as the
		/// CP_HybridImage constructor does.
		/// </summary>
		public byte Colour
		{
			get { return (byte)(colour & 15); }
			set { colour = (byte)(value & 15); }
		}
		
		public byte Material
		{
			get { return (byte)(material & 15); }
			set { material = (byte)(value & 15); }
		}

		#endregion
		
		#region constructors
		
		/// <summary>
		/// Default constructor.
		/// Use this to create an entirely blank image with a cleared pixel bitmap.
		/// </summary>
		public CP_CharImage( )
		{
			// Reset clears the new rows and sets the default colour and material.
			Data = new byte[8];
			
			Reset();
		}
		
		/// <summary>
		/// Factory from 'CP_HybridImage'.
		/// Use this to convert from a hybrid sized 8x8 image to a native character image.
		/// </summary>
		public CP_CharImage( CP_HybridImage hybrid )
		{
			// Any other size leaves Data null, so the object exists but most methods return false,
			// null or 0xff; colour and material stay 0.
			if ( hybrid.Width != 8 || hybrid.Height != 8 )
				{   Data = null;   return;   }

			Data = new byte[8];
			int x, y;

			if ( hybrid.MulticolourMode == true )
			{
				// Only even columns are read, and pairs are packed leftmost first: x = 0, 2, 4, 6
				// shift by 6, 4, 2, 0, so bits 7-6 hold column 0.
				for ( y = 0;  y < 8;  y ++ )
					for ( x = 0;  x < 8;  x += 2 )
						Data[y] |= (byte)( ( hybrid.Data[y, x] & 3 ) << ( (6) - ( x & 6 ) ) );
			}
			else
			{
				// One bit per column with column 0 in bit 7; only the low bit of each hybrid value
				// is used.
				for ( y = 0;  y < 8;  y ++ )
					for ( x = 0;  x < 8;  x ++ )
						Data[y] |= (byte)( ( hybrid.Data[y, x] & 1 ) << ( (7) - ( x & 7 ) ) );				
			}
			
			// Assigned unmasked; the Colour getter and GetAttributeByte both reduce it to four
			// bits.
			colour = hybrid.Colour;
			material = 0;
		}
		
		#endregion
		
		#region maintenance methods
		
		/// <summary>
		/// Unlike Clear, this also restores the default colour and material.
		/// </summary>
		public bool Reset( )
		{
			if ( Data == null )
				return false;
			
			for ( int y = 0;  y < 8;  y ++ )
				Data[y] = 0;

			colour = DefaultColour;
			material = DefaultMaterial;
			
			return true;
		}

		/// <summary>
		/// Colour 11 and material 2 pack to 0x2B, and SetAttributeByte(0x2B) gives them back.
		/// </summary>
		public void SetAttributeByte( byte value )
		{
			colour = (byte)( value & 0x0f );
			material = (byte)( ( value & 0xf0 ) >> 4 );
		}

		public byte GetAttributeByte( )
		{
			return (byte)( ( material << 4) + ( colour & 0x0f ) );
		}
		
		public bool Clear( )
		{
			if ( Data == null )
				return false;
			
			for ( int y = 0;  y < 8;  y ++ )
					Data[y] = 0;
			
			return true;
		}

		/// <summary>
		/// Builds the new image through the default constructor, then copies the rows and the raw
		/// colour and material fields. Returns null when this image has no data.
		/// </summary>
		public CP_CharImage Copy()
		{
			if ( Data == null )
				return null;
			
			int y;

			CP_CharImage newImg = new CP_CharImage();		
			for ( y = 0;  y < 8;  y ++ )
				newImg.Data[y] = Data[y];
			newImg.colour = colour;
			newImg.material = material;

			return newImg;
		}

		/// <summary>
		/// Overwrites this image's rows, colour and material with those of image and leaves image
		/// unchanged. Fails if either side has no data.
		/// </summary>
		public bool PasteOver( CP_CharImage image )
		{
			if ( Data == null || image == null )
				return false;			
			if ( image.Data == null )
				return false;

			int y;

			for ( y = 0;  y < 8;  y ++ )
				Data[y] = image.Data[y];
			colour = image.colour;
			material = image.material;

			return true;
		}

		#endregion

		#region cell operations

		/// <summary>
		/// Returns 0..3, or 0xff when data is missing or a coordinate is outside 0..7. In
		/// multi-colour mode x is rounded down to its pair (x &amp; 6), so x = 5 reads bits 3-2. In
		/// hires mode a set bit is multiplied by 3, so hires pixels read as 0 or 3.
		/// </summary>
		public byte GetPixel( int x, int y, bool mcMode )
		{
			if ( this.Data == null )
				return 0xff;				
			if ( x < 0 || x > 7 || y < 0 || y > 7 )
				return 0xff;				

			byte result;
			byte bitmask;

			result = Data[y];

			if ( mcMode == true )
			{
				bitmask = (byte)( 0xc0 >> ( x & 6 ) );
				result = (byte)( ( result & bitmask ) >> ( (6) - ( x & 6 ) ) );
			}
			else
			{
				bitmask = (byte)( 0x80 >> ( x & 0x07 ) );
				result = (byte)( result & bitmask );
				result = (byte)( result >> ( (7) - ( x & 7 ) ) );
				result = (byte)( (int)result * 3 );
			}
			
			return result;
		}

		/// <summary>
		/// Values 1 and 2 exist only as pixel pairs, so they force multi-colour mode even when
		/// mcMode is false. Example: x = 5 with value 2 clears mask 0x0C and ORs in 2 &lt;&lt; 2 =
		/// 0x08. In hires mode any nonzero value, 3 included, sets the single bit.
		/// </summary>
		public bool SetPixel( int x, int y, byte pixelColour, bool mcMode )
		{
			if ( this.Data == null )
				return false;
			if ( x < 0 || x > 7 || y < 0 || y > 7 )
				return false;
			if ( pixelColour > 3 )
				return false;
			
			if ( pixelColour == 1 || pixelColour == 2 )
				mcMode = true;

			if ( mcMode == true )
			{
				byte bitmask;
				
				bitmask = (byte)( 0xc0 >> ( x & 6 ) );
				Data[y] &= (byte)( 255 - bitmask );
				if ( pixelColour != 0 )
					Data[y] |= (byte)( pixelColour << ( (6) - ( x & 6 ) ) );
			}
			else
			{
				byte bitmask;
				
				bitmask = (byte)( 0x80 >> ( x & 0x07 ) );

				if ( pixelColour == 0 )
					Data[y] &= (byte)( 255 - bitmask );				
				else
					Data[y] |= bitmask;				
			}
			
			return true;
		}

		/// <summary>
		/// Recursive four-way fill that stops at the edges and at pixels not equal to colourTarget.
		/// Target and new colour must differ, so a filled pixel never matches again and the
		/// recursion ends within 64 cells. Horizontal steps are 2 in multi-colour mode so that
		/// neighbours are whole pairs. Returns true only if the start pixel was filled.
		/// </summary>
		public bool FloodFill( int x, int y, byte colourTarget, byte colourNew, bool mcMode )
		{
			if ( this.Data == null )
				return false;
			if ( x < 0 || x > 7 || y < 0 || y > 7 )
				return false;
			if ( colourTarget > 3 || colourNew > 3 )
				return false;
			if ( colourTarget == colourNew )
				return false;
			
			if ( colourNew == 1 || colourNew == 2 )
				mcMode = true;

			// In hires mode GetPixel reports 0 or 3, so only those target values can match there.
			if ( GetPixel( x, y, mcMode ) != colourTarget )
				return false;
			
			SetPixel( x, y, colourNew, mcMode );

			int mod;

			if ( mcMode == true )
				mod = 2;
			else
				mod = 1;
			
			FloodFill( x - mod, y, colourTarget, colourNew, mcMode );
			FloodFill( x + mod, y, colourTarget, colourNew, mcMode );
			FloodFill( x, y - 1, colourTarget, colourNew, mcMode );
			FloodFill( x, y + 1, colourTarget, colourNew, mcMode );
			
			return true;
		}

		/// <summary>
		/// Rotates the rows upward, and row 0 wraps round to row 7.
		/// </summary>
		public bool ScrollUp( )
		{
			if ( this.Data == null )
				return false;
			
			int y;
			byte tportData;
			
			tportData = this.Data[0];

			for ( y = 0;  y < 7;  y ++ )
				this.Data[y] = this.Data[y + 1];

			this.Data[7] = tportData;
						
			return true;
		}

		/// <summary>
		/// Row 7 wraps to row 0. The loop copies from the bottom up so that each row is read before
		/// it is overwritten.
		/// </summary>
		public bool ScrollDown( )
		{
			if ( this.Data == null )
				return false;
			
			int y;
			byte tportData;
			
			tportData = this.Data[7];

			for ( y = 0;  y < 7;  y ++ )
				this.Data[7 - y] = this.Data[7 - y - 1];

			this.Data[0] = tportData;
						
			return true;
		}
		
		/// <summary>
		/// Rotates each row left by one pixel, which is two bits in multi-colour mode; bits leaving
		/// the left edge come back on the right. In hires mode 0xC1 becomes 0x83.
		/// </summary>
		public bool ScrollLeft( bool mcMode )
		{
			if ( this.Data == null )
				return false;
			
			int y;
			byte tportData;
			
			if ( mcMode == true )
			{
				for ( y = 0;  y < 8;  y ++ )
				{
					tportData = (byte)( ( Data[y] & 0xc0 ) >> 6 );
					Data[y] <<= 2;
					Data[y] |= tportData;			
				}
			}
			else
			{
				for ( y = 0;  y < 8;  y ++ )
				{
					tportData = (byte)( ( Data[y] & 0x80 ) >> 7 );
					Data[y] <<= 1;
					Data[y] |= tportData;			
				}
			}
						
			return true;
		}
		
		/// <summary>
		/// Mirror of ScrollLeft: the low bits wrap round to the top, so multi-colour 0x03 becomes
		/// 0xC0.
		/// </summary>
		public bool ScrollRight( bool mcMode )
		{
			if ( this.Data == null )
				return false;
			
			int y;
			byte tportData;
			
			if ( mcMode == true )
			{
				for ( y = 0;  y < 8;  y ++ )
				{
					tportData = (byte)( ( Data[y] & 0x03 ) << 6 );
					Data[y] >>= 2;
					Data[y] |= tportData;			
				}
			}
			else
			{
				for ( y = 0;  y < 8;  y ++ )
				{
					tportData = (byte)( ( Data[y] & 0x01 ) << 7 );
					Data[y] >>= 1;
					Data[y] |= tportData;			
				}
			}
						
			return true;
		}

		/// <summary>
		/// Mirrors each row horizontally and reads from a copy of the rows. In hires mode bit x
		/// moves to bit 7 - x. In multi-colour mode whole pairs move and keep their value, so 0x1B
		/// (pairs 0,1,2,3) becomes 0xE4 (3,2,1,0).
		/// </summary>
		public bool FlipLR( bool mcMode )
		{
			int x, y;
			byte tportData;
			byte srcPixel;
			byte[] oldImage = new byte[8];

			if ( Data == null )
				return false;

			for ( y = 0;  y < 8;  y ++ )
				oldImage[y] = Data[y];
			
			if ( mcMode == true )
			{
				for ( y = 0;  y < 8;  y ++ )
				{
					tportData = 0;

					for ( x = 0;  x < 8;  x += 2 )
					{
						srcPixel = (byte)( oldImage[y] & ( 0x03 << x ) );

						if ( ( srcPixel >> x ) == 1 )
						   tportData += (byte)( 0x40 >> x );
							
						if ( ( srcPixel >> x ) == 2 )
						   tportData += (byte)( 0x80 >> x );			

						if ( ( srcPixel >> x ) == 3 )
						   tportData += (byte)( 0xc0 >> x );														
					}
					
					Data[y] = tportData;
				}
			}
			else
			{
				for ( y = 0;  y < 8;  y ++ )
				{
					tportData = 0;

					for ( x = 0;  x < 8;  x ++ )
					{
						srcPixel = (byte)( oldImage[y] & ( 0x01 << x ) );

						if ( srcPixel != 0 )
						    tportData += (byte)( 0x80 >> x );						
					}
					
					Data[y] = tportData;
				}
			}

			return true;
		}
		
		/// <summary>
		/// Reverses the row order through a temporary array.
		/// </summary>
		public bool FlipTB( )
		{
			int y;
			byte[] oldImage = new byte[8];

			if ( Data == null )
				return false;
			for ( y = 0;  y < 8;  y ++ )
				oldImage[7 - y] = Data[y];
			for ( y = 0;  y < 8;  y ++ )
				Data[y] = oldImage[y];

			return true;
		}

		/// <summary>
		/// Keeps the left half of each row and mirrors it into the right half, which makes the row
		/// symmetric. Hires 0xE0 becomes 0xE7. In multi-colour mode the two left pairs are mirrored
		/// as pairs, so 0x1B keeps 0x10 and becomes 0x14.
		/// </summary>
		public bool ReflectLR( bool mcMode )
		{
			if ( this.Data == null )
				return false;

			int y;
			byte tportData;
			
			if ( mcMode == true )
			{
				for ( y = 0;  y < 8;  y ++ )
				{
					tportData = (byte)( Data[y] & 0xf0 );
					tportData += (byte)( ( tportData & 0xc0 ) >> 6 );
					tportData += (byte)( ( tportData & 0x30 ) >> 2 );
					Data[y] = tportData;
				}
			}
			else
			{
				for ( y = 0;  y < 8;  y ++ )
				{
					tportData = (byte)( Data[y] & 0xf0 );
					tportData += (byte)( ( tportData & 0x80 ) >> 7 );
					tportData += (byte)( ( tportData & 0x40 ) >> 5 );
					tportData += (byte)( ( tportData & 0x20 ) >> 3 );
					tportData += (byte)( ( tportData & 0x10 ) >> 1 );
					Data[y] = tportData;
				}
			}
			
			return true;
		}

		/// <summary>
		/// Copies rows 0-3 onto rows 7-4 in reverse order, so the top half is mirrored downward and
		/// the old bottom half is lost.
		/// </summary>
		public bool ReflectTB( )
		{						
			if ( this.Data == null )
				return false;

			int y;

			for ( y = 0;  y < 4;  y ++ )
				Data[7 - y] = Data[y];

			return true;
		}

		/// <summary>
		/// Works on single bits only and has no multi-colour variant. Anticlockwise, the pixel at
		/// column x, row y moves to column y, row 7 - x; clockwise it moves to column 7 - y, row x.
		/// The result is built in a separate zeroed array because every source row feeds every
		/// target row; += acts as OR here because each target bit is set at most once.
		/// </summary>
		public bool Rotate90( bool antiClockwise )
		{
			int x, y;
			byte[] oldImage = new byte[8];
			
			if ( Data == null )
				return false;
			
			for ( y = 0;  y < 8;  y ++ )
				oldImage[y] = 0;

			for ( y = 0;  y < 8;  y ++ )
			{
				for ( x = 0;  x < 8;  x ++ )
				{
					if ( antiClockwise == true )
					{
						if ( (Data[y] & ( 0x80 >> x ) ) != 0 )
						   oldImage[7 - x] += (byte)( 0x80 >> y );							
					}
					else
					{
						if ( (Data[y] & ( 0x80 >> x ) ) != 0 )
						   oldImage[x] += (byte)( 0x01 << y );										
					}
				}
			}
						
			for ( y = 0;  y < 8;  y ++ )
				Data[y] = oldImage[y];
			
			return true;
		}

		/// <summary>
		/// Flipping every bit also swaps multi-colour values 0 with 3 and 1 with 2.
		/// </summary>
		public bool Negative( )
		{
			if ( Data == null )
				return false;

	        int y;
			
			for ( y = 0;  y < 8;  y ++ )
				Data[y] ^= 0xff;

			return true;
		}
		
		#endregion
		
		#region paired-cell operations
		
		/// <summary>
		/// Treats this image and partner as a 16-row strip with this image on top, and keeps rows
		/// quantity..quantity+7; a null partner feeds blank rows. With quantity 3, rows 5-7 become
		/// partner rows 0-2. Only this image's rows change, and quantity must be 0..7.
		/// </summary>
		public bool PairScrollUp( CP_CharImage partner, int quantity )
		{
			if ( Data == null )
				return false;
			if ( quantity < 0 || quantity > 7 )
				return false;

			int y;
			byte[] pairImage = new byte[16];

			for ( y = 0;  y < 8;  y ++ )
			{
				pairImage[y] = this.Data[y];
       
				if ( partner != null )
					pairImage[8 + y] = partner.Data[y];
				else
					pairImage[8 + y] = 0;
			}
			
			for ( y = 0;  y < 8;  y ++ )
				this.Data[y] = pairImage[y + quantity];
			
			return true;
		}
		
		/// <summary>
		/// Here the partner sits above this image, and rows from 8 - quantity onward are kept. With
		/// quantity 3, rows 0-2 become partner rows 5-7 and the old rows 0-4 move to 3-7.
		/// </summary>
		public bool PairScrollDown( CP_CharImage partner, int quantity )
		{
			if ( Data == null )
				return false;
			if ( quantity < 0 || quantity > 7 )
				return false;

			int y;
			byte[] pairImage = new byte[16];

			for ( y = 0;  y < 8;  y ++ )
			{
				pairImage[8 + y] = this.Data[y];
       
				if ( partner != null )
					pairImage[y] = partner.Data[y];
				else
					pairImage[y] = 0;
			}
			
			for ( y = 0;  y < 8;  y ++ )
				this.Data[y] = pairImage[8 + y - quantity];
			
			return true;
		}

		/// <summary>
		/// Joins each row with the partner's row on its right into 16 bits, shifts left by quantity
		/// bits and keeps the high byte. Example: 0x81 with partner 0xC0 and quantity 1 gives
		/// 0x81C0 &lt;&lt; 1, kept as 0x0380 in a ushort, so the row becomes 0x03. quantity counts
		/// bits, so one multi-colour pair is two bits.
		/// </summary>
		public bool PairScrollLeft( CP_CharImage partner, int quantity )
		{
			if ( Data == null )
				return false;
			if ( quantity < 0 || quantity > 7 )
				return false;

			int y;
			ushort tport;
			
			for ( y = 0;  y < 8;  y ++ )
			{
				tport = (ushort)( this.Data[y] << 8 );

				if ( partner != null )
					tport += partner.Data[y];
				
				tport <<= quantity;
				Data[y] = (byte)( ( tport & 0xff00 ) >> 8 );
			}
			
			return true;
		}
		
		/// <summary>
		/// The partner's row is placed in the high byte, on the left. After the right shift the low
		/// byte is kept, so partner 0x01 with this row 0x80 shifted by 1 gives 0xC0.
		/// </summary>
		public bool PairScrollRight( CP_CharImage partner, int quantity )
		{
			if ( Data == null )
				return false;
			if ( quantity < 0 || quantity > 7 )
				return false;

			int y;
			ushort tport;

			for ( y = 0;  y < 8;  y ++ )
			{
				tport = this.Data[y];

				if ( partner != null )
					tport += (ushort)( partner.Data[y] << 8 );

				tport >>= quantity;
				this.Data[y] = (byte)( tport & 0xff );
			}

			return true;
		}

		#endregion
		
		#region shape analysis

		/// <summary>
		/// Test if an image is multi-colour by
		/// considering the state of bit3 in the colour byte.
		/// </summary>
		public bool IsMulticolour( )
		{
			// Colour 11 has bit 3 set and counts as multi-colour; DefaultColour 3 does not.
			return ( ( this.Colour & 8 ) != 0 );
		}
		
		/// <summary>
		/// Test if an image is completely empty.
		/// </summary>
		public bool IsClear( )
		{
			if ( Data == null )
				return false;
			
			for ( int y = 0;  y < 8;  y ++ )
				if ( Data[y] != 0 )
					return false;
			
			return true;
		}
		
		/// <summary>
		/// Test if an image uses its own colour: any pixel of value 3 in
		/// multi-colour mode, or any set pixel otherwise.
		/// </summary>
		public bool UsingNativeColour( bool mcMode )
		{
			// Multi-colour mode looks for any pair whose value is 3; hires mode counts any set
			// pixel.
			if ( mcMode == true )
			{
				int x;
				
				for ( int y = 0;  y < 8;  y ++ )
					for ( x = 0;  x < 8;  x += 2 )
						if ( ( Data[y] & ( 3 << x ) ) == ( 3 << x ) )
						   return true;
			}
			else
			{
				if ( ! this.IsClear() )
					return true;
			}

			return false;
		}
		
		#endregion
		
		#region colour re-composition
		
		/// <summary>
		/// Go through the bitmap and exchange two multi-colour pixel values.
		/// </summary>
		public bool SwapMulticolours( byte c1, byte c2 )
		{
			// Both values are masked to 0..3 first, so a request to swap 5 and 1 becomes 1 and 1
			// and is rejected.
			if ( Data == null )
				return false;
			
			c1 = (byte)( c1 & 3 );
			c2 = (byte)( c2 & 3 );

			if ( c1 == c2 )
				return false;

			int x, y;
			byte src;
			byte bitmask;
			byte antimask;

			for ( y = 0;  y < 8;  y ++ )
			{
				src = Data[y];
				
				// Pair index x counts from the right, so x = 0 is bits 1-0. The if/else changes
				// each pair at most once. Swapping 1 and 3 turns 0x1B (pairs 00 01 10 11) into
				// 0x39 (00 11 10 01).
				for ( x = 0;  x < 4;  x ++ )
				{
					bitmask = (byte)( ( 3 ) << ( x * 2 ) );
					antimask = (byte)( bitmask ^ 0xff );

					if ( ( ( src & bitmask ) >> ( x * 2 ) ) == c1 )
					{
						src &= antimask;
						src += (byte)( c2 << ( x * 2 ) );
						Data[y] = src;
					}
					else if ( ( ( src & bitmask ) >> ( x * 2 ) ) == c2 )
					{
						src &= antimask;
						src += (byte)( c1 << ( x * 2 ) );
						Data[y] = src;
					}
				}
			}
			
			return true;
		}

		#endregion
	}
}
