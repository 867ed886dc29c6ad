/*
 * Holds colour palettes. A YUV palette converts entry by entry into an ARGB palette, and a static
 * class provides preset tables of 16 uint colour values each.
 */
namespace Nordevan
{
	public class SOLDENIA_ColourPaletteYUV
	{
		// Internally, CGA graphics use YUV/YIQ colour picking.
		// So you need to create a user friendly ARGB system.

		public SOLDENIA_ColourYUV[] Items;

		public SOLDENIA_ColourPaletteYUV(int quantity)
		{
			// quantity is clamped to 1-256, so 0 becomes 1 and 300 becomes 256.
			quantity = quantity < 1 ? 1 : quantity > 256 ? 256 : quantity;
			int i;
			if ((this.Items = new SOLDENIA_ColourYUV[quantity]) != null)
			{
				for (i = 0; i < this.Items.Length; i++)
				{
					// Every entry starts as YUV (0, 0, 0).
					this.Items[i] = new SOLDENIA_ColourYUV(0x00, 0x00, 0x00);
				}
			}
		}

		// YUV to RGBA...
		public SOLDENIA_ColourPaletteARGB ToColourPaletteARGB()
		{
			if (this.Items == null)
				return null;

			int i;
			SOLDENIA_ColourPaletteARGB pal;

			// The ARGB palette is built with the same length, and each entry is converted by its
			// own ToColourARGB.
			if ((pal = new SOLDENIA_ColourPaletteARGB(this.Items.Length)) != null)
			{
				for (i = 0; i < pal.Items.Length; i++)
				{
					pal.Items[i] = this.Items[i].ToColourARGB();
				}
			}
			return pal;
		}

	}


	// static class for making new colour palettes.
	public static class SOLDENIA_ColourPalettePresetsARGB
	{
		/// <summary>
		/// Each preset holds 16 uint entries, one per colour index 0-15, and each is exposed as a
		/// public static array field.
		/// </summary>
		public static uint[] Default = new uint[]
		{
			0xff000000,
			0xffffffff,

			0xff924a40,
			0xff84c5cc,
			0xff9351b6,
			0xff72b14b,
			0xff483aaa,
			0xffd5df7c,
			0xff99692d,
			0xff675200,
			0xffc18178,
			0xff606060,
			0xff8a8a8a,
			0xffb3ec91,
			0xff867ade,
			0xffb3b3b3,
		};

		public static uint[] Pepto = new uint[]
		{
			0xff000000,
			0xffffffff,

			0xff68372b,
			0xff70a4b2,
			0xff6f3d86,
			0xff588d43,
			0xff352879,
			0xffb8c76f,
			0xff6f4f25,
			0xff433900,
			0xff9a6759,
			0xff444444,
			0xff6c6c6c,
			0xff9ad284,
			0xff6c5eb5,
			0xff959595,
		};

		public static uint[] Colodore = new uint[]
		{
			0xff000000,
			0xffffffff,

			0xff813338,
			0xff75cec8,
			0xff8e3c97,
			0xff56ac4d,
			0xff2e2c9b,
			0xffedf171,
			0xff8e5029,
			0xff553800,
			0xffc46c71,
			0xff4a4a4a,
			0xff7b7b7b,
			0xffa9ff9f,
			0xff706deb,
			0xffb2b2b2,
		};

		/// <summary>
		/// JamPal follows the same 16-entry layout as the presets above, with its own values.
		/// </summary>
		public static uint[] JamPal = new uint[]
		{
			0xff000000,
			0xffffffff,

			0xff7d202c,
			0xff4fb3a5,
			0xff84258c,
			0xff339840,
			0xff2a1b9d,
			0xffbfd04a,
			0xff7f410d,
			0xff4c2e00,
			0xffb44f5c,
			0xff3c3c3c,
			0xff646464,
			0xff7ce587,
			0xff6351db,
			0xff939393,
		};
	}
}
