/*
 * Holds one colour as luma Y with signed chroma U and V, and converts it to RGB with the common
 * YUV equations R = Y + 1.140V, G = Y - 0.395U - 0.581V, B = Y + 2.032U.
 */
namespace Nordevan
{
	/// <summary>
	/// Description of SOLDENIA_ColourYUV (used to define the 16 C64 colour cell for converting to RGB)
	/// </summary>
	public class SOLDENIA_ColourYUV
	{
		public byte Y;
		public sbyte U;
		public sbyte V;

		public SOLDENIA_ColourYUV( )
		
		   {   Y = 0;   U = V = 0;   }
	

		public SOLDENIA_ColourYUV( byte y, sbyte u, sbyte v )
		   {   Y = y;   U = u;   V = v;   }

		
		public SOLDENIA_ColourYUV Copy( )
		   {   return new SOLDENIA_ColourYUV( Y, U, V );   }

		
		public SOLDENIA_ColourARGB ToColourARGB( )
		{
			int tpR = (int)( Y + (V * 1.14F) );
			int tpG = (int)( Y - (U * 0.395F) - (V * 0.581F) );
			int tpB = (int)( Y + (U * 2.032F) );
			
			// Results are truncated, then clamped to 0..255: Y 200 with V 127 gives R 344, which
			// is stored as 255.
			byte r = (byte)( ( tpR < 0 ) ? 0 : ( tpR > 255 ) ? 255 : tpR );
			byte g = (byte)( ( tpG < 0 ) ? 0 : ( tpG > 255 ) ? 255 : tpG );
			byte b = (byte)( ( tpB < 0 ) ? 0 : ( tpB > 255 ) ? 255 : tpB );

			return new SOLDENIA_ColourARGB( r, g, b );
		}
	}
}
