using System.IO;
using System.Collections.Generic;

namespace Nordevan.Chars
{
  /// <summary>
  /// Fixed-size array of equally sized tiles plus three selectors and a space item that are kept
  /// within 0..Count-1.
  /// </summary>
  public class CP_TileArray
  {
    public CP_Tile[] Items;

    private int count;

    public int Count
    {
      get { return count; }
    }

    private int width;

    public int Width
    {
      get { return width; }
    }

    private int height;

    public int Height
    {
      get { return height; }
    }

    public int Area
    {
      get { return (height * width); }
    }

    // Selectors.

    public int Cs; // Selected for cell drawing.
    public int Ca; // Selected for cell left click.
    public int Cb; // Selected for cell right click.

    // Spaced item.

    private const int DefaultSpaceItem = 0;
    private int spaceItem;

    public int SpaceItem
    {
      get { return spaceItem; }
      set
      {
        // Out-of-range values fall back to 0 rather than being clamped to the last item.
        spaceItem = (value < 0) ? 0 :
          (value > count - 1) ? 0 : value;
      }
    }


    //
    // Constructors and destructors.
    //

    // Construct an array of tiles.
    public CP_TileArray(int quantity, int tileWidth, int tileHeight)
    {
      // Every dimension is forced to at least 1, so the array is never empty.
      quantity = (quantity < 1) ? 1 : quantity;
      tileWidth = (tileWidth < 1) ? 1 : tileWidth;
      tileHeight = (tileHeight < 1) ? 1 : tileHeight;

      Items = new CP_Tile[quantity];
      for (int n = 0; n < quantity; n++) Items[n] = new CP_Tile(tileWidth, tileHeight);

      count = quantity;

      width = tileWidth;
      height = tileHeight;

      // With more than one item the selectors start on item 1, otherwise on item 0.
      if (count > 1)
        Cs = Ca = Cb = 1;
      else
        Cs = Ca = Cb = 0;
      spaceItem = DefaultSpaceItem;

    }

    

    //
    // OPERATIONS.
    //

    // Method to resize array size.
    public bool Resize(int quantity)
    {
      if (Items == null) return false;
      if (quantity == count) return false;
      // Returns false when the size is unchanged, which callers such as RemoveDuplicates also
      // receive.
      if (quantity < 1) return false; // <--- Must have at least 1 item.

      int n;

      // Builds fresh tiles then pastes copies of surviving items in, so the result shares no tile
      // objects with the old array; extra slots are blank.
      CP_Tile[] tempArray = new CP_Tile[quantity];

      for (n = 0; n < quantity; n++)
        tempArray[n] = new CP_Tile(width, height);

      for (n = 0; (n < quantity && n < count); n++)
      {
        CP_Tile tempTile;
        tempTile = Items[n].Copy();
        tempArray[n].Paste(tempTile);
      }

      Items = tempArray;
      count = quantity;

      // Shrinking may leave selectors past the end, so they are clamped.
      ClipSelectors();

      return true;
    }

    // Method to resize array items.
    public bool Resize(int tileWidth, int tileHeight)
    {
      if (Items == null) return false;

      if (tileWidth < 1) return false;
      if (tileHeight < 1) return false;

      for (int n=0;n<count;n++)
        Items[n].Resize(tileWidth,tileHeight);

      width = tileWidth;
      height = tileHeight;

      return true;
    }

    // Reset an item range back to source.
    public bool Reset(int a, int b)
    {
      if (Items == null) return false;

      if (a > b) return false;
      if (a < 0 || a >= count) return false;
      if (b < 0 || b >= count) return false;

      for (int n=a;n<=b;n++)
        Items[n].Reset();

      return true;
    }

    // Reset all items back to source.
    public void Reset()
    {
      Reset(0, count - 1);
    }

    // Method to sequentialize ALL elements in ALL items.
    public bool SequentializeData()
    {
      if (Items == null) return false;

      for (int n=0;n<count;n++)
      {
        int i, j;
        for (j = 0; j < height; j++)
          for (i = 0; i < width; i++)
            Items[n].Data[j, i] = (uint)(n * Area + j * width + i);
      }
      return true;
    }

    // Method to clip the selectors to within the range of the array.
    public void ClipSelectors()
    {
      // Clamps to the last item, unlike the SpaceItem setter which falls back to 0.
      Cs = (Cs < 0) ? 0 : (Cs > (count - 1)) ? (count - 1) : Cs;
      Ca = (Ca < 0) ? 0 : (Ca > (count - 1)) ? (count - 1) : Ca;
      Cb = (Cb < 0) ? 0 : (Cb > (count - 1)) ? (count - 1) : Cb;
      spaceItem = (spaceItem < 0) ? 0 : (spaceItem > (count - 1)) ? (count - 1) : spaceItem;
    }

    // Method to select the next item using the primary selector.
    public bool SelectNext()
    {
      // Moving the primary selector also moves Ca and Cb to the same item.
      if (Cs > count - 1) Cs = count - 1;
      if (Cs == count - 1) return false;
      Cs = Ca = Cb = (Cs + 1);
      return true;
    }

    // Method to select the previous item using the primary selector.
    public bool SelectPrevious()
    {
      if (Cs < 0) Cs = 0;
      if (Cs == 0) return false;
      Cs = Ca = Cb = (Cs - 1);
      return true;
    }

	// Method to count unique colours in array.
	public int CountColours()
	{
	  if (Items == null) return 0;

	  // Colours must be 0..15; a larger value throws on the tally lookup.
	  bool[] tally = new bool[16];

	  for (int i=0;i<16;i++)
	    tally[i] = false;

	  for (int i=0;i<count;i++)
	  {
	    byte col = Items[i].Colour;
		tally[col] = true;
	  }

	  int marker= 0;
	  for (int i=0;i<16;i++)
	    if (tally[i]) marker++;

	  return marker;
	}

    //
    // ARRAY MANIPULATION.
    //

    // Method to insert a number of BLANK replacement 
    public bool InsertBlanks(int n, int quantity)
    {
      if (Items == null) return false;

      // n must be an existing index, so blanks cannot be inserted at the end position count.
      if (n < 0 || n > count-1) return false;

      if (quantity < 1) return false;

      // Get backup of clip between these items.
      CP_TileArray tempClip = Copy(n, count-1);

      // Replace all items between these values with blanks.
      Reset(n, (count-1) );

      // Resize array to allow for extra items on the end.
      Resize(count + quantity);

      // Paste clip data over new extended section.
      PasteOver(tempClip, n + quantity);

      return true;
    }

    // Method to delete an item from the array.
    public bool Delete(int n)
    {
      // The last remaining item can never be deleted.
      if (Items == null) return false;
      if (count == 1) return false;
      if (n < 0 || n > (count-1)) return false;

      // Shifts references left; the following Resize copies tiles, so the dropped slot is
      // discarded.
      for (int i=n;i<count-1;i++)
        Items[i] = Items[i+1];

      // Reduce the array size by 1.
      Resize(count - 1);

      return true;
    }

    // Method to delete a range of items from the array.
    public bool Delete(int a, int b)
    {
      if (Items == null) return false;
      if (count == 1) return false;
      if (a > b) return false;
      // a == b deletes a single item; deleting every item is refused below.
      if (a < 0 || a > count - 1) return false; // <--- Can't be (count) so no count == 1.
      if (b < 0 || b > count - 1) return false;

      // Work out how many items to delete.
      int removeNumber = b - a + 1;

      // If we're removing ALL the items
      // then return without deleting.
      if (removeNumber == count) return false;

      // Shift any tiles to the "left of"
      // the delete block.
      for (int i=b+1;i<count;i++)
        Items[i-removeNumber] = Items[i];

      // Reduce array size.
      Resize(count - removeNumber);

      return true;
    }

    // Method to cut an item from the array.
    public CP_Tile Cut(int n)
    {
      if (Items == null) return null;
      if (n < 0 || n > (count-1)) return null;

      // Copied before Delete, since Delete returns false for a single-item array, in which case
      // the tile is returned but not removed.
      CP_Tile temp = Items[n].Copy();

      Delete(n);

      return temp;
    }

    // Method to cut a range of items from the array.
    public CP_TileArray Cut(int a, int b)
    {
      if (Items == null) return null;
      if (a > b) return null;
      if (a < 0 || a > count - 1) return null;
      if (b < 0 || b > count - 1) return null;

      CP_TileArray tempArray = Copy(a, b);

      // Copy is taken first; if Delete refuses (whole array selected) the copy is still returned
      // with nothing removed.
      Delete(a, b);

      return tempArray;
    }

    // Method to copy a range of items from the array.
    public CP_TileArray Copy(int a, int b)
    {
      if (Items == null) return null;
      if (a > b) return null;
      if (a < 0 || a > count - 1) return null;
      if (b < 0 || b > count - 1) return null;

      int itemsNum = b - a + 1;

      // The clip gets this array's tile size, so PasteOver accepts it back.
      CP_TileArray tempArray = new CP_TileArray(itemsNum,width,height);

      for (int i = 0; i < itemsNum; i++)
      {
        CP_Tile tempTile = Items[a+i].Copy();
        tempArray.Items[i].Paste(tempTile);
      }

      return tempArray;
    }

    // Method to copy the entire array.
    public CP_TileArray Copy()
    {
      if (Items == null) return null;

      CP_TileArray tempArray = Copy(0, count - 1);

      return tempArray;
    }

    // Method to insert a tile.
    public bool PasteInsert(CP_Tile tile, int n)
    {
      if (Items == null) return false;
      if (tile == null) return false;

      // InsertBlanks shifts items from n onward along, leaving blank slots at n.
      if (InsertBlanks(n, 1) == true)
      {
        Items[n].Paste(tile);
        return true;
      }
      else
      {
        return false;
      }
    }

    // Method to insert a clip of tiles.
    public bool PasteInsert(CP_TileArray tiles, int n)
    {
      if (Items == null) return false;
      if (tiles == null) return false;
      if (tiles.Items == null) return false;

      if (InsertBlanks(n, tiles.count) == true)
      {
        PasteOver(tiles, n);
        return true;
      }
      else
      {
        return false;
      }
    }

    // Paste tile over a tile.
    public bool PasteOver(CP_TileArray tiles, int n)
    {
      if (Items == null) return false;
      if (tiles == null) return false;
      if (tiles.Items == null) return false;

      if (n < 0 || n > count - 1) return false;

      if (tiles.width != width || tiles.height != height) return false;

      // Grows the array when the clip runs past the end, so PasteOver may change Count.
      if ((n + tiles.count) > count)
        Resize(n + tiles.count);

      // Paste data over tile range.
      for (int i = 0; i < tiles.count && (n + i) < count; i++)
      {
        CP_Tile tempTile = tiles.Items[i].Copy();
        Items[n+i].Paste(tempTile);
      }

      return true;
    }

    // Append tiles to end of tile array (will resize array).
    public bool PasteAppend(CP_TileArray tiles)
    {
      if (Items == null) return false;
      if (tiles == null) return false;
      if (tiles.Items == null) return false;
      if (tiles.width != width || tiles.height != height) return false;

      // * Resize this array.
      if (Resize(count + tiles.count) == false) return false;

      // Copy tiles into new array space.
      for (int i = 0; i < tiles.count; i++)
      {
        CP_Tile tempTile = tiles.Items[i].Copy();
        // Targets the newly added tail, since count already includes the appended items.
        Items[(count - tiles.count) + i].Paste(tempTile);
      }

      return true;
    }

    // Crop range of an array.
    public bool Crop(int a, int b)
    {
      if (Items == null) return false;

      CP_TileArray tempArray;
      // Copy does the range check; the array's tile objects are replaced by the copies.
      if ((tempArray = Copy(a, b)) == null) return false;

      Items = tempArray.Items;
      count = tempArray.count;

      // After cropping, the selectors span the whole remaining array.
      Cs = Ca = 0;
      Cb = count - 1;

      spaceItem = DefaultSpaceItem;

      return true;
    }

    //
    // ARRAY MANIPULATION (POSITION)
    //

    // Method to swap the values of two tiles in the array.
    public bool Swap(int a, int b)
    {
      if (Items == null) return false;
      if (a == b) return false;
      if (a < 0 || a > count - 1) return false;
      if (b < 0 || b > count - 1) return false;

      // * Swap.
      CP_Tile tempTile;
      // Swaps references only, so tiles keep their data and identity.
      tempTile = Items[a];
      Items[a] = Items[b];
      Items[b] = tempTile;

      return true;
    }

    // Method to reverse the order of items.
    public bool ReverseOrder(int a, int b)
    {
      if (Items == null) return false;
      if (a >= b) return false;
      if (a < 0 || a > count - 1) return false;
      if (b < 0 || b > count - 1) return false;

      // Determine how many swap operations need to
      // be done.
      int swapNum = (b - a + 1) / 2;

      // Loop to swap each tile.
      for (int i = 0; i < swapNum; i++)
      {
        Swap(a + i, b - i);
      }

      return true;
    }

    //
    // DATA MANIPULATION.
    //

    // Method to detect if array has a value.
    public bool Contains(uint v)
    {
      if (Items == null) return false;

      for (int i = 0; i < count; i++)
      {
        int yy, xx;
        for (yy = 0; yy < height; yy++)
          for (xx = 0; xx < width; xx++)
            if (Items[i].Data[yy, xx] == v) return true;
      }

      return false;
    }

    // Method to count instances of a value in the array.
    public int GetElementCount(uint n)
    {
      int yy, xx, j;

      int timesFound = 0;

      if (Items == null) return 0;

      for (j = 0; j < count; j++)
        for (yy = 0; yy < height; yy++)
          for (xx = 0; xx < width; xx++)
            if (Items[j].Data[yy, xx] == n)
              timesFound++;

      return timesFound;
    }

    // Method to detect if data in array has not been compressed.
    public bool AreDecompressed()
    {
      if (Items == null) return false;

      for (int n = 0; n < count; n++)
        for (int yy = 0; yy < height; yy++)
          for (int xx = 0; xx < width; xx++)
            if (Items[n].Data[yy, xx] != n * Area + yy * width + xx)
              return false;
      return true;
    }

    // Method to cycle all items in a range BACKWARDS.
    public bool CycleRangeBackward(int a, int b)
    {
      if (Items == null) return false;
      if (a >= b) return false;
      if (a < 0 || a > count - 1) return false;
      if (b < 0 || b > count - 1) return false;

      int i;

      // Rotates one step: item a moves to b and the rest shift down.
      CP_Tile backupTile = Items[a];

      for (i = a; i < b; i++)
        Items[i] = Items[i + 1];

      Items[b] = backupTile;

      return true;
    }

    // Method to cycle all items in a range FORWARDS.
    public bool CycleRangeForward(int a, int b)
    {
      if (Items == null) return false;
      if (a >= b) return false;
      if (a < 0 || a > count - 1) return false;
      if (b < 0 || b > count - 1) return false;

      int i;

      // Rotates one step: item b moves to a and the rest shift up.
      CP_Tile backupTile = Items[b];

      for (i = b; i > a; i--)
        Items[i] = Items[i - 1];

      Items[a] = backupTile;

      return true;
    }

    // Method to detect if tiles are duplicates.
    public bool AreDuplicates(int a, int b, bool careColour)
    {
      if (Items == null) return false;
      // A tile is never reported as a duplicate of itself.
      if (a == b) return false;
      if (a < 0 || a > count - 1) return false;
      if (b < 0 || b > count - 1) return false;

      // * Compare pixel data.
      int xx, yy;
      for (yy = 0; yy < height; yy++)
        for (xx = 0; xx < width; xx++)
          if (Items[a].Data[yy, xx] != Items[b].Data[yy, xx])
            return false;

      // Colour data.
      if (careColour == true && Items[a].Colour != Items[b].Colour)
          return false;

      return true;
    }

    // Method to find and remove duplicate tiles in array.
    public int[] RemoveDuplicates(bool careColour)
    {
      if (Items == null) return null;
      if (count < 2) return null;

      int n, j;


      // For each old index holds its new index; first occurrences are numbered in order, later
      // duplicates point at that number.
      int[] whereFound = new int[count];

      for (n = 0; n < count; n++)
        whereFound[n] = -1;

      int finalCount;

      finalCount = 0;

      for (n = 0; n < count; n++)
      {
        if (whereFound[n] == -1)
        {
          whereFound[n] = finalCount++;
          for (j = n + 1; j < count; j++)
          {
            // Already matched tiles are skipped so each tile joins the first group it matches.
            if (whereFound[j] == -1 && AreDuplicates(n, j, careColour) == true)
            {
              whereFound[j] = whereFound[n];
            }
          }
        }
      }

      CP_Tile[] tempArray = new CP_Tile[finalCount];

      finalCount = 0;

      for (n = 0; n < count; n++)
      {
        // Only the first tile of each group has an entry equal to the running count, so one tile
        // per group is kept in order.
        if (whereFound[n] == finalCount)
        {
          tempArray[finalCount++] = Items[n];
        }
      }

      // We've worked out where each item remapped to
      // and what they're going to be.
      // We've got a temp buffer with the new data.
      // NOW LET's RE-ASSIGN INDIVIDUAL SLOTS.

      Items = tempArray;
      // Items already holds the new array, so Resize either returns false (same size) or rebuilds
      // with copies; count is updated only by a successful Resize.
      Resize(finalCount);
      
      return whereFound;
    }

    // Method to delete tiles that aren't referenced.
    // Requires a list of all used indices.
    public int[] RemoveUnused(HashSet<uint> usedValues)
    {
      int n = 0;

      if (usedValues == null) return null;
      // Returns null when every index counts as used; the set's values index Items, so each must
      // be below Count.
      if (usedValues.Count == count) return null;

      CP_Tile[] tempArray = new CP_Tile[usedValues.Count];

      // Old indices not in the set map to -1; kept tiles follow the set's enumeration order.
      int[] remap = new int[count];

      for (n = 0; n < count; n++)
        remap[n] = -1;

      n = 0;

      foreach (uint i in usedValues)
      {
        tempArray[n] = Items[i];
        remap[i] = n;
        n++;
      }

      Items = tempArray;
      count = usedValues.Count;

      ClipSelectors();

      return remap;
    }

    // Method to sort tiles into colour order.
    public int[] SortByColour()
    {
      if (Items == null) return null;

      CP_Tile[] tempArray;

      int[] reMap;

      tempArray = new CP_Tile[count];
      reMap = new int[count];

      int n = 0;

      // Stable within each colour, e.g. colours 3,1,3 become 1,3,3 with map 1,0,2; a colour above
      // 15 leaves a null slot.
      for (int i = 0; i < 16; i++)
      {
        for (int j = 0; j < count; j++)
        {
          if (Items[j].Colour == i)
          {
            tempArray[n] = Items[j];
            reMap[j] = n;
            n++;
          }
        }
      }

      Items = tempArray;

      return reMap;
    }

    //
    // CORRECT DATA.
    //

    // Method to correct data values in tiles.
    public bool CorrectDataMax(int max)
    {
      if (Items == null) return false;

      for (int n = 0; n < count; n++)
        Items[n].CorrectDataMax(max);

      return true;
    }

    // Method to correct data deletion in tiles.
    public bool CorrectDataDeletion(int a, int b, bool charModeECM)
    {
      if (Items == null) return false;

      for (int n = 0; n < count; n++)
        Items[n].CorrectDataDeletion(a, b, charModeECM);

      return true;
    }

    // Method to correct data insertion in tiles.
    public bool CorrectDataInsertion(int p, int q, bool charModeECM)
    {
      if (Items == null) return false;

      for (int n = 0; n < count; n++)
        Items[n].CorrectDataInsertion(p, q, charModeECM);

      return true;
    }

    // Method to correct data when tiles cropped.
    public bool CorrectDataCrop(int a, int b)
    {
      if (Items == null) return false;

      for (int n = 0; n < count; n++)
        Items[n].CorrectDataCrop(a, b);

      return true;
    }

    // Method to get a hash set of all data values used
    // by the array.
    public HashSet<uint> GetUsedDataValuesHashSet()
    {
      if (Items == null) return null;

      int yy, xx;

      HashSet<uint> c = new HashSet<uint>();

      for (int i = 0; i < count; i++)
        for (yy = 0; yy < height; yy++)
          for (xx = 0; xx < width; xx++)
            c.Add(Items[i].Data[yy, xx]);

      return c;
    }

    //
    // SAVING AND LOADING.
    //

    // Method to save BINARY DATA from all the tiles in the array.
    public bool SaveBinaryData(string path)
    {
      if (Items == null || path == null) return false;

      FileStream file;

      try
      {
        // Try to save int file.
        file = File.Create(path);
      }
      catch
      {
        // Saving in file failed.
        return false;
      }
      try
      {
        file.Seek(0, SeekOrigin.Begin);

        for (int n = 0; n < count; n++)
          for (int yy = 0; yy < height; yy++)
            for (int xx = 0; xx < width; xx++)
              file.WriteByte((byte)Items[n].Data[yy, xx]);
      }
      finally
      {
        file.Close();
      }

      return true;
    }

    // Method to save BINARY  COLOUR DATA from all the tiles in the array.
    public bool SaveBinaryColours(string path)
    {
      if (Items == null || path == null) return false;

      FileStream file;

      try
      {
        // Try to save int file.
        file = File.Create(path);
      }
      catch
      {
        // Saving in file failed.
        return false;
      }
      try
      {
        file.Seek(0, SeekOrigin.Begin);

        for (int n = 0; n < count; n++)
          file.WriteByte(Items[n].Colour);
      }
      finally
      {
        file.Close();
      }

      return true;
    }

    // Method to load DATA into a binary tile array.
    public bool LoadBinaryData(string path)
    {
      if (Items == null || path == null) return false;

      FileStream file;

      try
      {
        // Try to open int file.
        file = File.OpenRead(path);
      }
      catch
      {
        // Opening in file failed.
        return false;
      }
      file.Seek(0, SeekOrigin.Begin);
      if (file.Length == 0)
      {
        file.Close();
        return false;
      }

      int i,xx,yy;
      // Only whole tiles are read, e.g. a 10-byte file with 2x2 tiles loads 2 tiles; extra file or
      // array items are left alone.
      int n = (int)file.Length / Area;

      for (i = 0; i < n && i < count; i++)
        for (yy = 0; yy < height; yy++)
          for (xx = 0; xx < width; xx++)
            Items[i].Data[yy, xx] = (uint)file.ReadByte();            

      file.Close();

      return true;
    }

    // Method to load colour data into a binary tile array.
    public bool LoadBinaryColours(string path)
    {
      if (Items == null || path == null) return false;

      FileStream file;

      try
      {
        // Try to open int file.
        file = File.OpenRead(path);
      }
      catch
      {
        // Opening in file failed.
        return false;
      }
      file.Seek(0, SeekOrigin.Begin);
      if (file.Length == 0)
      {
        file.Close();
        return false;
      }

      int i = 0;
      int colByte;

      // Reads one colour byte per item until the file or the array ends.
      while ((colByte = file.ReadByte()) != -1 && i < count)
        Items[i++].Colour = (byte)(colByte);

      file.Close();

      return true;
    }

  }
}
