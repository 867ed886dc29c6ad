//
// A class to store all the data from a copy operation, either the entire project or just part of it
// Includes an option to create versions of this class that employ disk space (using a bunch of temp files) rather than main memory
//

using System;
using System.IO;
using System.Text;

namespace Nordevan.Chars
{
	/// <summary>
	/// Temp files use fixed names in the user's temp folder, so all instances share and overwrite
	/// the same files.
	/// </summary>
	public class CP_CopyStore
	{
		public CP_CharImageArray  Chars;
		public CP_TileArray  Tiles;
		public SOLDENIA_Map  TileRegion;
		public CP_XTileArray  XTiles;
		public CP_XTile  XTileRegion;
		public SOLDENIA_Map  MapRegion;

		private string TempFileFullPathChars = "CpChars.tmp";
		private string TempFileFullPathTiles = "CpTiles.tmp";
		private string TempFileFullPathMap = "CpMapArea.tmp";

		public CP_CopyStore()
		{
			TempFileFullPathChars = System.IO.Path.Combine( System.IO.Path.GetTempPath(), TempFileFullPathChars );
			TempFileFullPathTiles = System.IO.Path.Combine( System.IO.Path.GetTempPath(), TempFileFullPathTiles );
			TempFileFullPathMap = System.IO.Path.Combine( System.IO.Path.GetTempPath(), TempFileFullPathMap );
		}


		public void  DeleteTempFiles()
		{
			System.IO.File.Delete( TempFileFullPathChars );
			System.IO.File.Delete( TempFileFullPathTiles );
			System.IO.File.Delete( TempFileFullPathMap );
		}


		/// <summary>
		/// Sums last-write times of whichever files exist; a change shows the store was rewritten,
		/// and 0 means no files.
		/// </summary>
		public long  GetTempFilesTimeHash()
		{
			long  result;
			DateTime  dt;
			
			result = 0;
			
			if(  System.IO.File.Exists( TempFileFullPathChars )  ) {
				dt = System.IO.File.GetLastWriteTime( TempFileFullPathChars );
				result += dt.ToBinary();
			}

			if(  System.IO.File.Exists( TempFileFullPathTiles )  ) {
				dt = System.IO.File.GetLastWriteTime( TempFileFullPathTiles );
				result += dt.ToBinary();
			}

			if(  System.IO.File.Exists( TempFileFullPathMap )  ) {
				dt = System.IO.File.GetLastWriteTime( TempFileFullPathMap );
				result += dt.ToBinary();
			}

			return result;
		}


		/// <summary>
		/// Each char takes 9 bytes: 8 image bytes then its attribute byte, with no header.
		/// </summary>
		public bool  SaveCharsToTempFile()
		{
			int  count;
			int  n, x;
			FileStream  handle;

			// safety checks
			if (this.Chars == null) {  return false;  }

			try  {  handle = File.Create( TempFileFullPathChars );  }
			catch  {  return false;  }

			try
			{
				count = this.Chars.Count;

				handle.Seek(0, SeekOrigin.Begin);

				// save each char's image then AB
				for (n = 0; n < count; n++)
				{
					for (x = 0; x < 8; x++)
					{
						handle.WriteByte( this.Chars.Items[n].Data[x] );
					}
					handle.WriteByte( this.Chars.Items[n].GetAttributeByte() );
				}
			}
			finally
			{
				handle.Close();
			}

			return true;  // success
		}


		public int  LoadCharsFromTempFile()
		{
			int  count;
			int  n, x;
			FileStream  handle;

			try  {  handle = File.OpenRead( TempFileFullPathChars );  }
			catch  {  return 0;  }

			handle.Seek(0, SeekOrigin.Begin);

			// Count comes from file length alone; a trailing partial record is ignored, and an
			// empty file returns 0 and leaves Chars unchanged.
			count = (int) handle.Length / (8 + 1);

			if (count > 0)
			{
				// create chars
				this.Chars = new CP_CharImageArray( count );

				// load and store each char's image then AB
				for (n = 0; n < count; n++)
				{
					for (x = 0; x < 8; x++)
					{
						this.Chars.Items[n].Data[x] = (byte) handle.ReadByte();
					}
					this.Chars.Items[n].SetAttributeByte( (byte) handle.ReadByte() );
				}
			}

			handle.Close();

			return count;
		}


		public bool  SaveTilesToTempFile()
		{
			int  n, x, y;
			int  count;
			int  width;
			int  height;
			int  data;
			byte[]  ca;
			FileStream  handle;

			// safety checks
			if (XTiles == null) {  return false;  }

			try  {  handle = File.Create( TempFileFullPathTiles );  }
			catch  {  return false;  }

			try
			{
				handle.Seek(0, SeekOrigin.Begin);

				// count
				count = XTiles.Count;
				width = XTiles.Width;
				height = XTiles.Height;
				// Header is count as 16-bit little-endian, then width and height as one byte each, so
				// dimensions above 255 are truncated.
				handle.WriteByte(  (byte) ( count &0x00FF )  );
				handle.WriteByte(  (byte) ( (count&0xFF00) >> 8 )  );
				handle.WriteByte(  (byte) width  );
				handle.WriteByte(  (byte) height  );

				for (n = 0; n < count; n++)
				{
					// save xtile (chars, attribute)
					for (y = 0; y < height; y++)
					{
						for (x = 0; x < width; x++)
						{
							for (data = 0; data < 8; data++)
							{
								handle.WriteByte(  XTiles.Items[n].Images[y, x].Data[data]  );
							}
							handle.WriteByte(  XTiles.Items[n].Images[y, x].GetAttributeByte()  );
						}
					}
					// colour
					handle.WriteByte(  XTiles.Items[n].Colour  );
					// tag
					handle.WriteByte(  XTiles.Items[n].Tag  );
					// name
					ca = System.Text.Encoding.Default.GetBytes( XTiles.Items[n].Name );
					// The name is encoded as the loader decodes it, at most 32 bytes, followed by a
					// zero terminator.
					for (y = 0; y < ca.Length && y < 32; y++)
					{
						handle.WriteByte( ca[y] );
					}
					handle.WriteByte( 0 );
				}
			}
			finally
			{
				handle.Close();
			}

			return true;  // success
		}


		public bool  LoadTilesFromTempFile()
		{
			int  n, x, y;
			int  count;
			int  width;
			int  height;
			byte  data;
			byte[]  ba;
			FileStream  handle;

			try  {  handle = File.OpenRead( TempFileFullPathTiles );  }
			catch  {  return false;  }

			handle.Seek(0, SeekOrigin.Begin);

			// An empty file fails, but a zero count still returns true with XTiles unchanged.
			if (handle.Length == 0)
			{
				handle.Close();
				return false;
			}

			// count
			count = (byte) handle.ReadByte();
			count += ( (byte) handle.ReadByte() ) << 8;
			width = (byte) handle.ReadByte();
			height = (byte) handle.ReadByte();

			if (count > 0)
			{
				// create tiles
				XTiles = new CP_XTileArray( count, width, height );

				for (n = 0; n < count; n++)
				{
					// load xtile (chars, attribute)
					for (y = 0; y < height; y++)
					{
						for (x = 0; x < width; x++)
						{
							for (data = 0; data < 8; data++)
							{
								XTiles.Items[n].Images[y, x].Data[data] = (byte) handle.ReadByte();
							}
							XTiles.Items[n].Images[y, x].SetAttributeByte(  (byte) handle.ReadByte()  );
						}
					}
					// colour
					XTiles.Items[n].Colour = (byte)( handle.ReadByte() );
					// tag
					XTiles.Items[n].Tag = (byte)( handle.ReadByte() );
					// name
					// read up to the terminator, or at most 33 bytes which is far beyond the max name length
					// then convert from byte-array to string and trim the padding spaces
					ba = new byte[ 33 ];
					// Prefilled with spaces so the trailing padding is removed by Trim after
					// decoding.
					for (x = 0; x < ba.Length; x++)
					{
						ba[x] = 32;      // 32 == space
					}
					x = 0;
					do {
						data = (byte) handle.ReadByte();
						if (data != 0)
						{
							ba[x] = data;     // put the byte into the array
							data = 255;
						}
						x++;
					} while ( ( data != 0 )  &&  ( x < 33 ) );
					// ba may now contain real name padded with spaces to the right
					// create a string out of it and trim spaces
					XTiles.Items[n].Name = System.Text.Encoding.Default.GetString( ba ).Trim();
				}
			}

			handle.Close();

			return true;  // success
		}


		public bool  SaveMapToTempFile()
		{
			int  x, y;
			int  width;
			int  height;
			FileStream  handle;

			// safety checks
			if (MapRegion == null) {  return false;  }

			try  {  handle = File.Create( TempFileFullPathMap );  }
			catch  {  return false;  }

			try
			{
				handle.Seek(0, SeekOrigin.Begin);

				width = MapRegion.Width;
				height = MapRegion.Height;
				// Width and height are 16-bit little-endian, and each cell keeps only its low 16 bits.
				handle.WriteByte(  (byte) ( width & 0x00FF )  );
				handle.WriteByte(  (byte) ( (width & 0xFF00) >> 8 )  );
				handle.WriteByte(  (byte) ( height & 0x00FF )  );
				handle.WriteByte(  (byte) ( (height & 0xFF00) >> 8 )  );
				for (y = 0; y < height; y++)
				{
					for (x = 0; x < width; x++)
					{
						handle.WriteByte(   (byte)(  MapRegion.Data[y, x] & 0x00FF  )   );
						handle.WriteByte(   (byte)(  (MapRegion.Data[y, x] & 0xFF00) >> 8  )   );
					}
				}
			}
			finally
			{
				handle.Close();
			}

			return true;  // success
		}


		public bool  LoadMapFromTempFile()
		{
			int  x, y;
			int  width;
			int  height;
			FileStream  handle;

			try  {  handle = File.OpenRead( TempFileFullPathMap );  }
			catch  {  return false;  }

			handle.Seek(0, SeekOrigin.Begin);

			// Only an empty file is rejected; a short file yields -1 bytes that corrupt the sizes
			// or cells.
			if (handle.Length == 0)
			{
				handle.Close();
				return false;
			}

			width = handle.ReadByte();
			width += handle.ReadByte() << 8;
			height = handle.ReadByte();
			height += handle.ReadByte() << 8;

			// create map
			MapRegion = new SOLDENIA_Map( width, height );

			for (y = 0; y < height; y++)
			{
				for (x = 0; x < width; x++)
				{
					MapRegion.Data[y, x] = (uint) handle.ReadByte();
					MapRegion.Data[y, x] += (uint) handle.ReadByte() << 8;
				}
			}


			handle.Close();

			return true;  // success
		}
	}
}
