using System;
using Nordevan;

namespace Nordevan.Chars
{
    /// <summary>
    /// Break any quantity of characters into a number of sub-arrays of 64 chars each.
    /// This is all useful for ECM editing, since you can't have an abitrary number of
    /// chars in ECM.
    /// </summary>
    public class CP_ECM_Splitter
    {
        #region Fields
        /// <summary>
        /// Array of character-image arrays. Each with resepective quantity 64.
        /// </summary>
        public CP_CharImageArray[] SubArrays;
        #endregion

        #region Public methods
        /// <summary>
        /// Break one big character-image array into a bunch of smaller arrays with 64 char-images in each.
        /// </summary>
        /// <param name="charset"></param>
        public CP_ECM_Splitter (CP_CharImageArray charset)
        {
            // Rounds up to whole banks of 64. For example, 130 chars gives 2 full banks plus 1
            // partial, so 3 sub-arrays.
            int quantity = (charset.Count / 64);
            if ((charset.Count % 64) != 0) { quantity++; }
            SubArrays = new CP_CharImageArray[quantity];
            for (int i = 0; i < quantity; i++)
            {
                // Bank i covers chars i*64 to i*64+63. For the last bank this range can run past
                // charset.Count, and Copy decides how that tail is handled.
                SubArrays[i] = charset.Copy ((i * 64), (i * 64) + 63, false);
            }
        }

        /// <summary>
        /// Take all the subarrays and combine them into one, and DON'T trigger their events.
        /// </summary>
        /// <returns>One combined array, with all characters from the subarrays</returns>
        public CP_CharImageArray Combine ()
        {
            if (SubArrays == null) { return null; }
            //This must always modify an array in order to make it a multiple of 64, since this
            //is what the file format demands.
            
            // So first trim them to be 64 or smaller.
            for (int i = 0; i < SubArrays.Length; i++)
            {
                // After this pass and the next, every non-null bank holds exactly 64 chars. The
                // combined count is then 64 times the number of non-null banks.
                if ((SubArrays[i] != null) && (SubArrays[i].Count > 64))
                {
                    SubArrays[i].Resize (64);
                }
            }
            // And also resize them to 64 if they are less than 64.
            for (int i = 0; i < SubArrays.Length; i++)
            {
                if ((SubArrays[i] != null) && (SubArrays[i].Count < 64))
                { SubArrays[i].Resize (64); }
            }
            CP_CharImageArray p;
            // Copies the first bank so that the returned array is not the same object as
            // SubArrays[0]. A null first bank makes the whole combine fail, even if later banks
            // exist.
            if (SubArrays[0] != null) { p = SubArrays[0].Copy (); }
            else                      { return null ; }
            for (int i = 1; i < SubArrays.Length; i++)
            {
                // Null banks after the first are skipped, not padded, so later banks shift down by
                // 64 in the result.
                if (SubArrays[i] != null) { p.PasteAppend (SubArrays[i]); }
            }
            return p;
        }

        /// <summary>
        /// FlexiArray-based function.
        /// Insert blanks into all the subarrays to allow for even cell offsets,
        /// so you can access all of 256 chars. When Images are inserted, they,
        /// instantly overlay the images of the entire array.
        /// </summary>
        /// <param name="n">Insert cell</param>
        /// <param name="quantity">Number of blanks to insert</param>
        /// <returns></returns>
        public bool InsertBlanks (int n, int quantity)
        {
            if (SubArrays == null) { return false; }
            if ((n < 0) || (quantity < 1)) { return false; }
            // Keeps only the offset within a bank. For example, 70 becomes 6, so the same cell
            // position is edited in every bank.
            n &= 0x3F;      // no more,
            // than 64 characters in the subarray...
            for (int i = 0; i < SubArrays.Length; i++)
            {
                if (SubArrays[i] != null)
                {
                    SubArrays[i].InsertBlanks (n, quantity, false);
                }
            }
            return true;
        }

        /// <summary>
        /// FlexiArray-based function.
        /// Delete a character from all the subarrays to adjust even cell offsets back into an even range.
        /// When images are removed, they but overlay the images of the entire array.
        /// </summary>
        /// <param name="n">Remove cell</param>
        /// <returns></returns>
        public bool Delete (int n)
        {
            if (SubArrays == null) { return false; }
            if (n < 0) { return false; }
            // Same masking as InsertBlanks. An index in any bank maps to the same offset in all
            // banks.
            n &= 0x3F;      // no more,
            // than 64 characters in the subarray...
            for (int i = 0; i < SubArrays.Length; i++)
            {
                if (SubArrays[i] != null)
                {
                    SubArrays[i].Delete (n, false);
                }
            }
            return true;
        }

        /// <summary>
        /// FlexiArray-based function.
        /// Delete a range of characters from all the subarrays to adjust even cell offsets back into an even range.
        /// When images are removed, they but overlay the images of the entire array.
        /// </summary>
        /// <param name="m">first cell</param>
        /// <param name="n">last cell</param>
        /// <returns></returns>
        public bool Delete (int m, int n)
        {
            if (SubArrays == null) { return false; }
            // Masking happens before the comparison. For example, m=70 and n=75 become 6..11, and
            // m=-1 becomes 63, because negatives are not rejected here.
            m &= 0x3F; n &= 0x3F;    // no more,
            // A reversed range runs to the end of the bank instead. For example, m=10 and n=5
            // deletes 10..63.
            if (m > n) { n = 0x3F; } // than 64 characters in the subarray...
            for (int i = 0; i < SubArrays.Length; i++)
            {
                if (SubArrays[i] != null)
                {
                    SubArrays[i].Delete (m, n, false);
                }
            }
            return true;
        }

        /// <summary>
        /// FlexiArray-based function.
        /// Paste a character-image array at a certain location within all the subarrays to insert images at predetermined offsets.
        /// When images are inserted, they but overlay the images of the entire array.
        /// </summary>
        /// <param name="images">images to paste and insert in all the subarrays</param>
        /// <param name="n">Insert cell for all the paras</param>
        /// <returns></returns>
        public bool PasteInsert (CP_CharImageArray images, int n)
        {
            if (images == null) { return false; }
            if (SubArrays == null) { return false; }
            // Every bank receives its own paste of the same images at the same masked offset.
            n &= 0x3F;      // no more,
            // than 64 characters in the subarray...
            for (int i = 0; i < SubArrays.Length; i++)
            {
                if (SubArrays[i] != null)
                {
                    SubArrays[i].PasteInsert (images, n, false);
                }
            }
            return true;
        }

        /// <summary>
        /// FlexiArray-based function.
        /// Paste a character-image array at a certain location within all the subarrays to overwrite images at predetermined offsets.
        /// When images are overwritten, they but overlay the images of the entire array.
        /// </summary>
        /// <param name="images">images to paste and overwrite in all the subarrays</param>
        /// <param name="n">Start cell for all the paras</param>
        /// <returns></returns>
        public bool PasteOver (CP_CharImageArray images, int n)
        {
            if (images == null) { return false; }
            if (SubArrays == null) { return false; }
            // Same masking as PasteInsert. Each bank is overwritten at the same offset.
            n &= 0x3F;      // no more,
            // than 64 characters in the subarray...
            for (int i = 0; i < SubArrays.Length; i++)
            {
                if (SubArrays[i] != null)
                {
                    SubArrays[i].PasteOver (images, n, false);
                }
            }
            return true;
        }
        #endregion
    }
}
