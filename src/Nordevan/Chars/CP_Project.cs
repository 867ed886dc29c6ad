/*
 * Holds one project's character set, optional tile set, map, settings, undo recorder and
 * key-to-character table, and converts the project between layouts. Without tiles, map cells index
 * characters directly; with tiles, map cells index tiles and tile cells index characters, so
 * CorrectDataMax checks different bounds in each case. Detile and Retile replace the map and tile
 * set and then call NewDataLoaded, which checks bounds, resets selectors and restarts undo
 * history. Decompress and SwitchColourMethod instead rebuild the characters while keeping the tile
 * set.
 */
using System;
using Nordevan;
namespace Nordevan.Chars
{
	/// <summary>
	/// Focal point for all project data: characters, tiles, map and settings.
	/// </summary>
	public class CP_Project
	{
		#region public definitions
		/// <summary>
		/// Retile checks against TileMaxCount; CanDecompress and Decompress check against
		/// CharImageMaxCount.
		/// </summary>
		public const int CharImageMaxCount= 500000;
		public const int TileMaxCount= 65536;
		public const int TileMaxWidth= 10;
		public const int TileMaxHeight= 10;
		public const int MapMaxWidth= 8192;
		public const int MapMaxHeight= 8192;
		
		public CP_CharImageArray Chars;
		public CP_TileArray Tiles;
		public SOLDENIA_Map Map;
		public CP_ProjectSettings Settings;
		public string FilePath;
		public CP_UndoRecorder UndoRecorder;
		public KeyCharMap KeyMap;
		public byte[] AsciiConversionTable;

		/// <summary>
		/// This class only sets these request flags: the constructor clears all four, and
		/// NewDataLoaded and SetKeyMap raise Rqst_UpdateAllForms.
		/// </summary>
		public bool Rqst_UpdateMainForm;
		public bool Rqst_UpdateAllForms;
		public bool Rqst_ShowChildForms;
		public bool Rqst_RegenChildForms;
		#endregion

		#region constructor and initialisation methods
		
		public CP_Project( int charQuantity, int tileQuantity,
		                   int tileWidth, int tileHeight,
		                   int mapWidth, int mapHeight )
		{
			FilePath = "Untitled";

			this.Chars = new CP_CharImageArray( charQuantity );
			Map = new SOLDENIA_Map( mapWidth, mapHeight );
			// No tile set is made when tileQuantity is 0 or when the tiles would be 1x1 (both
			// sides below 2); a 1x4 tile still counts as tiled.
			if ( tileQuantity == 0 || ( tileWidth < 2 && tileHeight < 2 ) )
				Tiles = null;
			else
				Tiles = new CP_TileArray( tileQuantity, tileWidth, tileHeight );
			Settings = new CP_ProjectSettings( );
			
			// SetKeyMap(None) leaves AsciiConversionTable null, so the branch below sets
			// SpaceValue to 0.
			SetKeyMap( KeyCharMap.None );
			if ( Map != null )
			{
				if ( AsciiConversionTable != null )
					Map.SpaceValue = AsciiConversionTable[(int)' '];
				else
					Map.SpaceValue = 0;
			}
			
			Rqst_UpdateMainForm = false;
			Rqst_UpdateAllForms = false;
			Rqst_ShowChildForms = false;
			Rqst_RegenChildForms = false;

			// Add runs once on the new recorder, like the Empty-then-Add sequence in
			// NewDataLoaded.
			UndoRecorder = new CP_UndoRecorder( this );
			if ( UndoRecorder != null )
				UndoRecorder.Add( );
		}
		
		
		/// <summary>
		/// Performs general level housekeeping after new data has been loaded/created.
		/// This includes switching to index 1 not zero (if there are enough items), clearing selection etc.
		/// </summary>
		public void NewDataLoaded( )
		{
			CorrectDataMax( );

			if ( this.Chars != null )
			{
				// Index 1 is chosen when at least two items exist, so with 256 characters Cs, Ca
				// and Cb all become 1; with a single item they are 0.
				if ( this.Chars.Count > 1 )
					this.Chars.Cs = this.Chars.Ca = this.Chars.Cb = 1;
				else
					this.Chars.Cs = this.Chars.Ca = this.Chars.Cb = 0;
			}

			if ( Tiles != null )
			{
				if ( Tiles.Count > 1 )
					Tiles.Cs = Tiles.Ca = Tiles.Cb = 1;
				else
					Tiles.Cs = Tiles.Ca = Tiles.Cb = 0;				
			}
			
			if ( Map != null )
				Map.ResetSelectors( );

			Settings.ActiveColour = CP_CharImage.DefaultColour;

			if ( UndoRecorder != null )
			{
				// The history is emptied and restarted with a single Add, as in the constructor.
				UndoRecorder.Empty( );
				UndoRecorder.Add( );
			}
			
			Rqst_UpdateAllForms = true;
		}

		/// <summary>
		/// Each table is checked against the highest index of what it refers to. Tiles are checked
		/// against the last character and the map against the last tile; with no tiles, the map is
		/// checked against the last character. Returns true if any check reports a change, and
		/// expects Chars to be non-null.
		/// </summary>
		public bool CorrectDataMax( )
		{
			bool changed = false;

			if ( Tiles != null )
			{
				if ( Tiles.CorrectDataMax( this.Chars.Count - 1 ) == true )
					changed = true;
				if ( Map != null )
					if ( this.Map.CorrectDataMax( Tiles.Count - 1 ) == true )
						changed = true;					
			}
			else
			{
				if ( Map != null )
					if ( this.Map.CorrectDataMax( this.Chars.Count - 1 ) == true )
						changed = true;
			}
			
			return changed;
		}
		
		#endregion
		
		#region colouring
		
		/// <summary>
		/// Returns false and changes nothing when there are no characters, the method is already in
		/// use, or PerTile is requested without tiles. With recolour false only the setting
		/// changes. Moves to Global and any move made in ECM display mode also change only the
		/// setting.
		/// </summary>
		public bool SwitchColourMethod( ColouringMethods newMethod, bool recolour )
		{
			if ( this.Chars == null )
				return false;
			if ( newMethod == this.Settings.ColouringMethod )
				return false;
			if ( this.Tiles == null && newMethod == ColouringMethods.PerTile )
				return false;
			
			int charCount = Chars.Count;
			int tileCount = ( Tiles != null ) ? Tiles.Count : 0;
			int tileArea = ( Tiles != null ) ? Tiles.Area : 0;
			
			if ( recolour == true )
			{
				int i;
				
				// Coming from Global, every tile or character takes the single global colour
				// Colr_Chr.
				if ( Settings.ColouringMethod == ColouringMethods.Global && newMethod == ColouringMethods.PerTile && Tiles != null )
					for ( i = 0;  i < tileCount;  i ++ )
						Tiles.Items[i].Colour = Settings.Colr_Chr;
				
				if ( Settings.ColouringMethod == ColouringMethods.Global && newMethod == ColouringMethods.PerChar )
					for ( i = 0;  i < charCount;  i ++ )						
						Chars.Items[i].Colour = Settings.Colr_Chr;
				
				if ( Settings.ColouringMethod == ColouringMethods.PerTile && newMethod == ColouringMethods.PerChar && Tiles != null && Settings.DisplayMode != DisplayModes.ECM )
				{
					// Decompress gives each tile its own run of characters, so a character can
					// take its tile's colour without touching other tiles. Duplicates are merged
					// afterwards, under the new method, so that their colours are compared. Too
					// many tile cells for the character limit leave the project as it is.
					if ( this.Decompress( ) == false )
						return false;
					
					// After Decompress, tile i owns characters i * tileArea up to i * tileArea +
					// tileArea - 1; with 2x2 tiles, tile 3 owns characters 12-15.
					for ( i = 0;  i < tileCount;  i ++ )
						for ( int a = 0;  a < tileArea;  a ++ )
							Chars.Items[i * tileArea + a].Colour = Tiles.Items[i].Colour;
					
					Settings.ColouringMethod = newMethod;
					CP_ProjectPowerTools.Chars_SafeRemoveDuplicates( this );
				}				
				
				if ( Settings.ColouringMethod == ColouringMethods.PerChar && newMethod == ColouringMethods.PerTile && Tiles != null && Settings.DisplayMode != DisplayModes.ECM )
				{
					this.Decompress( );
					
					for ( i = 0;  i < tileCount;  i ++ )
					{
						// Each tile's colour becomes the dominant colour of its characters, as
						// GetDominantCharColour decides for the current settings.
						CP_XTile clipboard = CP_XTileTransport.Fetch( this, i );
						byte dominantColour = clipboard.GetDominantCharColour( Settings );
						Tiles.Items[i].Colour = dominantColour;						
					}

					// Duplicates are merged while ColouringMethod still reads PerChar; the setting
					// changes only after this block.
					CP_ProjectPowerTools.Chars_SafeRemoveDuplicates( this );
				}
			}
			
			Settings.ColouringMethod = newMethod;
			
			// Under PerTile the working colour follows the selected tile Cs.
			if ( newMethod == ColouringMethods.PerTile && Tiles != null )
				Settings.Colr_Chr = Tiles.Items[Tiles.Cs].Colour;

			return true;
		}
		#endregion
		
		#region tiling
		
		/// <summary>
		/// Convert from 'tiled' mode to single characters.
		/// </summary>
		public bool Detile( )
		{
			// Per-tile colouring is first switched to per-character with recolouring, and a
			// failure there leaves the project unchanged. Each map cell is then replaced by its
			// tile's block of character indices, so a 40x25 map of 2x2 tiles becomes an 80x50 map.
			// The tile set is then dropped.
			if ( Tiles == null )
				return false;

			if ( Settings.ColouringMethod == ColouringMethods.PerTile )
				if ( SwitchColourMethod( ColouringMethods.PerChar, true ) == false )
					return false;
			
			int tileWidth, tileHeight;
			tileWidth = Tiles.Width;
			tileHeight = Tiles.Height;

			int mapWidth, mapHeight;
			SOLDENIA_Map newMap;
			mapWidth = this.Map.Width;
			mapHeight = this.Map.Height;

			int naturalWidth, naturalHeight;
			uint tileNumber;
			naturalWidth = mapWidth * tileWidth;
			naturalHeight = mapHeight * tileHeight;

			int x, y, e, f, g, h;
			
			newMap = new SOLDENIA_Map( naturalWidth, naturalHeight );
	
			naturalWidth = newMap.Width;
			naturalHeight = newMap.Height;
			
			for ( y = 0;  y < mapHeight;  ++ y )
				for ( x = 0;  x < mapWidth;  ++ x )
				{
					// Map.Data and tile cells are both indexed [row, column].
					tileNumber = Map.Data[y, x];
					g = x * tileWidth;
					h = y * tileHeight;
					for ( f = 0;  f < tileHeight;  ++ f )
						for ( e = 0;  e < tileWidth;  ++ e )
							newMap.SetCell( g + e, h + f, Tiles.Items[tileNumber].Data[f, e] );
				}
			
			Map = newMap;
			Tiles = null;
			NewDataLoaded( );
			
			return true;
		}
		
		/// <summary>
		/// Convert from single character mode to tiled.
		/// </summary>
		public bool Retile( int tileWidth, int tileHeight )
		{
			// Works only when the project has no tiles, and rejects sizes below 1 and the 1x1
			// case. The map size is divided down and leftover columns and rows are dropped: an
			// 81x50 map with 2x2 tiles gives a 40x25 map of 1000 tiles and loses column 80. Every
			// block becomes its own tile, numbered row by row, and repeats are not merged.
			if ( this.Tiles != null )
				return false;
			if ( tileWidth < 1 || tileHeight < 1 )
				return false;
			if ( tileWidth * tileHeight == 1 )
				return false;
			
			int mapWidth, mapHeight, tileCount;
	
			mapWidth = this.Map.Width;
			mapHeight = this.Map.Height;
			mapWidth /= tileWidth;
			mapHeight /= tileHeight;
			tileCount = ( mapWidth * mapHeight );
			
			if ( tileCount > CP_Project.TileMaxCount )
				return false;

			Tiles = new CP_TileArray( tileCount, tileWidth, tileHeight );
			
			int mapX, mapY;
			int x, y;
			int i;
			
			for ( mapY = 0;  mapY < mapHeight;  ++ mapY )
				for ( mapX = 0;  mapX < mapWidth;  ++ mapX )
				{
					i = ( mapY * mapWidth ) + mapX;
					for ( y = 0;  y < tileHeight;  ++ y )
						for ( x = 0;  x < tileWidth;  ++ x )
							Tiles.Items[i].Data[y, x] = this.Map.Data[ mapY * tileHeight + y, mapX * tileWidth + x ];
				}
			
			// The new map is made at block size and SequentializeData is called on it; the tiles
			// above were filled in the same row-by-row block order.
			this.Map = new SOLDENIA_Map( mapWidth, mapHeight );
			Map.SequentializeData( );
			NewDataLoaded( );

			return true;
		}
		#endregion
		
		#region compress and decompress
		public bool CanDecompress( )
		{
			if ( Tiles == null )
				return false;
			
			// Each tile cell becomes its own character, so 1000 tiles of 4x4 need 16000 characters
			// against the 500000 limit.
			if ( Tiles.Count * Tiles.Width * Tiles.Height > CharImageMaxCount )
				return false;
			
			return true;
		}
		
		/// <summary>
		/// Characters are handled first and tiles second, each in the order listed. Every step is
		/// optional except ResetUnusedColours, which runs whenever characters exist and is told
		/// whether the display mode is MCM.
		/// </summary>
		public void Compress( CP_CompressorSettings compSettings )
		{
			if ( this.Chars != null )
			{
				this.Chars.ResetUnusedColours( Settings.DisplayMode == DisplayModes.MCM );
				
				if ( compSettings.RemoveDupeChars == true )
					CP_ProjectPowerTools.Chars_SafeRemoveDuplicates( this );

				if ( compSettings.RemoveUnusedChars == true )
					CP_ProjectPowerTools.Chars_SafeRemoveUnused( this );

				if ( compSettings.SortCharsByMaterialAsc == true )
					CP_ProjectPowerTools.Chars_SafeSortByMaterial( this );

				if ( compSettings.SortCharsByColourAsc == true )
					CP_ProjectPowerTools.Chars_SafeSortByColour( this );				
			}
			
			if ( Tiles != null )
			{
				if ( compSettings.RemoveDupeTiles == true )
					CP_ProjectPowerTools.Tiles_SafeRemoveDuplicates( this );
				
				if ( compSettings.RemoveUnusedTiles == true )
					CP_ProjectPowerTools.Tiles_SafeRemoveUnused( this );

				if ( compSettings.SortTilesByColourAsc == true )
					CP_ProjectPowerTools.Tiles_SafeSortByColour( this );
			}
		}
		
		/// <summary>
		/// Gives every tile cell its own copy of the character it referenced, laid out tile by
		/// tile: tile n, column x, row y goes to n * area + y * width + x. With 2x2 tiles, cell
		/// (1,0) of tile 2 becomes character 9. Characters that no tile used are dropped,
		/// SequentializeData is then called on the tiles, and the map, which refers to tiles, is
		/// not touched.
		/// </summary>
		public bool Decompress( )
		{
			if ( Tiles == null )
				return false;
			
			int tileQuantity;
			int tileWidth, tileHeight, tileArea;
			
			tileQuantity = Tiles.Count;
			tileWidth = Tiles.Width;
			tileHeight = Tiles.Height;
			tileArea = tileWidth * tileHeight;

			if ( tileQuantity * tileWidth * tileHeight > CP_Project.CharImageMaxCount )
				return false;

			int n, x, y, i;
			uint tileIndex;
			
			CP_CharImageArray newChars = new CP_CharImageArray( tileQuantity * tileArea );
						
			for ( n = 0;  n < tileQuantity;  n ++ )
				for ( y = 0;  y < tileHeight;  y ++ )
					for ( x = 0;  x < tileWidth;  x ++ )
					{
						i = y * tileWidth + x;
						
						tileIndex = Tiles.Items[n].Data[y, x];
						// Copy followed by PasteOver carries rows, colour and material into the
						// new character.
						CP_CharImage newChar = this.Chars.Items[tileIndex].Copy();
						newChars.Items[ n * tileArea + i ].PasteOver( newChar );
					}

			this.Chars = newChars;
			
			Tiles.SequentializeData( );

			return true;
		}
		#endregion

		#region special internal character codes (size 128 conversion table)
		/// <summary>
		/// Selects the key-to-character conversion table and applies its space character.
		/// </summary>
		public bool SetKeyMap( KeyCharMap keyMap )
		{
			// Negative values are rejected. Values that match no case below are stored as the key
			// map but leave the table null.
			if ( keyMap < 0 ) 
				return false;

			KeyMap = keyMap;

			switch ( KeyMap )
			{
				case KeyCharMap.None:
					AsciiConversionTable = null;
					break;
				case KeyCharMap.Subscii_x96:
					AsciiConversionTable = CP_AsciiConversionTables.ConvTable_Subscii_x96;
					break;
				case KeyCharMap.Subscii_x64:
					AsciiConversionTable = CP_AsciiConversionTables.ConvTable_Subscii_x64;
					break;
				case KeyCharMap.Subscii_x48:
					AsciiConversionTable = CP_AsciiConversionTables.ConvTable_Subscii_x48;
					break;
				case KeyCharMap.Subscii_x37:
					AsciiConversionTable = CP_AsciiConversionTables.ConvTable_Subscii_x37;
					break;
				case KeyCharMap.Ascii_x95:
					AsciiConversionTable = CP_AsciiConversionTables.ConvTable_Ascii_x95;
					break;
				case KeyCharMap.PetsciiShifted_x91:
					AsciiConversionTable = CP_AsciiConversionTables.ConvTable_PetsciiShifted_x91;
					break;
				case KeyCharMap.PetsciiUnshifted_x62:
					AsciiConversionTable = CP_AsciiConversionTables.ConvTable_PetsciiUnshifted_x62;
					break;
				case KeyCharMap.C64RomMixed_x91:
					AsciiConversionTable = CP_AsciiConversionTables.ConvTable_C64RomMixed_x91;
					break;
				case KeyCharMap.C64RomUpper_x64:
					AsciiConversionTable = CP_AsciiConversionTables.ConvTable_C64RomUpper_x64;
					break;
				default:
					AsciiConversionTable = null;
					break;
			}
			
			//use the table's space character for the space item and the map's space value
			if ( KeyMap != KeyCharMap.None && AsciiConversionTable != null )
			{
				// The space character is the table entry at index 32. It goes to the tile set if
				// there is one, otherwise to the characters. With None this block is skipped and
				// the earlier space values stay.
				if ( Tiles != null )
					Tiles.SpaceItem = AsciiConversionTable[(int)' '];
				else
					Chars.SpaceItem = AsciiConversionTable[(int)' '];
				
				if ( Map != null )
					Map.SpaceValue = AsciiConversionTable[(int)' '];

				Rqst_UpdateAllForms = true;
			}
			
			return true;
		}
		#endregion
	}
}
