namespace Nordevan.Chars
{
    using System;
    
    /// <summary>
    /// Helpers that reorder, deduplicate or prune chars and tiles, then rewrite every reference to
    /// them so the tile and map graphics look the same afterwards. Tiles hold char indices and the
    /// map holds tile indices when tiles exist; without tiles, the map holds char indices directly.
    /// </summary>
    public static class CP_ProjectPowerTools
    {
        /// <summary>
        /// Returns true only in MCM display mode. char_n must be a valid char index, and under
        /// per-tile colouring tile_n must be a valid tile index.
        /// </summary>
        public static bool CharAppearsMulticolour(CP_Project proj, int char_n, int tile_n)
        {
            // safety...
            if (proj == null) return false;

            // paranoia...
            if (proj.Settings.DisplayMode != DisplayModes.MCM) 
            return false;

            // easy to deal with these cases...
            if (proj.Settings.ColouringMethod == ColouringMethods.PerMap 
                && proj.Settings.Colr_Chr > 7)
            return true;

            // Per-char colouring decides by the char alone and ignores tile_n, which is only read
            // under per-tile colouring.
            if (proj.Settings.ColouringMethod == ColouringMethods.PerChar
                && proj.Chars.Items[char_n].IsMulticolour())
            return true;

            if (proj.Tiles != null 
                && proj.Settings.ColouringMethod == ColouringMethods.PerTile 
                && proj.Tiles.Items[tile_n].IsMulticolour())
            return true;

            return false;
        }

        public static bool Chars_SafeSwap(CP_Project proj, int a, int b)
        {
            // if the user does something naughty like swap two characters
            // within the character-set overview window, then map and/or
            // tileset data stops referring to the correct characters.
            // We want to swap the characters and correct the map / tileset
            // data to compensate so that map/tile graphics remain unchanged.
            if (proj == null)
            return false;

            if (proj.Chars == null)
            return false;

            int i, n;
            bool ecmMode = (proj.Settings.DisplayMode == DisplayModes.ECM);

            // easy part - swap the activation of the characters.
            if (proj.Chars.Swap(a, b, ecmMode) == true)
            {
                // careful here, we are using linear offsets a little as we
                // iterate through multiple interleaved characters with ecm...
                if (ecmMode == true)
                {
                    // In ECM the top two bits of a char code pick the background colour, so only
                    // the low 6 bits name the image. For example, a=70 and b=5 become 6 and 5, and
                    // the loop then corrects 6/5, 70/69, 134/133 and 198/197 while those stay
                    // below the char count.
                    a = (a & 63);
                    b = (b & 63);

                    // Each pass corrects one interleaved copy of the pair. Copies differ only in
                    // the ECM background bits, so all of them must be swapped in the references.
                    while (true)
                    {
                        // When tiles exist, chars are referenced only by tiles, because the map
                        // then holds tile indices. The map is corrected only when there is no
                        // tileset.
                        if (proj.Tiles != null)
                        {
                            n = proj.Tiles.Count;

                            for (i=0; i<n; i++)
                            proj.Tiles.Items[i].CorrectDataSwap(a, b); 
                        }
                        else if (proj.Map != null)
                        {
                            proj.Map.CorrectDataSwap(a, b);
                        }

                        // increment through interleaved ecm characters...
                        a += 64;
                        b += 64;

                        // break out if out of range...
                        if (a >= proj.Chars.Count) break;
                        // Stop as soon as either index leaves the set, so no correction is made
                        // with an index past the last char.
                        if (b >= proj.Chars.Count) break;
                    }
                }

                // hi-res/mcm mode is a simple correction of the references in
                // the tileset or map level data...
                else
                {
                    if (proj.Tiles != null)
                    {
                        n = proj.Tiles.Count;

                        for (i = 0; i < n; i++) 
                        proj.Tiles.Items[i].CorrectDataSwap(a, b); 
                    }
                    else if (proj.Map != null)
                    {
                        proj.Map.CorrectDataSwap(a, b);
                    }
                }
                return true;
            }
            return false;
        }

        public static bool Chars_SafeRemoveDuplicates(CP_Project proj)
        {
            // if the user does something naughty we don't want to break data
            // references within the tileset or in the map level.
            if (proj == null) return false;
            if (proj.Chars == null) return false;
            if (proj.Chars.Count < 2) return false;

            int i, n1, n2;
            int[] translationTable;
            bool invertColourBits;

            // Colour bits are only compared per char when each char carries its own colour.
            if (proj.Settings.ColouringMethod == ColouringMethods.PerChar)
            invertColourBits = true;
            else 
            invertColourBits = false;

            // 1. locate all character duplicates and remove them.
            n1 = proj.Chars.Count;
            
            // The returned table maps each old char index to its new index, so it must hold
            // exactly one entry per old char. A null table means nothing was changed, and the
            // references are left alone.
            if ((translationTable = proj.Chars.RemoveDuplicates(invertColourBits, true)) == null)
            return false;

            n2 = translationTable.Length;

            // check ok...
            if (n2 != n1)
            return false;

            // 2. correct character data references within the tileset...
            if (proj.Tiles != null)
            {
                n1 = proj.Tiles.Count;

                for (i=0; i<n1; i++) 
                proj.Tiles.Items[i].CorrectDataMovements(translationTable); 
            }
            // or...
            // 2. correct character data references within the map level...
            else if (proj.Map != null)
            {
                proj.Map.CorrectDataMovements(translationTable);
            }

            return true;
        }

        public static bool Chars_SafeRemoveUnused(CP_Project proj)
        {
            // if the user does something naughty we don't want to break data
            // references within the tileset or in the map level.
            if (proj == null) return false;
            if (proj.Chars == null) return false;
            if (proj.Chars.Count < 2) return false;
            // Without tiles or a map there is no usage to measure, and every char would look
            // unused.
            if (proj.Tiles == null && proj.Map == null) return false;

            int i, n;
            int[] translationTable;
            System.Collections.Generic.HashSet<uint> usedIndicesHash;

            // 1. check what's used...
            
            if (proj.Tiles != null)
            usedIndicesHash = proj.Tiles.GetUsedDataValuesHashSet();
            else
            usedIndicesHash = proj.Map.GetUsedDataValuesHashSet();

            // A null set leaves the char-set untouched. There is nothing to renumber, so this
            // still counts as success.
            if (usedIndicesHash == null) 
            return true;

            // 2. remove unused chars from the char-set...
            translationTable = proj.Chars.RemoveUnused(usedIndicesHash);

            // A null table means no char was removed, so the existing references are still valid.
            if (translationTable == null)
            return true;

            // 3. update char data references in tiles and in map level...
            if (proj.Tiles != null)
            {
                n = proj.Tiles.Count;

                for (i=0; i<n; i++)
                proj.Tiles.Items[i].CorrectDataMovements(translationTable);
            }
            else if (proj.Map != null)
            {
                proj.Map.CorrectDataMovements(translationTable);
            }

            return true;
        }

        public static bool Chars_SafeSortByMaterial(CP_Project proj)
        {
            if (proj == null) return false;
            if (proj.Chars == null) return false;
            if (proj.Chars.Count < 2) return false;
            // With fewer than two materials (or colours, in the next method), sorting cannot
            // change the order, so the method returns false and does no work.
            if (proj.Chars.CountMaterials() < 2) return false;

            int i, n;
            int total = proj.Chars.Count;
            int[] translationTable;

            // The sort returns the old-to-new index table. The references must be corrected with
            // it straight after the sort, or the tiles and map will point at the moved chars.
            if ((translationTable = proj.Chars.SortByMaterial()) != null)
            {
                // 2. correct references to the chars...
                if (proj.Tiles != null)
                {
                    n = proj.Tiles.Count;
    
                    for (i=0; i<n; i++)
                    proj.Tiles.Items[i].CorrectDataMovements(translationTable);
                }
                else if (proj.Map != null)
                {
                    proj.Map.CorrectDataMovements(translationTable);
                }
                return true;
            }
            return false;
        }

        public static bool Chars_SafeSortByColour(CP_Project proj)
        {
            if (proj == null) return false;
            if (proj.Chars == null) return false;
            if (proj.Chars.Count < 2) return false;
            if (proj.Chars.CountColours() < 2) return false;

            int i, n;
            int total = proj.Chars.Count;
            int[] translationTable;

            if ((translationTable = proj.Chars.SortByColour()) != null)
            {
                // 2. correct references to the chars...
                if (proj.Tiles != null)
                {
                    n = proj.Tiles.Count;
    
                    for (i=0; i<n; i++)
                    proj.Tiles.Items[i].CorrectDataMovements(translationTable);
                }
                else if (proj.Map != null)
                {
                    proj.Map.CorrectDataMovements(translationTable);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// n must be a valid tile index. Returns false without a tileset or outside MCM display
        /// mode.
        /// </summary>
        public static bool TileAppearsMulticolour(CP_Project proj, int n)
        {
            // safety...
            if (proj == null) return false;

            if (proj.Tiles == null 
                || proj.Settings.DisplayMode != DisplayModes.MCM)
                return false;

            // easy to deal with these cases...
            if (proj.Settings.ColouringMethod == ColouringMethods.PerMap 
                && proj.Settings.Colr_Chr > 7)
                return true;

            if (proj.Settings.ColouringMethod == ColouringMethods.PerTile
                && proj.Tiles.Items[n].IsMulticolour())
                    return true;

            // expensive to iterate through...
            if (proj.Settings.ColouringMethod == ColouringMethods.PerChar)
            {
                int x, y;
                int w = proj.Tiles.Width;
                int h = proj.Tiles.Height;

                for (y=0; y<h; y++)
                {
                    for (x=0; x<w; x++)
                    {
                        // Each tile cell holds a char index, so the tile counts as multicolour as
                        // soon as any char in it is multicolour. This costs up to Width*Height
                        // lookups per call.
                        if (proj.Chars.Items[proj.Tiles.Items[n].Data[y, x]]
                            .IsMulticolour())
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool Tiles_SafeSwap(CP_Project proj, int a, int b)
        {
            if (proj == null)
            return false;

            if (proj.Tiles == null)
            return false;

            // Only the map refers to tiles, so it is the only data that needs the same swap.
            if (proj.Tiles.Swap(a, b) == true)
            {
                if (proj.Map != null)
                {
                    proj.Map.CorrectDataSwap(a, b); 
                }
                return true;
            }

            return false;
        }

        public static bool Tiles_SafeRemoveDuplicates(CP_Project proj)
        {
            // if the user does something naughty when using the tile-set window we
            // don't want to break the data references within the level map.
            
            if (proj == null) return false;
            // The char-set is checked here even though only tiles are deduplicated.
            if (proj.Chars == null) return false;
            if (proj.Tiles == null) return false;
            if (proj.Tiles.Count < 2) return false;

            int n1, n2;
            int[] translationTable;
            bool invertColourBits;

            // Tile colour only counts in the comparison when colouring is per tile.
            if (proj.Settings.ColouringMethod == ColouringMethods.PerTile)
            invertColourBits = true;
            else 
            invertColourBits = false;

            // 1. locate all tile duplicates and remove them.
            n1 = proj.Tiles.Count;
            
            // The table holds one entry per old tile and gives each tile's new index. Duplicates
            // map onto the tile that is kept.
            if ((translationTable = proj.Tiles.RemoveDuplicates(invertColourBits)) == null)
            return false;

            n2 = translationTable.Length;

            // check ok...
            if (n2 != n1)
            return false;

            // 2. correct tile data references within the map level...
            if (proj.Map != null)
            {
                proj.Map.CorrectDataMovements(translationTable);
            }

            // done!
            return true;
        }

       public static bool Tiles_SafeRemoveUnused(CP_Project proj)
        {
            // if the user does something naughty we don't want to break data
            // references within the map level.
            if (proj == null) return false;
            // Both are required, because tile usage is measured only from the map.
            if (proj.Tiles == null || proj.Map == null) return false;
            if (proj.Tiles.Count < 2) return false;

            int[] translationTable;
            System.Collections.Generic.HashSet<uint> usedIndicesHash;

            // 1. check what's used...
            if ((usedIndicesHash = proj.Map.GetUsedDataValuesHashSet()) != null)
            {
                // 2. remove unused tiles from the tileset...
                if ((translationTable = proj.Tiles.RemoveUnused(usedIndicesHash)) != null)
                {
                   // 3. update tile data references in the map... 
                   proj.Map.CorrectDataMovements(translationTable);
                }
            }
            // Returns true even when nothing was removed, for example when the used set or the
            // table is null.
            return true;
        }

       public static bool Tiles_SafeSortByColour(CP_Project proj)
        {
            if (proj == null) return false;
            if (proj.Tiles == null) return false;
            if (proj.Tiles.Count < 2) return false;
            if (proj.Tiles.CountColours() < 2) return false;

            int[] translationTable;

            // A null table means the order is unchanged and no map references need correcting.
            if ((translationTable = proj.Tiles.SortByColour()) != null)
            {
                if (proj.Map != null)
                {
                    proj.Map.CorrectDataMovements(translationTable);
                }
                return true;
            }
            return false;
        }
    }
}
