/*
 * Tests the editor through its public calls and through MouseEditor's synthetic mouse events, and
 * tests Tilemap directly for PasteTo, Clone and ToBitmap. Most tests start from NewEditor's 8 x 6
 * map, where each number traces back to its source cell: cell (x, y) holds 1 + x + 8y, and 0 marks
 * the default tile. Some tests check editor events by collecting their arguments in handlers. The
 * assembly attribute runs the tests one at a time.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using TilemapEditor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A tile told apart by its number, drawn as that grey.
    /// </summary>
    public class NumberTile : Tile
    {
        /// <summary>
        /// This field is public and mutable so that tests can change a tile's drawing after it is
        /// placed.
        /// </summary>
        public int Number;
        /// <summary>
        /// Defaults to 8, Tilemap's starting tile size; the paint test uses 16.
        /// </summary>
        private int size;

        public NumberTile(int number, int size = 8)
        {
            Number = number;
            this.size = size;
        }

        public override Bitmap GenerateBitmap()
        {
            Bitmap b = new Bitmap(size, size);
            using (Graphics g = Graphics.FromImage(b))
            {
                // Number fills all three channels, so reading R back from a pixel gives the tile's
                // number. Color.FromArgb accepts only 0 to 255, and NewEditor's largest number is
                // 48.
                g.Clear(Color.FromArgb(Number, Number, Number));
            }
            return b;
        }
    }

    /// <summary>
    /// An editor that the tests drive with the mouse, in tile coordinates.
    /// </summary>
    public class MouseEditor : TilemapEditor.TilemapEditor
    {
        /// <summary>
        /// These helpers call the protected handlers directly, so no real mouse is needed.
        /// </summary>
        public void Down(MouseButtons button, int x, int y) { OnMouseDown(At(button, x, y)); }
        public void MoveTo(MouseButtons button, int x, int y) { OnMouseMove(At(button, x, y)); }
        public void Up(MouseButtons button, int x, int y) { OnMouseUp(At(button, x, y)); }
        public void PaintTo(Graphics g) { OnPaint(new PaintEventArgs(g, ClientRectangle)); }

        private MouseEventArgs At(MouseButtons button, int x, int y)
        {
            // Turns a tile coordinate into the pixel 4 in from that tile's corner: tile (2, 1)
            // with 8-pixel tiles becomes (20, 12).
            return new MouseEventArgs(button, 1, x * TilePixelSize + 4, y * TilePixelSize + 4, 0);
        }
    }

    public class TilemapEditorTests
    {
        /// <summary>
        /// An 8 x 6 editor whose tile (x, y) is numbered 1 + x + 8y; its default tile is 0.
        /// </summary>
        internal static MouseEditor NewEditor()
        {
            MouseEditor editor = new MouseEditor();
            editor.RepeatTilemap = false;
            editor.DefaultTile = new NumberTile(0);
            editor.ResizeTilemap(8, 6);
            for (int y = 0; y < 6; y++)
                for (int x = 0; x < 8; x++)
                    editor.SetTileAt(x, y, new NumberTile(1 + x + 8 * y));
            return editor;
        }

        internal static int At(TilemapEditor.TilemapEditor editor, int x, int y)
        {
            // The cast turns a null cell into a NullReferenceException instead of a number.
            return ((NumberTile)editor.GetTileAt(x, y)).Number;
        }

        [Fact]
        public void SelectTilesLiftsTheRangeAndRaisesTilesSelected()
        {
            MouseEditor editor = NewEditor();
            Tilemap selected = null;
            editor.TilesSelected += (s, e) => selected = e.Tilemap;

            // Covers columns 1 to 2 and rows 1 to 3. The selection's cell (1, 2) therefore comes
            // from editor cell (2, 3), which holds 1 + 2 + 24 = 27.
            editor.SelectTiles(new Rectangle(1, 1, 2, 3));

            Assert.Same(editor.GetSelectedTiles(), selected);
            Assert.Equal(new Size(2, 3), new Size(selected.TileCountX, selected.TileCountY));
            Assert.Equal(1 + 2 + 8 * 3, ((NumberTile)selected.GetAt(1, 2)).Number);
            Assert.True(editor.TilesAreSelected);
        }

        [Fact]
        public void DraggingOutAndThenDraggingTheSelectionMovesItsTiles()
        {
            MouseEditor editor = NewEditor();
            // A drag from tile (1, 1) to (2, 2) is expected to select 2 x 2, with both end tiles
            // included.
            editor.Down(MouseButtons.Left, 1, 1);
            editor.MoveTo(MouseButtons.Left, 2, 2);
            editor.Up(MouseButtons.Left, 2, 2);
            Assert.Equal(new Rectangle(1, 1, 2, 2), editor.GetSelectedTilesBoundary());

            // Pressing inside the selection and moving 3 right and 2 down drags it. Once
            // DeselectTiles places it, tile 10 lands on (4, 3) and tile 19 on (5, 4), and the
            // emptied (1, 1) holds 0.
            editor.Down(MouseButtons.Left, 1, 1);
            editor.MoveTo(MouseButtons.Left, 4, 3);
            editor.Up(MouseButtons.Left, 4, 3);
            editor.DeselectTiles();

            Assert.Equal(1 + 1 + 8, At(editor, 4, 3));
            Assert.Equal(1 + 2 + 16, At(editor, 5, 4));
            Assert.Equal(0, At(editor, 1, 1));
        }

        [Fact]
        public void CopyThenPasteLaysACopyAtTheHoveredTile()
        {
            MouseEditor editor = NewEditor();
            editor.SelectTiles(new Rectangle(0, 0, 2, 1));
            editor.CopyTiles();
            // Moving with no button only sets the hovered tile, which PasteTiles takes as the
            // paste's top-left.
            editor.MoveTo(MouseButtons.None, 5, 4);
            editor.PasteTiles();
            editor.DeselectTiles();

            Assert.Equal(new[] { 1, 2, 1, 2 }, new[] { At(editor, 0, 0), At(editor, 1, 0), At(editor, 5, 4), At(editor, 6, 4) });
            // The paste must lay a separate object, not the copied tile itself.
            Assert.NotSame(editor.GetTileAt(0, 0), editor.GetTileAt(5, 4));
        }

        [Fact]
        public void CutEmptiesTheRangeAndKeepsItsTilesForPaste()
        {
            MouseEditor editor = NewEditor();
            editor.SelectTiles(new Rectangle(2, 0, 1, 2));
            editor.CutTiles();
            // Cut leaves the default 0 in both cells it took.
            Assert.Equal(new[] { 0, 0 }, new[] { At(editor, 2, 0), At(editor, 2, 1) });

            editor.MoveTo(MouseButtons.None, 7, 4);
            editor.PasteTiles();
            editor.DeselectTiles();
            // Column 2's tiles 3 and 11 land on column 7, rows 4 and 5.
            Assert.Equal(new[] { 3, 11 }, new[] { At(editor, 7, 4), At(editor, 7, 5) });
        }

        [Fact]
        public void DeleteEmptiesTheSelectedRange()
        {
            MouseEditor editor = NewEditor();
            editor.SelectTiles(new Rectangle(0, 1, 2, 1));
            editor.DeleteTiles();
            editor.DeselectTiles();

            // Cell (2, 1) lies outside the range and keeps 1 + 2 + 8 = 11.
            Assert.Equal(new[] { 0, 0, 11 }, new[] { At(editor, 0, 1), At(editor, 1, 1), At(editor, 2, 1) });
        }

        [Fact]
        public void FlipsMirrorTheSelection()
        {
            MouseEditor editor = NewEditor();
            editor.SelectTiles(new Rectangle(0, 0, 3, 2));
            editor.FlipSelectionHorizontally();
            // The horizontal flip turns row 0 from 1, 2, 3 into 3, 2, 1, and row 1 from 9, 10, 11
            // into 11, 10, 9.
            Assert.Equal(new[] { 3, 2, 1, 11 }, new[] { At(editor, 0, 0), At(editor, 1, 0), At(editor, 2, 0), At(editor, 0, 1) });

            editor.FlipSelectionVertically();
            // The vertical flip then swaps the two rows, so column 0 reads 11 over 3.
            Assert.Equal(new[] { 11, 3 }, new[] { At(editor, 0, 0), At(editor, 0, 1) });
        }

        [Fact]
        public void UndoRestoresTheMapBeforeTheAction()
        {
            MouseEditor editor = NewEditor();
            editor.AllowUndo();
            // Delete takes the only backup, so after one Undo none is left and CanUndo is false.
            editor.UndoableActionOccurred += (s, e) => editor.BackupToUndo();
            editor.SelectTiles(new Rectangle(3, 3, 2, 2));
            editor.DeleteTiles();
            Assert.Equal(0, At(editor, 4, 4));

            editor.Undo();
            editor.DeselectTiles();

            // Cell (4, 4) holds its original tile again: 1 + 4 + 32 = 37.
            Assert.Equal(1 + 4 + 32, At(editor, 4, 4));
            Assert.False(editor.CanUndo());
        }

        [Fact]
        public void RequestAllTileUpdateTakesTheTileThatTheHandlerLeaves()
        {
            MouseEditor editor = NewEditor();
            // Only (2, 3) is replaced; the handler leaves (1, 3)'s 1 + 1 + 24 = 26 as it was.
            editor.TilePropertyUpdate += (s, e) =>
            {
                if ((e.X == 2) && (e.Y == 3))
                    e.Tile = new NumberTile(99);
            };

            editor.RequestAllTileUpdate();

            Assert.Equal(new[] { 99, 1 + 1 + 24 }, new[] { At(editor, 2, 3), At(editor, 1, 3) });
        }

        [Fact]
        public void ResizeTilemapKeepsTheOverlapAndFillsNewCellsWithTheDefault()
        {
            MouseEditor editor = NewEditor();
            // Shrinking first drops (3, 1)'s 12, so growing back fills it with the default 0,
            // while (2, 1)'s 11 survives.
            editor.ResizeTilemap(3, 2);
            editor.ResizeTilemap(10, 4);

            Assert.Equal(new Size(10, 4), new Size(editor.TileCountX, editor.TileCountY));
            Assert.Equal(new[] { 1 + 2 + 8, 0, 0 }, new[] { At(editor, 2, 1), At(editor, 3, 1), At(editor, 9, 3) });
        }

        [Fact]
        public void PasteToSkipsCellsOutsideTheTargetAndWritesWhatTheHandlerLeaves()
        {
            Tilemap source = new Tilemap();
            source.Resize(2, 2);
            source.SetAt(0, 0, new NumberTile(5));
            // At offset (3, 3) in a 4 x 4 target, only source (0, 0) lands inside. The three null
            // source cells fall at column or row 4 and are skipped, so this cast never sees null,
            // and the 5 is written as 6.
            source.TilePasteUpdate += (s, e) => e.Tile = new NumberTile(((NumberTile)e.Tile).Number + 1);
            Tilemap target = new Tilemap();
            target.DefaultTile = new NumberTile(7);
            target.Resize(4, 4);

            source.PasteTo(target, 3, 3);

            Assert.Equal(6, ((NumberTile)target.GetAt(3, 3)).Number);
            // Target cells the paste does not reach keep the default 7.
            Assert.Equal(7, ((NumberTile)target.GetAt(2, 3)).Number);
        }

        [Fact]
        public void CloneSharesNoTile()
        {
            Tilemap map = new Tilemap();
            map.Resize(1, 1);
            map.SetAt(0, 0, new NumberTile(4));

            Tilemap copy = map.Clone();
            ((NumberTile)copy.GetAt(0, 0)).Number = 9;

            // The copy's tile is a clone, so setting its Number to 9 leaves the original at 4.
            Assert.Equal(4, ((NumberTile)map.GetAt(0, 0)).Number);
        }

        [Fact]
        public void ToBitmapShowsSetTilesAndRedrawsChangedDrawingOnlyAfterAFullRefresh()
        {
            Tilemap map = new Tilemap();
            map.Resize(2, 1);
            NumberTile tile = new NumberTile(10);
            map.SetAt(0, 0, tile);
            // Pixel (12, 4) lies in cell 1, which Resize left null, so it stays transparent with
            // alpha 0.
            Assert.Equal(0, map.ToBitmap().GetPixel(12, 4).A);

            map.SetAt(1, 0, new NumberTile(20));
            // Only cell 1 is marked changed; changing tile 0's Number marks nothing, so cell 0
            // keeps its old 10.
            tile.Number = 30;
            Bitmap b = map.ToBitmap();
            Assert.Equal(new[] { 10, 20 }, new int[] { b.GetPixel(4, 4).R, b.GetPixel(12, 4).R });

            // A full refresh redraws every cell, which picks up the 30.
            map.SetToFullRefresh();
            Assert.Equal(30, map.ToBitmap().GetPixel(4, 4).R);
        }

        [Fact]
        public void PaintingEndsForAnEmptyMapAndLeavesOnlyTheSelectionOutOfTheBaseMap()
        {
            MouseEditor empty = new MouseEditor();
            // Not disposed, as a paint that never ends would go on using it.
            Graphics emptyGraphics = Graphics.FromImage(new Bitmap(64, 64));
            // The empty editor is painted on another thread with a 5-second limit, so a paint that
            // never returns fails the test instead of hanging the run.
            Assert.True(Task.Run(() => empty.PaintTo(emptyGraphics)).Wait(5000));

            using (Bitmap b = new Bitmap(64, 64))
            using (Graphics g = Graphics.FromImage(b))
            {
                MouseEditor editor = new MouseEditor();
                // With 16-pixel tiles, tile (x, y) is drawn as 10 * (1 + x + 3y): (0, 0) is 10 and
                // (1, 1) is 50.
                editor.TilePixelSize = 16;
                editor.ResizeTilemap(3, 3);
                for (int y = 0; y < 3; y++)
                    for (int x = 0; x < 3; x++)
                        editor.SetTileAt(x, y, new NumberTile(10 * (1 + x + 3 * y), 16));
                editor.SelectTiles(new Rectangle(1, 1, 1, 1));
                editor.PaintTo(g);
                // Pixel (12, 12) lies in tile (0, 0), and (20, 20) lies in the selected tile (1,
                // 1), which must still show its own 50.
                Assert.Equal(new[] { 10, 50 }, new int[] { b.GetPixel(12, 12).R, b.GetPixel(20, 20).R });
            }
        }

        [Fact]
        public void RightClickInsideTheSelectionOpensTheMenuWhoseFlipItemFlips()
        {
            MouseEditor editor = NewEditor();
            using (Form form = new Form())
            {
                form.Controls.Add(editor);
                // The form is shown so that the context menu can become visible.
                form.Show();
                editor.SelectTiles(new Rectangle(0, 0, 2, 1));
                editor.Down(MouseButtons.Right, 1, 0);

                // The menu is read from the private contextMenuStrip field by reflection; if that
                // field is renamed, this call fails.
                ContextMenuStrip menu = (ContextMenuStrip)typeof(TilemapEditor.TilemapEditor)
                    .GetField("contextMenuStrip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);
                Assert.True(menu.Visible);
                // The item is found by its Name key, so the key must match the editor's item name.
                menu.Items["flipHorizontallyToolStripMenuItem"].PerformClick();
                Assert.Equal(new[] { 2, 1 }, new[] { At(editor, 0, 0), At(editor, 1, 0) });
            }
        }

        [Fact]
        public void PlacingAMovedSelectionRaisesTilesSolidPastePerTile()
        {
            MouseEditor editor = NewEditor();
            editor.Down(MouseButtons.Left, 1, 1);
            // A press at (1, 1) and a release at (2, 1) select the two tiles 10 and 11.
            editor.Up(MouseButtons.Left, 2, 1);
            editor.Down(MouseButtons.Left, 1, 1);
            editor.MoveTo(MouseButtons.Left, 4, 3);
            editor.Up(MouseButtons.Left, 4, 3);
            List<TileMoveEventArgs> pastes = new List<TileMoveEventArgs>();
            // The handler is attached after the drag, so it counts only the placement that
            // DeselectTiles makes.
            editor.TilesSolidPaste += (s, e) => pastes.Add(e);

            editor.DeselectTiles();

            Assert.Equal(2, pastes.Count);
            // The second paste is tile 11 placed at (5, 3), over the map's own tile 1 + 5 + 24 =
            // 30.
            Assert.Equal(new[] { 1 + 5 + 24, 1 + 2 + 8, 5, 3 }, new[] { ((NumberTile)pastes[1].BottomTile).Number,
                ((NumberTile)pastes[1].TopTile).Number, pastes[1].TilePoint.X, pastes[1].TilePoint.Y });
        }

        [Fact]
        public void TheRightClickStampRaisesNoTilesSolidPaste()
        {
            MouseEditor editor = NewEditor();
            editor.Down(MouseButtons.Left, 1, 1);
            editor.Up(MouseButtons.Left, 2, 1);
            int pastes = 0;
            editor.TilesSolidPaste += (s, e) => pastes++;

            editor.MoveTo(MouseButtons.None, 6, 4);
            // The right click at the hovered (6, 4) stamps a copy of the selection there; (1, 1)
            // keeps its 10.
            editor.Down(MouseButtons.Right, 6, 4);

            Assert.Equal(0, pastes);
            Assert.Equal(new[] { 1 + 1 + 8, 1 + 1 + 8 }, new[] { At(editor, 1, 1), At(editor, 6, 4) });
        }
    }
}
