/*
 * Holds a fixed set of tiles that all share one width and height, built up front by the
 * constructor. Every count and dimension is clamped to at least 1, so Area is never below 1.
 */
namespace Nordevan.Chars
{
   public class CP_XTileArray
   {
      public CP_XTile[] Items;
      private int count;
      private int width;
      private int height;

      public int Count
      {
         get { return count; }
      }

      public int Width
      {
         get { return width; }
      }

      public int Height
      {
         get { return height; }
      }

      public int Area
      {
         get { return height * width; }
      }

      public CP_XTileArray(int quantity, int tileWidth, int tileHeight)
      {
         int a;

         // Clamping keeps Items non-empty; e.g. arguments (0, 3, -2) give one 3 × 1 tile.
         quantity = quantity < 1 ? 1 : quantity;
         tileWidth = tileWidth < 1 ? 1 : tileWidth;
         tileHeight = tileHeight < 1 ? 1 : tileHeight;

         Items = new CP_XTile[quantity];

         for (a = 0; a < quantity; a++)
            Items[a] = new CP_XTile(tileWidth, tileHeight);

         count = quantity;

         width = tileWidth;
         height = tileHeight;
      }
   }
}
