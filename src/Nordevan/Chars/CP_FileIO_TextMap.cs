/*
 * Writes a map's cell grid as assembler-style text: a header comment, a label, then `.byte` lines
 * of $-prefixed hex values in row-major order. There are three layouts: one low byte per cell;
 * separate low-byte and high-byte tables; or a low-byte table plus a table that packs bits 8-11 of
 * two cells into each byte. Each method returns false and writes nothing if the writer, the map or
 * its Data is null.
 */
using System.IO;

// Used to write out TILE MAP DATA.

// The Loading routines are located in the GUI code...
// This is because they are independent of this data, but
// NOT asynchronous from the Windows.Forms...

namespace Nordevan.Chars
{
	public static class CP_FileIO_TextMap
	{
		/// <summary>
		/// This is the number of values per `.byte` line. Breaks follow the flat cell index, so one
		/// line can span two map rows.
		/// </summary>
		private const int BytesPerLine = 16;

		public static bool WriteMapData8(StreamWriter sw, SOLDENIA_Map map)
		{
			if (sw == null)
				return false;
			if (map == null)
				return false;

			if (map.Data == null)
				return false;

			sw.Write("\r\n\r\n");
			sw.Write("\r\n; MAP DATA...");
			// Argument {2} appears twice, first in decimal and then in hex, so an Area of 256
			// prints as 256 ($100).
			sw.Write("\r\n; {0}x{1} ({2}) cells, 8 bits per cell, total size is {2} (${2:x}) bytes.", map.Width, map.Height, map.Area);
			sw.Write("\r\n\r\nmap_data");

			sw.Write("\r\n");

			int i, j;
			for (j = 0; j < map.Height; j++)
			{
				for (i = 0; i < map.Width; i++)
				{
					int p = (j * map.Width) + i;
					// p is the row-major cell index. For example, a 20x2 map (Area 40) gives lines
					// of 16, 16 and 8 values.
					if (p % BytesPerLine == 0)
						sw.Write("\r\n.byte ");

					// The 16th value of a line and the final cell (p equal to Area - 1) get no
					// trailing comma.
					if (p % BytesPerLine == (BytesPerLine - 1) || p == (map.Area - 1))
						sw.Write("${0:x2}", map.Data[j, i] & 0xff);
					else
						sw.Write("${0:x2},", map.Data[j, i] & 0xff);
				}
			}

			sw.Write("\r\n\r\n");
			return true;
		}

		public static bool WriteMapData16Split(StreamWriter sw, SOLDENIA_Map map)
		{
			if (sw == null)
				return false;
			if (map == null)
				return false;

			if (map.Data == null)
				return false;

			sw.Write("\r\n\r\n");
			sw.Write("\r\n; MAP DATA...");
			sw.Write("\r\n; {0}x{1} ({2}) cells, 16-bits per cell, split...", map.Width, map.Height, map.Area);
			sw.Write("\r\n\r\nmap_data_lo");

			sw.Write("\r\n");
			int i, j, p;
			for (j = 0; j < map.Height; j++)
			{
				for (i = 0; i < map.Width; i++)
				{
					p = (j * map.Width) + i;
					if (p % BytesPerLine == 0)
						sw.Write("\r\n.byte ");

					if (p % BytesPerLine == (BytesPerLine - 1) || p == (map.Area - 1))
						sw.Write("${0:x2}", map.Data[j, i] & 0xff);
					else
						sw.Write("${0:x2},", map.Data[j, i] & 0xff);
				}
			}

			// The high table keeps the same cell order, so entry n here pairs with entry n of
			// map_data_lo.
			sw.Write("\r\n\r\nmap_data_hi");

			sw.Write("\r\n");
			for (j = 0; j < map.Height; j++)
			{
				for (i = 0; i < map.Width; i++)
				{
					p = (j * map.Width) + i;
					if (p % BytesPerLine == 0)
						sw.Write("\r\n.byte ");

					if (p % BytesPerLine == (BytesPerLine - 1) || p == (map.Area - 1))
						sw.Write("${0:x2}", (map.Data[j, i] & 0xff00) >> 8);
					else
						sw.Write("${0:x2},", (map.Data[j, i] & 0xff00) >> 8);
				}
			}

			sw.Write("\r\n\r\n");
			return true;
		}

		public static bool WriteMapData12SplitPacked(StreamWriter sw, SOLDENIA_Map map)
		{
			if (sw == null)
				return false;
			if (map == null)
				return false;

			if (map.Data == null)
				return false;

			sw.Write("\r\n\r\n");
			sw.Write("\r\n; MAP DATA...");
			sw.Write("\r\n; {0}x{1} ({2}) cells, 12-bits per cell, split, high nybbles packed.", map.Width, map.Height, map.Area);
			sw.Write("\r\n\r\nmap_data_lo");

			sw.Write("\r\n");
			int i, j, p;
			for (j = 0; j < map.Height; j++)
			{
				for (i = 0; i < map.Width; i++)
				{
					p = (j * map.Width) + i;
					if (p % BytesPerLine == 0)
						sw.Write("\r\n.byte ");

					if (p % BytesPerLine == (BytesPerLine - 1) || p == (map.Area - 1))
						sw.Write("${0:x2}", map.Data[j, i] & 0xff);
					else
						sw.Write("${0:x2},", map.Data[j, i] & 0xff);
				}
			}

			int pk;
			int pkmax = map.Area / 2;

			if ((map.Area % 2 != 0))
				pkmax++;

			sw.Write("\r\n\r\nmap_data_hi");

			byte ph = 0x00;

			pk = 0;
			sw.Write("\r\n");
			for (j = 0; j < map.Height; j++)
			{
				for (i = 0; i < map.Width; i++)
				{
					p = (j * map.Width) + i;
					// pk counts packed bytes and equals p/2 at even cells, so both tests hold only
					// when p is a multiple of 32, giving 16 packed bytes per line.
					if (pk % BytesPerLine == 0 && p % BytesPerLine == 0)
						sw.Write("\r\n.byte ");

					// An even cell puts its bits 8-11 in the upper nybble and the following odd
					// cell adds its own in the lower one, so cells 0x0312 and 0x0A45 pack to $3a.
					if (p % 2 == 0)
						ph = (byte) ((map.Data[j, i] & 0x0f00) >> 4);
					else
						ph += (byte) ((map.Data[j, i] & 0x0f00) >> 8);

					// A byte is written after each odd cell, or after the last cell when Area is
					// odd, which leaves its lower nybble zero; Area 5 gives 3 bytes.
					if (p % 2 != 0 || p == (map.Area - 1))
					{
						if (pk % BytesPerLine == (BytesPerLine - 1) || p == (map.Area - 1))
							sw.Write("${0:x2}", ph);
						else
							sw.Write("${0:x2},", ph);

						pk++;
					}
				}
			}

			sw.Write("\r\n\r\n");
			return true;
		}
	}
}
