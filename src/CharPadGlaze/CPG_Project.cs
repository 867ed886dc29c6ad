/*
 * Merges a foreground and a background CharPad project into one layered result: a foreground map,
 * a background map, and four character sets that share one index space. MakeFromCharPadProjects
 * cleans both inputs and gives each background cell its own attributes. It then collects every
 * distinct pair of background cell and left neighbour, and appends one char per pair to each set
 * after the foreground chars, each set built with a different PairScrollRight shift. The
 * background map is rewritten to point at those pair chars. SafeRemoveDuplicateTransitions then
 * merges chars that match in all four sets and renumbers both maps, and SaveBinaries writes the
 * result to files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nordevan;
using Nordevan.Chars;

namespace CharPadGlaze
{
    public class CPG_Project
    {
        /// <summary>
        /// Four parallel sets of equal length once MakeFromCharPadProjects has run. Index n holds
        /// the same foreground char in each set, while for a background pair char Chars1 to Chars4
        /// hold the versions built with shift 0, 2, 4 and 6.
        /// </summary>
        public CP_CharImageArray Chars1 = null;
        public CP_CharImageArray Chars2 = null;
        public CP_CharImageArray Chars3 = null;
        public CP_CharImageArray Chars4 = null;
        /// <summary>
        /// MapFG indexes the foreground chars at the start of the sets, and MapBG indexes the pair
        /// chars that follow them; SafeRemoveDuplicateTransitions renumbers both together.
        /// </summary>
        public SOLDENIA_Map MapFG = null;
        public SOLDENIA_Map MapBG = null;
        public CP_ProjectSettings Settings = null;
        /// <summary>
        /// Copied from the foreground project's colouring method; the value 2 makes Chars1 colour
        /// count in duplicate checks and makes the renderer use each char's own colour.
        /// </summary>
        public byte ColourMethod = 0;
        /// <summary>
        /// Pen colours; the renderer looks up pixel values through this array and temporarily
        /// overwrites entry 3 while drawing.
        /// </summary>
        public byte[] Colours = { 0, 0, 0, 0, 0 };
        /// <summary>
        /// Foreground char count plus distinct background pairs, taken before duplicates are
        /// merged, so it can exceed the final set size.
        /// </summary>
        public int charsRequired = 0;


        /// <summary>
        /// Every field gets a one-element set or a 1×1 map, so the null guards here and in the
        /// renderer pass before a project has been built.
        /// </summary>
        public CPG_Project()
        {
            Colours = new byte[] { 0, 0, 0, 0, 0 };
            Settings = new CP_ProjectSettings();
            Chars1 = new CP_CharImageArray(1);
            Chars2 = new CP_CharImageArray(1);
            Chars3 = new CP_CharImageArray(1);
            Chars4 = new CP_CharImageArray(1);
            MapFG = new SOLDENIA_Map(1, 1);
            MapBG = new SOLDENIA_Map(1, 1);
        }


        /// <summary>
        /// Returns false without changing any field if either project, its chars or its map is
        /// missing, if either has tiles, or if the display modes differ. Both inputs are modified
        /// in place by the clean-up calls below.
        /// </summary>
        public bool MakeFromCharPadProjects(CP_Project projFG, CP_Project projBG)
        {
            if (projFG == null || projBG == null) { return false; }
            if (projFG.Chars == null || projBG.Chars == null) { return false; }
            if (projFG.Map == null || projBG.Map == null) { return false; }
            if (projFG.Tiles != null || projBG.Tiles != null) { return false; }
            if (projFG.Settings.DisplayMode != projBG.Settings.DisplayMode) { return false; }

            // Colours, display mode and colouring method come only from the foreground project; of
            // the background's settings, only the display mode is checked.
            Colours = projFG.Settings.GetPenColours();

            Settings.DisplayMode = projFG.Settings.DisplayMode;
            ColourMethod = (byte)projFG.Settings.ColouringMethod;

            // Blanks get their colour reset before duplicate removal, so blank chars that differ
            // only in colour can merge; unused chars are dropped afterwards.
            projFG.CorrectDataMax();
            projFG.Chars.ResetColourInBlanks();
            CP_ProjectPowerTools.Chars_SafeRemoveDuplicates(projFG);
            CP_ProjectPowerTools.Chars_SafeRemoveUnused(projFG);

            projBG.CorrectDataMax();
            projBG.Chars.ResetColourInBlanks();
            CP_ProjectPowerTools.Chars_SafeRemoveDuplicates(projBG);
            CP_ProjectPowerTools.Chars_SafeRemoveUnused(projBG);
            // Must follow the background clean-up and precede the pair scan, because it replaces
            // projBG.Chars and changes the map the pairs are read from.
            ReAttributeBackgroundChars(projBG);

            int d;

            int c;
            int iFG;
            int iBG;
            int pairLft;
            int pairRgt;

            CP_CharImage charBG;
            CP_CharImage charBGpair;

            // Each key holds a cell's char in the low byte and its left neighbour's char in the
            // high byte, with 0xFF at column 0. The list fixes one index per pair, used both here
            // and in MapGetTranslation_RightScrolling.
            HashSet<UInt16> trSet = MapGetTransitionSet_RightScrolling(projBG.Map);
            List<UInt16> trList = trSet.ToList<UInt16>();

            charsRequired = projFG.Chars.Count + trList.Count;
            Chars1 = new CP_CharImageArray(charsRequired);
            Chars2 = new CP_CharImageArray(charsRequired);
            Chars3 = new CP_CharImageArray(charsRequired);
            Chars4 = new CP_CharImageArray(charsRequired);
            // Foreground chars occupy indices 0 to iFG-1 in all four sets unchanged, so MapFG can
            // be copied without renumbering.
            Chars1.PasteOver(projFG.Chars, 0, false);
            Chars2.PasteOver(projFG.Chars, 0, false);
            Chars3.PasteOver(projFG.Chars, 0, false);
            Chars4.PasteOver(projFG.Chars, 0, false);
            iFG = projFG.Chars.Count;
            // For each set d, every pair char is a copy of the cell's char combined with its left
            // neighbour by PairScrollRight with shift d*2 (0, 2, 4, 6). The result is stored at
            // iFG plus the pair's list index.
            for (d = 0; d < 4; d++)
            {
                foreach (UInt16 trUW in trList)
                {
                    // Example: key 0x0305 gives pairLft 5 (the cell) and pairRgt 3 (its left
                    // neighbour), while key 0xFF03 from column 0 gives pairRgt 0xFF, which passes
                    // null as the partner.
                    pairLft = trUW & 0xff;
                    pairRgt = (trUW & 0xff00) >> 8;
                    charBG = projBG.Chars.Items[pairLft].Copy();
                    // A neighbour index beyond the char array also yields a null partner.
                    if (pairRgt < projBG.Chars.Items.Length) { charBGpair = projBG.Chars.Items[pairRgt].Copy(); }
                    else { charBGpair = null; }
                    if (pairRgt == 0xff) { charBG.PairScrollRight(null, d * 2); }
                    else { charBG.PairScrollRight(charBGpair, d * 2); }
                    if (d == 0) { Chars1.PasteOver(charBG, iFG + trList.IndexOf(trUW)); }
                    if (d == 1) { Chars2.PasteOver(charBG, iFG + trList.IndexOf(trUW)); }
                    if (d == 2) { Chars3.PasteOver(charBG, iFG + trList.IndexOf(trUW)); }
                    if (d == 3) { Chars4.PasteOver(charBG, iFG + trList.IndexOf(trUW)); }
                }
            }

            MapFG = projFG.Map.Copy();
            // Background cells become iFG plus the index of their pair in trList, so they point
            // into the appended pair chars.
            MapBG = MapGetTranslation_RightScrolling(projBG.Map, trList, iFG);

            // Runs last because it renumbers both maps and shrinks all four sets at once.
            SafeRemoveDuplicateTransitions();

            return true;
        }


        /// <summary>
        /// Gives every background map cell its own char copy, laid out at index y*w+x, so
        /// attributes can differ per cell. It then carries attributes rightwards within each row
        /// and removes duplicates again. Returns false only for a null project.
        /// </summary>
        private bool ReAttributeBackgroundChars(CP_Project proj)
        {
            if (proj == null) { return false; }
            int x, y, i, c;
            int w = proj.Map.Width;
            int h = proj.Map.Height;
            int total = w * h;

            CP_CharImageArray chars = new CP_CharImageArray(total);
            for (y = 0; y < h; y++)
            {
                for (x = 0; x < w; x++)
                {
                    c = proj.Map.GetCell(x, y);
                    CP_CharImage col = proj.Chars.Items[c].Copy();
                    i = (y * w) + x;
                    chars.Items[i].PasteOver(col);
                }
            }
            for (y = 0; y < h; y++)
            {
                // Stops at column w-2 because each step writes to the cell on its right, which
                // must be in the same row. Going left to right lets a change carry along a run of
                // cells, since the updated right cell is next checked as the left one.
                for (x = 0; x < w - 1; x++)
                {
                    i = (y * w) + x;
                    // if the colours have native method attribs, chars on both sides of pair must match
                    if (chars.Items[i].UsingNativeColour(proj.Settings.DisplayMode == DisplayModes.MCM))
                    {
                        chars.Items[i + 1].SetAttributeByte(chars.Items[i].GetAttributeByte());
                    }
                    // if MCM, ensure bgcol is on for right-side chars if left is
                    else if (proj.Settings.DisplayMode == DisplayModes.MCM && (chars.Items[i].Colour & 8) != 0)
                    {
                        chars.Items[i + 1].Colour |= 8;
                    }
                }
            }
            // SequentializeData runs before proj.Chars is replaced by the per-cell set; the
            // duplicate removal that follows then merges identical per-cell chars again.
            proj.Map.SequentializeData();
            proj.Chars = chars;
            CP_ProjectPowerTools.Chars_SafeRemoveDuplicates(proj);
            return true;
        }


        /// <summary>
        /// Groups chars that are equal in all four sets, and also in Chars1 colour when
        /// ColourMethod is 2 and in Chars1 material, keeps the first of each group and renumbers
        /// both maps. Returns false if a set is missing or Chars1 has fewer than two chars.
        /// Chars1.Count serves as the length of all four sets.
        /// </summary>
        public bool SafeRemoveDuplicateTransitions()
        {
            int count;
            int w;
            int h;
            int i;
            int u;
            int v;
            int t;
            bool u8Viol;
            bool mayCareAboutColour = true;

            if (Chars1 == null || Chars2 == null || Chars3 == null || Chars4 == null)
            {
                return false;
            }
            if (Chars1.Count < 2)
            {
                return false;
            }
            count = Chars1.Count;

            if (ColourMethod == 2) { u8Viol = true; }
            else { u8Viol = false; }

            int[] trans = new int[count];
            int i1;
            for (i1 = 0; i1 < count; i1++)
            {
                trans[i1] = -1;
            }
            // Group ids are handed out in order of first appearance: each unassigned char opens
            // the next id and claims the later unassigned chars that match it. Comparisons are
            // pairwise, so the cost grows with the square of the count.
            int d = 0;
            for (i1 = 0; i1 < count; i1++)
            {
                if (trans[i1] == -1)
                {
                    trans[i1] = d++;
                    int i2;
                    for (i2 = i1 + 1; i2 < count; i2++)
                    {
                        if (trans[i2] == -1)
                        {
                            if (TransitionsAreDuplicates(i1, i2, u8Viol, mayCareAboutColour) == true)
                            {
                                trans[i2] = trans[i1];
                            }
                        }
                    }
                }
            }

            CP_CharImage[] ch1 = new CP_CharImage[d];
            CP_CharImage[] ch2 = new CP_CharImage[d];
            CP_CharImage[] ch3 = new CP_CharImage[d];
            CP_CharImage[] ch4 = new CP_CharImage[d];
            // Because ids rise with first appearance, trans[i1] == d holds exactly at each group's
            // first member. Example: four chars where char 2 matches char 0 give trans [0,1,0,2]
            // and d = 3, so chars 0, 1 and 3 are kept.
            d = 0;
            for (i1 = 0; i1 < count; i1++)
            {
                if (trans[i1] == d)
                {
                    ch1[d] = Chars1.Items[i1];
                    ch2[d] = Chars2.Items[i1];
                    ch3[d] = Chars3.Items[i1];
                    ch4[d] = Chars4.Items[i1];
                    d++;
                }
            }
            if (MapBG != null)
            {
                w = MapBG.Width;
                h = MapBG.Height;
                for (v = 0; v < h; v++)
                {
                    for (u = 0; u < w; u++)
                    {
                        // Every cell is replaced by its group id; both maps are remapped because
                        // foreground and pair chars share one index space.
                        MapBG.Data[v, u] = (UInt16)trans[MapBG.Data[v, u]];
                    }
                }
            }
            if (MapFG != null)
            {
                w = MapFG.Width;
                h = MapFG.Height;
                for (v = 0; v < h; v++)
                {
                    for (u = 0; u < w; u++)
                    {
                        MapFG.Data[v, u] = (UInt16)trans[MapFG.Data[v, u]];
                    }
                }
            }

            // All four sets keep the same members in the same order, so an index still names
            // matching chars across sets.
            Chars1.Items = ch1;
            Chars2.Items = ch2;
            Chars3.Items = ch3;
            Chars4.Items = ch4;
            Chars1.Resize(d);
            Chars2.Resize(d);
            Chars3.Resize(d);
            Chars4.Resize(d);

            return true;
        }


        /// <summary>
        /// Two indices match only when all eight data bytes agree in all four sets. Colour and
        /// material are compared in Chars1 only, and each only when its flag is set. Returns false
        /// if any set or its items are missing.
        /// </summary>
        public bool TransitionsAreDuplicates(int a, int b, bool careColour, bool careMaterial)
        {
            if (Chars1 == null || Chars2 == null || Chars3 == null || Chars4 == null)
            {
                return false;
            }
            if (Chars1.Items == null || Chars2.Items == null || Chars3.Items == null || Chars4.Items == null)
            {
                return false;
            }
            int i;

            for (i = 0; i < 8; i++)
            {
                if (Chars1.Items[a].Data[i] != Chars1.Items[b].Data[i]) { return false; }
                if (Chars2.Items[a].Data[i] != Chars2.Items[b].Data[i]) { return false; }
                if (Chars3.Items[a].Data[i] != Chars3.Items[b].Data[i]) { return false; }
                if (Chars4.Items[a].Data[i] != Chars4.Items[b].Data[i]) { return false; }
            }

            if (careColour == true)
            {
                if (Chars1.Items[a].Colour != Chars1.Items[b].Colour) { return false; }
            }
            if (careMaterial == true)
            {
                if (Chars1.Items[a].Material != Chars1.Items[b].Material) { return false; }
            }

            return true;
        }


        /// <summary>
        /// Builds the set of distinct pair keys over the whole map, reading only the low eight bits
        /// of each cell so each half fits a byte. Example: a row with chars 3 then 5 adds 0xFF03
        /// for column 0 and 0x0305 for column 1.
        /// </summary>
        public HashSet<UInt16> MapGetTransitionSet_RightScrolling(SOLDENIA_Map map)
        {
            int x;
            int y;
            int w;
            int h;
            UInt16 u;
            UInt16 ulft;
            UInt16 urgt;
            UInt16 upair;

            HashSet<UInt16> trSet = new HashSet<UInt16>();
            trSet.Clear();

            w = map.Width;
            h = map.Height;

            for (y = 0; y < h; y++)
            {
                for (x = 0; x < w; x++)
                {
                    if (x == 0)
                    {
                        ulft = (UInt16)((map.Data[y, x]) & 0xff);
                        urgt = 0xff;
                        upair = (UInt16)(ulft + (urgt << 8));
                    }
                    else
                    {
                        ulft = (UInt16)((map.Data[y, x]) & 0xff);
                        urgt = (UInt16)((map.Data[y, x - 1]) & 0xff);
                        upair = (UInt16)(ulft + (urgt << 8));
                    }
                    trSet.Add(upair);
                }
            }

            return trSet;
        }


        /// <summary>
        /// Builds a map of the same size where each cell holds offset plus the index in pairs of
        /// the cell's key, built as in MapGetTransitionSet_RightScrolling. Example: offset 10 and a
        /// key at index 2 give 12. Keys listed from a HashSet are distinct, so at most one entry
        /// matches.
        /// </summary>
        public SOLDENIA_Map MapGetTranslation_RightScrolling(SOLDENIA_Map map, List<UInt16> pairs, int offset)
        {
            int x;
            int y;
            UInt16 ulft;
            UInt16 urgt;
            UInt16 upair;
            SOLDENIA_Map newMap = new SOLDENIA_Map(map.Width, map.Height);

            for (y = 0; y < map.Height; y++)
            {
                for (x = 0; x < map.Width; x++)
                {
                    if (x == 0)
                    {
                        ulft = (UInt16)((map.Data[y, x]) & 0xff);
                        urgt = 0xff;
                        upair = (UInt16)(ulft + (urgt << 8));
                    }
                    else
                    {
                        ulft = (UInt16)((map.Data[y, x]) & 0xff);
                        urgt = (UInt16)((map.Data[y, x - 1]) & 0xff);
                        upair = (UInt16)(ulft + (urgt << 8));
                    }
                    foreach (UInt16 pair in pairs)
                    {
                        if (pair == upair)
                        {
                            newMap.Data[y, x] = (UInt16)(offset + pairs.IndexOf(pair));
                        }
                    }
                }
            }

            return newMap;
        }


        /// <summary>
        /// Returns false if either map is missing or the folder path is null or empty. Otherwise it
        /// writes each char set, the attributes from Chars4 and both maps into the folder, joining
        /// names with a backslash.
        /// </summary>
        public bool SaveBinaries(string folderPath)
        {
            if (MapFG == null || MapBG == null) { return false; }
            if (folderPath == null) { return false; }
            if (folderPath == "") { return false; }

            if (Chars1 != null) { Chars1.SaveBinary(folderPath + "\\chars1.bin"); }
            if (Chars2 != null) { Chars2.SaveBinary(folderPath + "\\chars2.bin"); }
            if (Chars3 != null) { Chars3.SaveBinary(folderPath + "\\chars3.bin"); }
            if (Chars4 != null)
            {
                Chars4.SaveBinary(folderPath + "\\chars4.bin");
                Chars4.SaveBinaryAttribs(folderPath + "\\char_attribs.bin");
            }

            if (MapFG != null) { MapFG.SaveDataBinary(folderPath + "\\map_fg.bin"); }
            if (MapBG != null) { MapBG.SaveDataBinary(folderPath + "\\map_bg.bin"); }

            return true;
        }


    }
}
