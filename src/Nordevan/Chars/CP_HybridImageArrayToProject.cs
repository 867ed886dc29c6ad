using System.Windows.Forms;
using System.Drawing.Imaging;

using System;


namespace Nordevan.Chars {

	/// <summary>
	/// Builds a new project from an imported hybrid image array, choosing the shared background and
	/// multicolour colours from colour usage counts.
	/// </summary>
	public class CP_HybridImageArrayToProject {

		private CP_HybridColourStats ColourStatsAll;
		private CP_HybridColourStats ColourStatsMC4;
		private CP_HybridColourStats ColourStatsHR2;


		public CP_HybridImageArrayToProject() {

			
			ColourStatsAll = new CP_HybridColourStats();
			ColourStatsMC4 = new CP_HybridColourStats();
			ColourStatsHR2 = new CP_HybridColourStats();

		}


        
        /// <summary>
        /// Returns null when the input or its items are missing. The chosen colours are written
        /// into hybrids by ToFourColour before the project is built, so the input is modified.
        /// </summary>
        public CP_Project MakeProject(CP_HybridImageArray hybrids, SOLDENIA_ColourPaletteARGB palette) {

            if(hybrids == null || palette == null) { return null; }
            if(hybrids.Items == null) { return null; }

            int i;
			int colsUsed, mc4Used, hr2Used;
			byte colrBg, colrMc1, colrMc2;


			//Decide to show as MCM or not
			bool hasMC = hybrids.ContainsMC();
			bool hasHR = hybrids.ContainsHR2();
			if(hasMC) { mc4Used = hybrids.CountMC4(); } else { mc4Used = 0; }
			if(hasHR) { hr2Used = hybrids.CountHR2(); } else { hr2Used = 0; }
				
			
			//First gather stats for ALL pixels (we may need "used" count later)
			ColourStatsAll.Create_All(hybrids);
			ColourStatsAll.SortByCountHighToLow();

			//Fetch facts
			colsUsed = ColourStatsAll.CountUsed();

			// After sorting, row 0 holds the most used colour, taken as background; with
			// multicolour the next two become Mc1 and Mc2.
			colrBg  = (byte) ColourStatsAll.Data[0,0];
			if(hasMC) {
				colrMc1 = (byte) ColourStatsAll.Data[1,0];
				colrMc2 = (byte) ColourStatsAll.Data[2,0];
			} else {
				colrMc1 = 0;
				colrMc2 = 1;
			}


			bool done;
			bool allGreys = ColourStatsAll.CountWinners() == 1;


			// Multicolour stats are only used when more than one MC4 char exists. Three winners
			// are taken directly as Bg, Mc1 and Mc2.
			if(mc4Used > 1) {
				ColourStatsMC4.Create_MC4(hybrids);
				ColourStatsMC4.SortByCountHighToLow();
				
				if(ColourStatsMC4.CountWinners() == 3) {


					colrBg  = (byte) ColourStatsMC4.Data[0,0];
					colrMc1 = (byte) ColourStatsMC4.Data[1,0];
					colrMc2 = (byte) ColourStatsMC4.Data[2,0];

				} else if (ColourStatsMC4.CountWinners() == 4) {


					// With four winners one colour below 8 is dropped by zeroing its count, so
					// that re-sorting leaves three. Colours 0 and 1 are exempt in the first pass,
					// and when all pixels share one winner, the background is not dropped.
					done = false;
					if(colsUsed >= 4) {

						for(i = 0; i < 4 && !done; i++) {

							if(ColourStatsMC4.Data[i, 0] < 8) { //CONSIDER GREYS
								if(ColourStatsMC4.Data[i, 0] != 0 && ColourStatsMC4.Data[i, 0] != 1) {

                                    if (allGreys && ColourStatsMC4.Data[i, 0] == colrBg) { continue; }
									//It doesn't make sense to include this one
									ColourStatsMC4.Data[i, 1] = 0; //This may make winners == 3 again... try to re-calc
									done = true;
								}
							}
						}



						// Each further pass rebuilds the stats to undo the zeroing of the previous
						// pass before trying a looser rule.
						if(!done) {
							ColourStatsMC4.Create_MC4(hybrids);
							ColourStatsMC4.SortByCountHighToLow();

							for(i = 0; i < 4 && !done; i++) {

								if(ColourStatsMC4.Data[i, 0] < 8) { //CONSIDER GREYS
                                    if (allGreys && ColourStatsMC4.Data[i, 0] == colrBg) { continue; }
									//It doesn't make sense to include this one
									ColourStatsMC4.Data[i, 1] = 0; //This may make winners == 3 again... try to re-calc
									done = true;
                                }
							}
						}


					if(!done) {
					    ColourStatsMC4.Create_MC4(hybrids);
					    ColourStatsMC4.SortByCountHighToLow();
    
					    for(i = 0; i < 4 && !done; i++) {
    
					    	if(ColourStatsMC4.Data[i, 0] < 8) { //CONSIDER GREYS
					    		//It doesn't make sense to include this one
					    		ColourStatsMC4.Data[i, 1] = 0; //This may make winners == 3 again... try to re-calc
					    		done = true;
					    	}
					    }
					}

					} //End of "if colsUsed >= 4"

					//Calculate winners again
					if(done) {
						ColourStatsMC4.SortByCountHighToLow();

						colrBg  = (byte) ColourStatsMC4.Data[0,0];
						colrMc1 = (byte) ColourStatsMC4.Data[1,0];
						colrMc2 = (byte) ColourStatsMC4.Data[2,0];
					}




				} //End of "if win == 4"
			} //End of "if mc4Used > 1"




						



			byte colrHr;
			// If the hi-res chars agree on a single colour it becomes the background. A
			// multicolour slot equal to it takes the old background so no colour is lost.
			if(hasHR && hr2Used > 1) {
				ColourStatsHR2.Create_HR2(hybrids);
				ColourStatsHR2.SortByCountHighToLow();

				if(ColourStatsHR2.CountWinners() == 1) {

					colrHr  = (byte) ColourStatsHR2.Data[0,0];

					//We can mix bg colour with hires color in mc-mode?!?
					if(hasMC) {
						if(colrHr == colrMc1) {
							colrMc1 = colrBg;
						} else if (colrHr == colrMc2) {
							colrMc2 = colrBg;
						}
					}
					colrBg = colrHr;
				}
			}

			



			//Apply colours, rounding colours
			hybrids.ToFourColour(hasMC, colrBg, colrMc1, colrMc2, palette);


			//********* BUILD HYBRID PROJECT *********
			CP_Project p = new CP_Project(hybrids.Count, 0, 1, 1, hybrids.MapWidth, hybrids.MapHeight);
			if (p == null) { return null; }
			
			p.Chars = new CP_CharImageArray(hybrids);

			if(hasMC) {
				p.Settings.DisplayMode = DisplayModes.MCM;
			} else {
				p.Settings.DisplayMode = DisplayModes.HiRes;
			}
			p.Settings.ColouringMethod = ColouringMethods.PerChar;
			p.Settings.Colr_Bg1 = colrBg;
			p.Settings.Colr_Bg2Mc1 = colrMc1;
			p.Settings.Colr_Bg3Mc2 = colrMc2;
			p.Map.SequentializeData();
			
			
			return p;
		}
       
    }
}
