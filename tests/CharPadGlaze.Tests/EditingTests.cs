using Nordevan;
using Nordevan.Chars;
using Xunit;

namespace CharPadGlaze.Tests
{
    /// <summary>
    /// Restructuring, power tools, undo, copy store, tiles, ECM banks, maps and char images.
    /// </summary>
    public class EditingTests
    {
        [Fact]
        public void UndoRedo_ClipsTheTileSelectionToTheRestoredTile()
        {
            CP_Project p = new CP_Project(16, 2, 4, 4, 10, 10);
            p.Tiles.Resize(2, 2);
            p.UndoRecorder.Add();

            Assert.True(p.UndoRecorder.Undo());
            Assert.Equal(4, p.Tiles.Width);
            CP_Tile tile = p.Tiles.Items[p.Tiles.Cs];
            tile.SelPointA = new SOLDENIA_Point(3, 3);
            tile.SelPointB = new SOLDENIA_Point(3, 2);

            Assert.True(p.UndoRecorder.Redo());
            tile = p.Tiles.Items[p.Tiles.Cs];
            Assert.Equal(2, p.Tiles.Width);
            Assert.Equal(1, tile.SelPointA.X);
            Assert.Equal(1, tile.SelPointA.Y);
            Assert.Equal(1, tile.SelPointB.X);
        }
    }
}
