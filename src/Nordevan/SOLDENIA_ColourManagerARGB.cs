/*
 * Derives four palettes from one 16-entry ARGB palette: the normal colours, the same colours
 * brightened by 40, a grey material palette darkened by 40, and a grey one left unadjusted. The
 * constructor builds them from the default preset.
 */
namespace Nordevan
{
	/// <summary>
	/// Builds the normal, bright and material palettes from a 16-colour ARGB palette.
	/// </summary>
	public class SOLDENIA_ColourManagerARGB
	{
		private const int BRIGHTEN_Q = 40;
		private const int DARKEN_Q = -40;

		public SOLDENIA_ColourPaletteARGB PaletteNormal;
		public SOLDENIA_ColourPaletteARGB PaletteNormalBright;
		public SOLDENIA_ColourPaletteARGB PaletteMat;
		public SOLDENIA_ColourPaletteARGB PaletteMatBright;
		

		public SOLDENIA_ColourManagerARGB( )
		{
			MakePalettes( SOLDENIA_ColourPalettePresetsARGB.Default );
		}
		
		
		public bool MakePalettes( uint[] paletteARGB )
		{
			if ( paletteARGB == null )
				return false;
			// Anything other than 16 entries is refused, and the existing palettes are kept.
			if ( paletteARGB.Length != 16 )
				return false;
			
			PaletteNormal = new SOLDENIA_ColourPaletteARGB( paletteARGB, "Normal" );

			PaletteNormalBright = new SOLDENIA_ColourPaletteARGB( paletteARGB, "Normal Bright" );
			PaletteNormalBright.AdjustBrightness( BRIGHTEN_Q, false );

			PaletteMat = new SOLDENIA_ColourPaletteARGB( paletteARGB, "Material" );
			PaletteMat.ToGrey( );
			PaletteMat.AdjustBrightness( DARKEN_Q, false );

			PaletteMatBright = new SOLDENIA_ColourPaletteARGB( paletteARGB, "Material Bright" );
			PaletteMatBright.ToGrey( );
			
			return true;
		}
	}
}
