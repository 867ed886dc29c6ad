namespace Nordevan.Chars
{
	/// <summary>
	/// Colour usage of a hybrid image array: for each colour 0-15, how many images contain it.
	/// Data[i,0] is the colour, Data[i,1] its count.
	/// </summary>
	public class CP_HybridColourStats
	{
		#region

		public int[,] Data;

		#endregion

		#region constructor

		public CP_HybridColourStats()
		{
			Data = new int[16, 2];
			Reset();
		}

		#endregion

		#region other

		/// <summary>
		/// Every colour back in its own row with a count of 0.
		/// </summary>
		private void Reset()
		{
			for (int i = 0; i < 16; i++)
			{
				Data[i, 0] = i;
				Data[i, 1] = 0;
			}
		}


		/// <summary>
		/// Counts the images that contain each colour; mode 0 takes all images, 1 the MC4 ones
		/// and 2 the HR2 ones, filtered as CountMC4 and CountHR2 do.
		/// </summary>
		private void Create(CP_HybridImageArray hybrids, int mode)
		{
			Reset();
			for (int n = 0; n < hybrids.Count; n++)
			{
				CP_HybridImage img = hybrids.Items[n];
				if (mode == 1 && !(img.IsWidePixel() && img.CountColours() == 4)) { continue; }
				if (mode == 2 && !(!img.IsWidePixel() && img.CountColours() == 2)) { continue; }
				for (int i = 0; i < 16; i++)
				{
					if (img.ContainsColour((byte)i)) { Data[i, 1]++; }
				}
			}
		}

		public void Create_All(CP_HybridImageArray hybrids) { Create(hybrids, 0); }

		public void Create_MC4(CP_HybridImageArray hybrids) { Create(hybrids, 1); }

		public void Create_HR2(CP_HybridImageArray hybrids) { Create(hybrids, 2); }


		/// <summary>
		/// Stable sort by count, highest first; ties keep their order.
		/// </summary>
		public void SortByCountHighToLow()
		{
			for (int i = 1; i < 16; i++)
			{
				int c = Data[i, 0];
				int k = Data[i, 1];
				int j = i - 1;
				while (j >= 0 && Data[j, 1] < k)
				{
					Data[j + 1, 0] = Data[j, 0];
					Data[j + 1, 1] = Data[j, 1];
					j--;
				}
				Data[j + 1, 0] = c;
				Data[j + 1, 1] = k;
			}
		}


		public int CountUsed()
		{
			int result = 0;
			for (int i = 0; i < 16; i++)
			{
				if (Data[i, 1] > 0) { result++; }
			}
			return result;
		}


		/// <summary>
		/// How many rows share the highest count; 0 when nothing is counted.
		/// </summary>
		public int CountWinners()
		{
			int max = 0;
			int result = 0;
			for (int i = 0; i < 16; i++)
			{
				if (Data[i, 1] > max) { max = Data[i, 1]; result = 0; }
				if (Data[i, 1] == max) { result++; }
			}
			return (max == 0) ? 0 : result;
		}

		#endregion
	}
}
