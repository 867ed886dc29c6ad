//
// Load-Save routines for SEUCK's file formats .CHR .MAP .TLS
// Others are handled elsewhere
//

using System.IO;

namespace Nordevan.Chars
{
	public static class CP_FileIO_SEUCK
	{
		public static CP_Project Load(string path)
		{
			int n; int x; int y;
			FileStream handle;

			if (path == null)
			{
				return null;
			}
			
			try  {  handle = File.OpenRead(path);  }
			catch  {  return null;  }
			
			handle.Seek(0, SeekOrigin.Begin);

			// A valid file is exactly 9596 bytes: 2 header + 4096 map + 256 tile colours + 3200
			// tile cells + 2032 char bytes + 10 trailing.
			if (handle.Length != 9596)
			{
				handle.Close();
				return null;  // file wrong size
			}

			// The project shape is fixed to the file layout: 254 chars, 128 tiles of 5x5, and an
			// 8x512 map.
			CP_Project result = new CP_Project(254, 128, 5, 5, 8, 512);
			result.Settings.DisplayMode = DisplayModes.MCM;
			result.Settings.ColouringMethod = ColouringMethods.PerTile;

			handle.ReadByte();  // first two bytes always 0, 66
			handle.ReadByte();

			// extract ordering map (last line first)
			for (y = 0; y < 512; y++)
			{
				for (x = 0; x < 8; x++)
				{
					// Rows are stored bottom-up, so file row 0 lands in map row 511.
					result.Map.Data[511-y, x] = (uint) handle.ReadByte();
				}
			}

			// extract tile palette indexes
			// untagged tiles assumed MC
			for (n = 0; n < 256; n++)
			{
				if (n < 128)
				{
					// Only the low nibble is kept; entries for tiles 128-255 are read just to
					// advance the stream.
					result.Tiles.Items[n].Colour = (byte) ( handle.ReadByte() & 0x0F );
				}
				else
				{
					handle.ReadByte();
				}
			}

			// extract tile char-indexes
			for (n = 0; n < 128; n++)
			{
				for (y = 0; y < 5; y++)
				{
					for (x = 0; x < 5; x++)
					{
						result.Tiles.Items[n].Data[y, x] = (uint) handle.ReadByte();
					}
				}
			}

			// extract char-images
			for (n = 0; n < 254; n++)
			{
				for (x = 0; x < 8; x++)
				{
					result.Chars.Items[n].Data[x] = (byte) handle.ReadByte();
				}
				result.Chars.Items[n].SetAttributeByte(0);  // charset owns this data, not chars
			}

			handle.Close();

			return result;
		}


		public static bool Save(CP_Project proj, string path)
		{
			int n; int x; int y;
			FileStream handle;

			// safety checks - I can't see any reason why you'd save anything in SEUCK's format except a standard ChArPad file, so file size must be maximum, they will only work with 5x5 tiles, MC mode per tile, and always charset chars
			if (path == null) { return false; }

			if (proj == null) { return false; }
			if (proj.Tiles == null) { return false; }
			// Save writes fixed counts with no padding, so any other shape would yield a file of
			// the wrong size.
			if ((proj.Tiles.Count != 128) || (proj.Tiles.Width != 5) || (proj.Tiles.Height != 5)) { return false; }

			if (proj.Settings.ColouringMethod != ColouringMethods.PerTile) { return false; }

			if ((proj.Map.Width != 8 ) || (proj.Map.Height != 512)) { return false; }
		
			if (proj.Chars.Count != 254) { return false; }

			try  {  handle = File.Create(path);  }
			catch  {  return false;  }

			try
			{
				handle.Seek(0, SeekOrigin.Begin);

				// Runs before writing so values fit the single bytes written below.
				proj.CorrectDataMax();

				// first two bytes, 0 then 66, as Load describes them
				handle.WriteByte(0);
				handle.WriteByte(66);

				// save ordering map (last line first)
				for (y = 0; y < 512; y++)
				{
					for (x = 0; x < 8; x++)
					{
						handle.WriteByte( (byte) proj.Map.Data[ 511-y, x ] );
					}
				}

				// save tile palette indexes
				// SEUCK uses all 256 tiles - blanks don't exist, so these tiles have no colour
				for (n = 0; n < 128; n++)
				{
					handle.WriteByte( proj.Tiles.Items[n].Colour );
				}
				for (n = 0; n < 128; n++)
				{
					// Colour bytes for tiles 128-255 are zero so the table stays 256 entries long.
					handle.WriteByte( 0 );
				}

				// save tile char-indexes
				for (n = 0; n < 128; n++)
				{
					for (y = 0; y < 5; y++)
					{
						for (x = 0; x < 5; x++)
						{
							handle.WriteByte( (byte) proj.Tiles.Items[n].Data[y, x] );
						}
					}
				}

				// save char-images
				for (n = 0; n < 254; n++)
				{
					for (x = 0; x < 8; x++)
					{
						handle.WriteByte( proj.Chars.Items[n].Data[x] );
					}
				}

				// save trailing bytes
				handle.WriteByte( 0x3F );
				// One 0x3F and nine 0xFF bytes complete the 9596-byte size that Load checks for.
				for (n = 0; n < 9; n++)
				{
					handle.WriteByte( 0xFF );
				}
			}
			finally
			{
				handle.Close();
			}

			return true;	// success
		}
	}
}
