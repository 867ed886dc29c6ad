/*
 * Holds a resizable array of character images with three selector indices and a space-item index.
 * It provides editing (insert, delete, cut, copy, paste, crop, swap, reverse, cycle), attribute
 * resets and counts, deduplication, pruning, sorting and raw binary load and save. Most edits have
 * two paths. The plain path moves images within Items and uses Resize to rebuild the array from
 * fresh images. The ECM path hands the whole array to CP_ECM_Splitter, performs the edit there and
 * adopts the Items and count of its Combine result. After a size change, ClipSelectors pulls the
 * selectors and space item back into 0..count-1. Deduplication, pruning and sorting return an
 * old-to-new index table so callers can remap references to images.
 */
using System;
using System.IO;
using System.Collections.Generic;


namespace Nordevan.Chars
{
   public class CP_CharImageArray
   {
      public const int DefaultSpaceItem = 0;

      /// <summary>
      /// Resize, the splitter paths, Crop, RemoveDuplicates, RemoveUnused and both sorts replace
      /// this with a new array rather than editing it in place, so a reference taken earlier goes
      /// stale after those calls.
      /// </summary>
      public CP_CharImage[] Items;
      /// <summary>
      /// Also reassigned directly wherever Items is swapped for a splitter result, a cropped copy
      /// or a pruned array.
      /// </summary>
      int count; // Gets updated in Resize()

      /// <summary>
      /// ClipSelectors keeps these three indices in 0..count-1. SelectNext and SelectPrevious move
      /// all three together, while Crop puts Cs and Ca on the first image and Cb on the last.
      /// </summary>
      public int Cs;
      public int Ca;
      public int Cb;

      int spaceItem;

      public int Count
      {
         get { return count; }
      }

      public int SpaceItem
      {
         get { return spaceItem; }
         // An out-of-range value falls back to 0 rather than being clamped; e.g. with 10 images,
         // setting 15 gives 0, whereas ClipSelectors would give 9.
         set { spaceItem = value < 0 ? 0 : value > count - 1 ? 0 : value; }
      }

      public CP_CharImageArray(int quantity)
      {
         int a;

         // Clamping to at least one image keeps Items non-empty, which the single-image guards in
         // Delete and Cut rely on.
         quantity = quantity < 1 ? 1 : quantity;

         Items = new CP_CharImage[quantity];

         for (a = 0; a < quantity; a++)
            Items[a] = new CP_CharImage();

         count = quantity;

         // With a single image the selectors sit on index 0; otherwise they start on index 1.
         if (Count > 1)
            Cs = Ca = Cb = 1;
         else
            Cs = Ca = Cb = 0;

         SpaceItem = DefaultSpaceItem;
      }

      /// <summary>
      /// Takes its size straight from hybrids.Count with no lower bound, converting each hybrid
      /// image in index order.
      /// </summary>
      public CP_CharImageArray(CP_HybridImageArray hybrids)
      {
         count = hybrids.Count;

         Items = new CP_CharImage[count];

         for (int a = 0; a < count; a++)
            Items[a] = new CP_CharImage(hybrids.Items[a]);
         
         if (count > 1)
            Cs = Ca = Cb = 1;
         else
            Cs = Ca = Cb = 0;

         SpaceItem = DefaultSpaceItem;
      }

      public bool SelectNext()
      {
         // Stops at the last index and returns false so callers can tell the selection did not
         // move; a successful step also collapses Ca and Cb onto the new Cs.
         if (Cs == count - 1)
            return false;

         Cs = Ca = Cb = Cs + 1;

         return true;
      }

      public bool SelectPrevious()
      {
         // Mirror of SelectNext, stopping at index 0.
         if (Cs == 0)
            return false;

         Cs = Ca = Cb = Cs - 1;

         return true;
      }

      public bool Resize(int quantity)
      {
         int a;
         CP_CharImage tmp;

         if (Items == null)
            return false;

         if (quantity < 1)
            return false;

         // A resize to the current size is refused with false, so callers such as PasteAppend and
         // LoadBinary see no rebuild in that case.
         if (quantity == count)
            return false;

         // Every slot first gets a fresh image and the surviving prefix is pasted into it, so
         // growing leaves blank images at the end and shrinking drops the tail; e.g. 10 images
         // resized to 7 keep 0..6.
         CP_CharImage[] newArray = new CP_CharImage[quantity];

         for (a = 0; a < quantity; a++)
            newArray[a] = new CP_CharImage();

         for (a = 0; a < quantity && a < count; a++)
         {
            tmp = Items[a].Copy();
            newArray[a].PasteOver(tmp);
         }

         Items = newArray;
         count = quantity;

         // Shrinking can leave selectors past the new end, so they are pulled back here.
         ClipSelectors();

         return true;
      }

      public void ClipSelectors()
      {
         // Clamps each selector into 0..count-1; e.g. a Cs of 12 after shrinking to 8 images
         // becomes 7.
         Cs = Cs < 0 ? 0 : Cs > count - 1 ? count - 1 : Cs;
         Ca = Ca < 0 ? 0 : Ca > count - 1 ? count - 1 : Ca;
         Cb = Cb < 0 ? 0 : Cb > count - 1 ? count - 1 : Cb;

         // Unlike the SpaceItem setter, which falls back to 0, this clamps an out-of-range space
         // item to the last index.
         spaceItem = spaceItem < 0 ? 0 : spaceItem > count - 1 ? count - 1 : spaceItem;
      }

      ////////////////////////////////////////
      // Tools

      public void Reset()
      {
         Reset(0, count - 1);
      }

      public bool Reset(int a, int b)
      {
         int c;

         if (Items == null)
            return false;

         if (a < 0 || a >= count)
            return false;

         // b is clamped into a..count-1 while an out-of-range a is rejected; e.g. with count 10,
         // Reset(3, 50) resets 3..9 and Reset(5, 2) resets only 5.
         b = b < a ? a : b > count - 1 ? count - 1 : b;

         for (c = a; c <= b; c++)
            Items[c].Reset();

         return true;
      }

      public bool InsertBlanks(int n, int quantity, bool charModeECM)
      {
         if (Items == null)
            return false;

         // n must name an existing image, so this method cannot add blanks after the last one.
         if (n < 0 || n > count - 1)
            return false;

         if (quantity < 1)
            return false;

         // The ECM path adopts the combined array only when the splitter's insert reports success;
         // either way the method returns true once the arguments pass the checks.
         if (charModeECM)
         {
            CP_ECM_Splitter splitter;

            if ((splitter = new CP_ECM_Splitter(this)) != null)
            {
               if (splitter.InsertBlanks(n, quantity))
               {
                  CP_CharImageArray newImages = splitter.Combine();

                  Items = newImages.Items;
                  count = newImages.Count;

                  ClipSelectors();
               }
            }
         }
         else
         {
            CP_CharImageArray tmp;

            // Saves the tail n..end, blanks it, grows by quantity and pastes the tail back
            // quantity places later; e.g. count 10, n 4, quantity 2 moves images 4..9 to 6..11 and
            // leaves 4..5 blank.
            tmp = Copy(n, count - 1, false);

            Reset(n, count - 1); // Zero out area over, which tmp will be pasted

            Resize(count + quantity);
            PasteOver(tmp, n + quantity, false);
         }

         return true;
      }

      public bool Delete(int n, bool charModeECM)
      {
         int a;

         if (Items == null)
            return false;

         // A single remaining image is never deleted, so the array keeps at least one entry.
         if (count == 1)
            return false;

         if (n < 0 || n > count - 1)
            return false;

         if (charModeECM)
         {
            CP_ECM_Splitter dropper;

            if ((dropper = new CP_ECM_Splitter(this)) != null)
            {
               if (dropper.Delete(n))
               {
                  CP_CharImageArray newImages = dropper.Combine();

                  Items = newImages.Items;
                  count = newImages.Count;

                  ClipSelectors();
               }
            }
         }
         else
         {
            // Shifts references left over slot n, leaving the last reference in both final slots;
            // Resize then rebuilds the array one shorter from fresh copies, dropping that extra
            // reference.
            for (a = n; a < count - 1; a++)
               Items[a] = Items[a + 1];

            Resize(count - 1);
         }

         return true;
      }

      public bool Delete(int a, int b, bool charModeECM)
      {
         int i, newCount;

         if (Items == null)
            return false;

         if (count == 1)
            return false;

         if (a < 0 || a > count - 1)
            return false;

         b = b < a ? a : b > count - 1 ? count - 1 : b;

         // newCount is the number of images to remove, not the size left; removing every image is
         // refused.
         newCount = b - a + 1;

         if (newCount == count)
            return false;

         if (charModeECM)
         {
            CP_ECM_Splitter dropper;

            if ((dropper = new CP_ECM_Splitter(this)) != null)
            {
               if (dropper.Delete(a, b))
               {
                  CP_CharImageArray newImages = dropper.Combine();

                  Items = newImages.Items;
                  count = newImages.Count;

                  ClipSelectors();
               }
            }
         }
         else
         {
            // Moves the images after b down so they start at a; e.g. count 10, a 2, b 4 removes 3
            // images, copies 5..9 into 2..6 and resizes to 7.
            for (i = 0; i < (count - b - 1); i++)
               Items[a + i] = Items[b + i + 1];

            Resize(Count - newCount);
         }

         return true;
      }

      public CP_CharImage Cut(int n, bool charModeECM)
      {
         CP_CharImage image;

         if (Items == null)
            return null;

         if (count == 1)
            return null;
   
         if (n < 0 || n > count - 1)
            return null;

         // Taken before Delete because the deletion shifts later images into slot n.
         image = Items[n].Copy();

         Delete(n, charModeECM);

         return image;
      }

      public CP_CharImageArray Cut(int a, int b, bool charModeECM)
      {
         CP_CharImageArray array;

         if (Items == null)
            return null;

         if (a < 0 || a > count - 1)
            return null;

         b = b < a ? a : b > count - 1 ? count - 1 : b;

         // A range covering the whole array returns null, matching Delete's refusal to empty the
         // array.
         if (a == 0 && b == count - 1)
            return null;

         array = Copy(a, b, charModeECM);

         Delete(a, b, charModeECM);

         return array;
      }

      public CP_CharImageArray Copy(int a, int b, bool charModeECM)
      {
         int i;
         int newCount;
         CP_CharImage image;

         if (Items == null)
            return null;

         if (a < 0 || a > count - 1)
            return null;

         b = b < a ? a : b > count - 1 ? count - 1 : b;

         newCount = b - a + 1;

         // The constructor gives the result newCount blank images, each then overwritten from the
         // source range.
         CP_CharImageArray newArray = new CP_CharImageArray(newCount);

         if (charModeECM)
         {
            for (i = 0; i < newCount; i++)
            {
               image = Items[a + i].Copy();

               // In ECM mode an image above index 63 takes its Data from the image with the same
               // low six bits and keeps its own other fields; e.g. index 130 gets the Data of
               // image 130 & 63 = 2.
               if (a + i > 63)
               {
                  CP_CharImage tmp = Items[(a + i) & 63].Copy();
                  image.Data = tmp.Data;
               }

               newArray.Items[i].PasteOver(image);
            }
         }
         else
         {
            for (i = 0; i < newCount; i++)
            {
               image = Items[a + i].Copy();

               newArray.Items[i].PasteOver(image);
            }
         }

         return newArray;
      }

      public CP_CharImageArray Copy()
      {
         if (Items == null)
            return null;

         // Always a plain copy; the paste methods use it when the source is this same array.
         CP_CharImageArray array = Copy(0, count - 1, false);

         return array;
      }

      public bool PasteInsert(CP_CharImage image, int n, bool charModeECM)
      {
         if (Items == null || image == null)
            return false;
         
         // The blank opened at n then receives the image, so earlier image n and those after it
         // sit one place later.
         if (InsertBlanks(n, 1, charModeECM))
         {
            Items[n].PasteOver(image);
            return true;
         }

         return false;
      }

      public bool PasteInsert(CP_CharImageArray images, int n, bool charModeECM)
      {
         if (Items == null || images == null)
            return false;

         if (images.Items == null)
            return false;

         if (charModeECM)
         {
            CP_ECM_Splitter inserter;

            if ((inserter = new CP_ECM_Splitter(this)) != null)
            {
               // The combined array is adopted whatever the splitter's PasteInsert returns, and
               // the method then reports true.
               inserter.PasteInsert(images, n);

               CP_CharImageArray newImages = inserter.Combine();

               Items = newImages.Items;
               count = newImages.Count;

               ClipSelectors();

               return true;
            }
         }
         else
         {
            // Opens images.Count blanks at n, then writes the pasted images into them.
            if (InsertBlanks(n, images.Count, charModeECM))
            {
               PasteOver(images, n, false);
               return true;
            }
         }

         return false;
      }

      public bool PasteOver(CP_CharImage image, int n)
      {
         if (Items == null || image == null)
            return false;

         if (n < 0 || n > count - 1)
            return false;

         Items[n].PasteOver(image);

         return true;
      }

      public bool PasteOver(CP_CharImageArray images, int n, bool charModeECM)
      {
         int a;
         CP_CharImage image;

         if (Items == null || images == null)
            return false;

         if (images.Items == null)
            return false;

         if (n < 0 || n > count - 1)
            return false;

         if (charModeECM)
         {
            CP_ECM_Splitter replacer;

            if ((replacer = new CP_ECM_Splitter(this)) != null)
            {
               replacer.PasteOver(images, n);

               CP_CharImageArray newImages = replacer.Combine();

               Items = newImages.Items;
               count = newImages.Count;

               ClipSelectors();
            }
         }
         else
         {
            // It's necessary to copy all images in array b before pasting them
            // into array this, because array b may be a reference to array this.
            if (images == this)
               images = Copy();

            // Grows the array when the pasted block runs past the end; e.g. count 10, n 8 and five
            // images resize to 13 and fill 8..12.
            if (n + images.Count > count)
               Resize(n + images.Count);

            for (a = 0; a < images.Count && n + a < count; a++)
            {
               image = images.Items[a].Copy();
               Items[n + a].PasteOver(image);
            }
         }

         return true;
      }

      public bool PasteAppend(CP_CharImageArray images)
      {
         int a;
         CP_CharImage image;

         if (Items == null || images == null)
            return false;

         if (images.Items == null)
            return false;

         // It's necessary to copy all images in array b before appending them
         // to array this, because array b may be a reference to array this.
         if (images == this)
            images = Copy();

         if (!Resize(count + images.Count))
            return false;

         for (a = 0; a < images.Count; a++)
         {
            image = images.Items[a].Copy();
            // After Resize, count already includes the appended images, so count - images.Count is
            // the first new slot; e.g. 10 images plus 4 fill slots 10..13.
            Items[count - images.Count + a].PasteOver(image);
         }

         return true;
      }

      ////////////////////////////////////////
      // Crop

      public bool Crop(int a, int b, bool charModeECM)
      {
         if (Items == null)
            return false;

         if (a < 0 || a > count - 1)
            return false;

         b = b < a ? a : b > count - 1 ? count - 1 : b;

         CP_CharImageArray array;
         // Goes through Copy, so ECM bitmap sharing applies to the kept range. The selectors are
         // then reset to span the whole cropped array and the space item to 0.
         if ((array = Copy(a, b, charModeECM)) == null)
            return false;

         Items = array.Items;
         count = array.Count;
         
         Cs = Ca = 0;
         Cb = count - 1;

         spaceItem = 0;

         return true;
      }

      ////////////////////////////////////////
      // Transforms
      
      public bool Swap(int a, int b, bool charModeECM)
      {
         byte tmp;
         byte[] tmpData;
         CP_CharImage image;

         if (Items == null)
            return false;

         if (a == b)
            return false;

         if (a < 0 || a > count - 1)
            return false;

         if (b < 0 || b > count - 1)
            return false;

         if (charModeECM)
         {
            // ECM mode works on the base slots 0..63: it swaps their Data, then swaps attribute
            // bytes in every further group of 64 while both indices stay below Count. For example,
            // with Count 200, a 3 and b 70, Data of 3 and 6 is swapped and attributes at (3,6),
            // (67,70), (131,134) and (195,198).
            a &= 63;
            b &= 63;

            tmpData = Items[a].Data;

            Items[a].Data = Items[b].Data;
            Items[b].Data = tmpData;

            do
            {
               tmp = Items[a].GetAttributeByte();
               Items[a].SetAttributeByte(Items[b].GetAttributeByte());
               Items[b].SetAttributeByte(tmp);

               a += 64;
               b += 64;

               if (a >= Count)
                  break;
            } while (b < Count);
         }
         else
         {
            // Plain mode swaps the image references themselves.
            image = Items[a];
            Items[a] = Items[b];
            Items[b] = image;
         }

         return true;
      }

      public bool ReverseOrder(int a, int b)
      {
         int i, j;

         if (Items == null)
            return false;

         if (a < 0 || a > count - 1)
            return false;

         b = b < a ? a : b > count - 1 ? count - 1 : b;

         // Pairs are swapped from both ends inward and an odd middle stays put; e.g. a 2, b 6
         // gives j 2, swapping (2,6) and (3,5) and leaving 4.
         j = (b - a + 1) / 2;

         for (i = 0; i < j; i++)
            Swap(a + i, b - i, false);

         return true;
      }

      public bool Move(int a, int b)
      {
         if (Items == null)
            return false;

         if (a == b)
            return false;

         if (a < 0 || a > count - 1)
            return false;

         if (b < 0 || b > count - 1)
            return false;

         // Copies image a over b and clears a, so b's old contents are lost; this is not a swap.
         CP_CharImage image = Items[a].Copy();

         Items[b].PasteOver(image);
         Items[a].Clear();

         return true;
      }

      public bool ResetMaterials()
      {
         if (Items == null)
            return false;

         for (int a = 0; a < count; a++)
            Items[a].Material = 0;

         return true;
      }

      public bool ResetColours()
      {
         if (Items == null)
            return false;

         for (int a = 0; a < count; a++)
            Items[a].Colour = 3;

         return true;
      }

      public bool ResetColourInBlanks()
      {
         if (Items == null)
            return false;

         for (int a = 0; a < count; a++)
            if (Items[a].IsClear())
               Items[a].Colour = 3;

         return true;
      }

      public bool ResetUnusedColours(bool vicMcMode)
      {
         if (Items == null)
            return false;

         for (int a = 0; a < count; a++)
         {
            if (vicMcMode)
            {
               // When UsingNativeColour reports false, Colour becomes 11 in vicMcMode, with the
               // image's multicolour test passed through, or 3 otherwise with a single-colour
               // test.
               bool multicolourImage = Items[a].IsMulticolour();

               if (!Items[a].UsingNativeColour(multicolourImage))
                  Items[a].Colour = 11;
            }
            else
            {
               if (!Items[a].UsingNativeColour(false))
                  Items[a].Colour = 3;
            }
         }

         return true;
      }

      public int CountMaterials()
      {
         int a, b;
         byte tmp;
         bool[] materialsUsed = new bool[16];

         if (Items == null)
            return 0;

         for (a = 0; a < 16; a++)
            materialsUsed[a] = false;

         // Marks each material in a 16-entry table, so every Material must lie in 0..15. The
         // result is the number of distinct values; e.g. materials 0, 2, 2, 5 give 3.
         for (a = 0; a < count; a++)
         {
            tmp = Items[a].Material;
            materialsUsed[tmp] = true;
         }

         a = 0;
         b = 0;

         while (a < 16)
         {
            if (materialsUsed[a])
               b++;

            a++;
         }


         return b;
      }

      public int CountColours()
      {
         int a, b;
         byte tmp;
         bool[] coloursUsed = new bool[16];

         if (Items == null)
            return 0;

         for (a = 0; a < 16; a++)
            coloursUsed[a] = false;

         // Same distinct count over Colour, which must also lie in 0..15.
         for (a = 0; a < count; a++)
         {
            tmp = Items[a].Colour;
            coloursUsed[tmp] = true;
         }

         a = 0;
         b = 0;

         while (a < 16)
         {
            if (coloursUsed[a])
               b++;

            a++;
         }

         return b;
      }

      public bool CycleRangeBackward(int a, int b)
      {
         int i;

         if (Items == null)
            return false;

         if (a < 0 || a > count - 1)
            return false;

         b = b < a ? a : b > count - 1 ? count - 1 : b;

         // Rotates the range one place toward a; e.g. A,B,C,D over 0..3 becomes B,C,D,A.
         CP_CharImage image = Items[a].Copy();

         for (i = a; i < b; i++)
            Items[i].PasteOver(Items[i + 1]);

         Items[b].PasteOver(image);

         return true;
      }

      public bool CycleRangeForward(int a, int b)
      {
         int i;

         if (Items == null)
            return false;

         if (a < 0 || a > count - 1)
            return false;

         b = b < a ? a : b > count - 1 ? count - 1 : b;

         // Rotates the range one place toward b; e.g. A,B,C,D over 0..3 becomes D,A,B,C.
         CP_CharImage image = Items[b].Copy();

         for (i = b; i > a; i--)
            Items[i].PasteOver(Items[i - 1]);

         Items[a].PasteOver(image);

         return true;
      }

      ////////////////////////////////////////
      // Characters with attributes

      public bool AreDuplicates(int a, int b, bool careColour, bool careMaterial)
      {
         int i;

         if (Items == null)
            return false;

         // An image is never a duplicate of itself. Otherwise all eight Data bytes must match, and
         // colour and material count only when asked.
         if (a == b)
            return false;

         if (a < 0 || a > count - 1)
            return false;

         if (b < 0 || b > count - 1)
            return false;

         for (i = 0; i < 8; i++)
            if (Items[a].Data[i] != Items[b].Data[i])
               return false;

         if (careColour && Items[a].Colour != Items[b].Colour)
            return false;

         if (careMaterial && Items[a].Material != Items[b].Material)
            return false;

         return true;
      }

      public bool AreDuplicates(int n, CP_CharImage chr, bool careColour, bool careMaterial)
      {
         int i;

         if (Items == null || chr == null)
            return false;

         if (n < 0 || n > count - 1)
            return false;

         // Unlike the index overload, no self check applies, so equal bytes are enough even when
         // chr is the image at n.
         for (i = 0; i < 8; i++)
            if (Items[n].Data[i] != chr.Data[i])
               return false;

         if (careColour && Items[n].Colour != chr.Colour)
            return false;

         if (careMaterial && Items[n].Material != chr.Material)
            return false;

         return true;
      }

      public int[] RemoveDuplicates(bool careColour, bool careMaterial)
      {
         int a, b, c;

         // The output array, index into the original, and value the new index.
         int[] mappings;

         int lim;
         CP_CharImage[] temp;

         if (Items == null)
            return null;

         if (count < 2)
            return null;

         mappings = new int[count];

         for (a = 0; a < count; a++)
            mappings[a] = -1;

         lim = count;

         c = 0;

         // The first image of each group gets the next new index and later duplicates take the
         // same one; e.g. A,B,A,C give mappings 0,1,0,2 and keep A,B,C.
         for (a = 0; a < count; a++)
         {
            if (mappings[a] == -1)
            {
               mappings[a] = c++;

               for (b = a + 1; b < count; b++)
                  if (mappings[b] == -1 && AreDuplicates(a, b, careColour, careMaterial))
                     mappings[b] = mappings[a];
            }
         }

         temp = new CP_CharImage[c];

         c = 0;

         // New indices are handed out in order of first occurrence, so scanning for the next
         // expected index picks exactly the first image of each group.
         for (a = 0; a < count; a++)
            if (mappings[a] == c)
               temp[c++] = Items[a];

         Items = temp;

         // count still holds the old size here, so Resize sees a change and rebuilds Items as c
         // fresh images. When nothing was removed, Resize declines and temp already holds every
         // image in order.
         Resize(c);

         return mappings;
      }

      /// <summary>
      /// usedValues holds old indices to keep, each below count. Kept images keep their index
      /// order, and old indices not in the set map to -1. Returns null when the set is
      /// as large as the array.
      /// </summary>
      public int[] RemoveUnused(HashSet<uint> usedValues)
      {
         int a = 0;
         int[] newIndices;

         if (usedValues == null)
            return null;

         if (usedValues.Count == count)
            return null;

         var newItems = new CP_CharImage[usedValues.Count];

         newIndices = new int[count];

         for (a = 0; a < count; a++)
            newIndices[a] = -1;

         a = 0;

         // Sorted iteration keeps the kept images in ascending old order; e.g. count 5 and {4, 1}
         // give Items [old 1, old 4] and the table -1,0,-1,-1,1.
         foreach (uint index in new SortedSet<uint>(usedValues))
         {
            newItems[a] = Items[index];
            newIndices[index] = a;
            a++;
         }

         Items = newItems;
         count = usedValues.Count;

         ClipSelectors();

         return newIndices;
      }

      public int[] SortByMaterial()
      {
         if (Items == null)
            return null;

         int a, b, c;
         int[] indices;
         CP_CharImage[] temp = new CP_CharImage[count];
         indices = new int[count];

         a = 0;

         c = 0;

         // A stable bucket pass over materials 0..15 that keeps the original order within each
         // material; indices maps old position to new. For example, materials 2,0,2,1 put old
         // 1,3,0,2 first to last and give indices 2,0,3,1.
         while (a < 16)
         {
            for (b = 0; b < count; b++)
            {
               if (Items[b].Material == a)
               {
                  temp[c] = Items[b];
                  indices[b] = c;

                  c++;
               }
            }

            a++;
         }

         Items = temp;

         return indices;
      }

      public int[] SortByColour()
      {
         if (Items == null)
            return null;

         int a, b, c;
         int[] indices;
         CP_CharImage[] temp = new CP_CharImage[count];
         indices = new int[count];

         a = 0;

         c = 0;

         // Same stable bucket pass keyed on Colour; indices maps old position to new.
         while (a < 16)
         {
            for (b = 0; b < count; b++)
            {
               if (Items[b].Colour == a)
               {
                  temp[c] = Items[b];
                  indices[b] = c;

                  c++;
               }
            }

            a++;
         }

         Items = temp;

         return indices;
      }

      ////////////////////////////////////////
      // File Input / Output

      public bool SaveBinary(string path)
      {
         int a, b;

         FileStream outStream;

         if (Items == null || path == null)
            return false;

         // Only a failure to create the file returns false; the finally closes the stream even
         // when a write throws, and that exception still reaches the caller.
         try
         {
            outStream = File.Create(path);
         }
         catch
         {
            return false;
         }

         try
         {
            outStream.Seek(0, SeekOrigin.Begin);

            // Writes the eight Data bytes of each image back to back, so the file holds 8 × count
            // bytes.
            for (a = 0; a < count; a++)
               for (b = 0; b < 8; b++)
                  outStream.WriteByte(Items[a].Data[b]);
         }
         finally
         {
            outStream.Close();
         }

         return true;
      }

      public bool SaveBinaryAttribs(string path)
      {
         int a;

         FileStream outStream;

         if (Items == null || path == null)
            return false;

         try
         {
            outStream = File.Create(path);
         }
         catch
         {
            return false;
         }

         try
         {
            outStream.Seek(0, SeekOrigin.Begin);

            // One attribute byte per image, in index order, so the file holds count bytes.
            for (a = 0; a < count; a++)
               outStream.WriteByte(Items[a].GetAttributeByte());
         }
         finally
         {
            outStream.Close();
         }

         return true;
      }

      public int LoadBinary(string path)
      {
         int a, b, newCount;

         FileStream inStream;

         if (Items == null || path == null)
            return 0;

         try
         {
            inStream = File.OpenRead(path);
         }
         catch
         {
            return 0;
         }

         inStream.Seek(0, SeekOrigin.Begin);

         // Bytes beyond whole eight-byte groups are ignored; e.g. a 2050-byte file yields 256
         // images after skipping its first two bytes.
         newCount = (int)(inStream.Length / ((long)8));

         // A file shorter than eight bytes leaves the array untouched and returns 0, the same
         // value as a failed open.
         if (newCount > 0)
         {
            // Handle bad load addresses, which was a bug in earlier crap editors

            if (inStream.Length % ((long)8) == 2)
            {
               inStream.ReadByte();
               inStream.ReadByte();
            }

            // When newCount equals count, Resize declines and the existing images are overwritten
            // in place.
            Resize(newCount);

            for (a = 0; a < newCount; a++)
               for (b = 0; b < 8; b++)
                  Items[a].Data[b] = (byte)inStream.ReadByte();
         }

         inStream.Close();

         return newCount;
      }

      public bool LoadBinaryAttribs(string path)
      {
         int a, b;

         FileStream inStream;

         if (Items == null || path == null)
            return false;

         try
         {
            inStream = File.OpenRead(path);
         }
         catch
         {
            return false;
         }

         inStream.Seek(0, SeekOrigin.Begin);

         // An empty file returns false without touching any image.
         if (inStream.Length == 0)
         {
            inStream.Close();

            return false;
         }

         a = 0;
         
         // Reads until the file ends or every image has a byte; extra bytes are ignored, and
         // images past the end of a short file keep their attributes.
         while ((b = inStream.ReadByte()) != -1 && a < count)
            Items[a++].SetAttributeByte((byte)b);

         inStream.Close();

         return true;
      }
   }
}
