using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace TilemapEditor
{
    /// <summary>
    /// A control for viewing, selecting and editing the tiles of a tilemap.
    /// </summary>
    public class TilemapEditor : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Normal changes to Selecting while dragging out a range, and to Selected once the range
        /// is lifted. Selected changes to Moving while the floating tiles are dragged, then back to
        /// Selected.
        /// </summary>
        private enum SelectedTileStatus
        {
            Normal,
            Selecting,
            Selected,
            Moving
        };
        /// <summary>
        /// Only TilesWereMoved and TilesWereCopied lead to move details in
        /// DoTileMoveAndCopyUpdates.
        /// </summary>
        private enum PasteCause
        {
            Unknown,
            Internal,
            TilesWereMoved,
            TilesWereCopied,
            Nothing
        }
        private double magnification = 1;
        private Tilemap selectedTilemap;
        private Tilemap clipboardTilemap;
        private Rectangle selectedTileRange = Rectangle.Empty;
        private Rectangle originalTileRange = Rectangle.Empty;
        private Tilemap baseTilemap = new Tilemap();
        private Point currentMouseTilePoint = new Point(-1, -1);
        private Point currentMouseActualPoint = new Point(-1, -1);
        private Point tileSelectStart;
        private Point tileSelectEnd;
        private SelectedTileStatus selectedTileStatus;
        private Point selectedTileDragAnchor;
        private Color backgroundColorTop = Color.FromArgb(unchecked ((int)0xff000060));
        private Color backgroundColorBottom = Color.FromArgb(unchecked((int)0xff0000ff));
        public System.Windows.Forms.Timer refreshTimer = new System.Windows.Forms.Timer();
        private bool userCanModify = true;
        /// <summary>
        /// False until AllowUndo is called, so no undo events or snapshots happen before then.
        /// </summary>
        private bool okayForUndos = false;
        private bool autoMagnification = false;
        private PasteCause currentMovedTileMethod = PasteCause.Unknown;
        /// <summary>
        /// Stays paired entry for entry with undoSelectionRangeStack.
        /// </summary>
        private Stack undoTileStack = new Stack();
        private Stack undoSelectionRangeStack = new Stack();
        private bool repeatTilemap = true;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem flipHorizontallyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem flipVerticallyToolStripMenuItem;

        /// <summary>
        /// Tells us when the underlying tilemap was updated, and allows us to change
        /// tiles to avoid logical problems (ie: optimizing)
        /// </summary>
        [Browsable(true)]
        [Description("Called whenever the editor updates a tile.")]
        public event TileEventHandler TilePropertyUpdate;
        /// <summary>
        /// Called whenever a tile was hovered over by the mouse.
        /// </summary>
        [Browsable(true)]
        [Description("Called whenever a tile is hovered over with the mouse.")]
        public event TileHoverEventHandler TileHover;
        /// <summary>
        /// Called whenever a group of tiles was selected
        /// </summary>
        [Browsable(true)]
        [Description("Called whenever a group of tiles are selected for any reason.")]
        public event TilesSelectedEventHandler TilesSelected;
        [Browsable(true)]
        [Description("Called while the user is selecting a group of tiles or if the selection is cleared.")]
        public event TilesSelectingEventHandler TilesSelecting;
        /// <summary>
        /// Called whenever tiles are pasted onto the control, but not 'finalized',
        /// to allow the user to reject the paste.
        /// </summary>
        [Browsable(true)]
        [Description("Called whenever tiles are pasted onto the control, but not \"finalized\".")]
        public event TileFloatPasteEventHandler TilesFloatPaste;
        /// <summary>
        /// Called for each tile of a moved or copied selection when it is placed into the
        /// underlying tilemap, with the tile it lands on.
        /// </summary>
        [Browsable(true)]
        [Description("Called for each tile whenever moved or copied tiles are placed into the map.")]
        public event TileSolidPasteEventHandler TilesSolidPaste;
        /// <summary>
        /// Called when the control performs an action that can be undone.
        /// </summary>
        [Browsable(true)]
        [Description("Called when an action that can be undone has just been performed.")]
        public event EventHandler UndoableActionOccurred;
        /// <summary>
        /// Called whenever the selection changes for any reason.
        /// </summary>
        [Browsable(true)]
        [Description("Called when the selection of tiles has been changed for any reason. Compare TilesSelected, which only fires on selection.")]
        public event EventHandler SelectionChanged;
        /// <summary>
        /// Called whenever the Context Menu should be activated on the right-click of
        /// a group of selected tiles.
        /// </summary>
        [Browsable(true)]
        [Description("Called to request that the user display a context menu for the selected tiles.")]
        public event EventHandler SelectedTilesContextMenuShow;
        /// <summary>
        /// Called whenever the underlying tilemap was updated.
        /// </summary>
        /// <param name="e">Details the event.</param>
        protected virtual void OnTilePropertyUpdate(TileEventArgs e)
        {
            if (TilePropertyUpdate != null)
                TilePropertyUpdate(this, e);
        }
        /// <summary>
        /// Called to "hint" to the user of the tile that is at the current hover
        /// point.
        /// </summary>
        /// <param name="e">Information about the hover action</param>
        protected virtual void OnTileHover(TileHoverEventArgs e)
        {
            if (TileHover != null)
                TileHover(this, e);
        }
        /// <summary>
        /// Called after a tile was selected.
        /// </summary>
        /// <param name="e">Information about the selected tile</param>
        protected virtual void OnTilesSelected(TilesSelectedEventArgs e)
        {
            if (TilesSelected != null)
                TilesSelected(this, e);
        }
        /// <summary>
        /// Called while the user is selecting tiles or an existing selection was cleared.
        /// </summary>
        /// <param name="e">Information about the selected tile</param>
        protected virtual void OnTilesSelecting(TilesSelectingEventArgs e)
        {
            if (TilesSelecting != null)
                TilesSelecting(this, e);
        }
        /// <summary>
        /// Called whenever an undoable action has been performed.
        /// </summary>
        /// <param name="e">Generic event args.</param>
        protected virtual void OnUndoableActionOccurred(EventArgs e)
        {
            if (UndoableActionOccurred != null)
                UndoableActionOccurred(this, e);
        }
        /// <summary>
        /// Called whenever the selection -- any kind of it -- changes
        /// </summary>
        /// <param name="e">Generic event data</param>
        protected virtual void OnSelectionChanged(EventArgs e)
        {
            if (SelectionChanged != null)
                SelectionChanged(this, e);
        }
        /// <summary>
        /// Called whenever tiles are "pasted" by moving the selection around, however
        /// the tiles are not "finalized" until follow-up.  Useful for allowing the
        /// user to cancel the pasting operation in the middle of it.
        /// </summary>
        /// <param name="e">Details the floating paste event, including the potential to
        /// allow it to be cancelled.</param>
        protected virtual void OnTilesFloatPaste(TileFloatPasteEventArgs e)
        {
            if (TilesFloatPaste != null)
                TilesFloatPaste(this, e);
        }
        /// <summary>
        /// Called for each tile of a moved or copied selection as it is placed.
        /// </summary>
        /// <param name="e">The tile underneath, the tile placed and its position.</param>
        protected virtual void OnTilesSolidPaste(TileMoveEventArgs e)
        {
            if (TilesSolidPaste != null)
                TilesSolidPaste(this, e);
        }
        /// <summary>
        /// Called - if it is connected - when the context menu should be shown.
        /// </summary>
        /// <param name="e">Generic event data.</param>
        protected virtual void OnSelectedTilesContextMenuShow(EventArgs e)
        {
            if (SelectedTilesContextMenuShow != null)
                SelectedTilesContextMenuShow(this, e);
        }

        public TilemapEditor()
        {
            // This call is required by the Windows.Forms Form Designer.
            InitializeComponent();

            // Refresh runs on every mouse move and timer tick, and double buffering keeps these
            // repaints from flickering.
            this.DoubleBuffered = true;
            refreshTimer.Tick += new EventHandler(RefreshTimer_Tick);
            baseTilemap.TilePasteUpdate += new TileEventHandler(TilemapPasteCallback);
            // Tag must hold a boxed int from the start, since the tick handler and painting both
            // unbox it with (int).
            refreshTimer.Tag = 0;
        }
        /// <summary>
        /// Clear the map, leaving a completely void editor.
        /// </summary>
        public void Clear()
        {
            baseTilemap.Clear();
        }

        public void SetToFullRefresh()
        {
            if (baseTilemap != null)
            {
                baseTilemap.SetToFullRefresh();
            }
            if (selectedTilemap != null)
            {
                selectedTilemap.SetToFullRefresh();
            }
        } 
        /// <summary>
        /// Replaces the underlying tilemap.
        /// </summary>
        /// <param name="t">The new underlying tilemap</param>
        public void SetTilemap(Tilemap t)
        {
            AskForUndo();
            DeselectTiles();
            // Deselecting first places the floating tiles into the old map rather than the new
            // one.
            baseTilemap = t;
        }
        /// <summary>
        /// Highlights a tile at the specified point
        /// </summary>
        /// <param name="p">The location in tiles</param>
        public void HighlightTile(Point p)
        {
            HighlightTile(p.X, p.Y);
        }
        public void HighlightTile(int x, int y)
        {
            currentMouseTilePoint.X = x;
            currentMouseTilePoint.Y = y;
            Refresh();
        }
        /// <summary>
        /// Given the current composite nature of selecting and putting tiles in the
        /// editor, this gets the whole tilemap.  (Ie: Composites the
        /// selected tiles.)
        /// </summary>
        /// <returns>The composite tile map</returns>
        private Tilemap CreateCompositeTilemap()
        {
            // Pastes onto a clone, so the base map is left unchanged.
            Tilemap returnable = this.baseTilemap.Clone();
            if ((selectedTilemap != null))
            {
                selectedTilemap.PasteTo(returnable, selectedTileRange.X, selectedTileRange.Y);
            }
            return returnable;
        }
        /// <summary>
        /// Gets the tile belonging to the composite tilemap at the specified location.
        /// </summary>
        /// <param name="x">The X location in tile coordinates</param>
        /// <param name="y">The Y location in tile coordinates</param>
        /// <returns></returns>
        private Tile GetTileAtComposite(int x, int y)
        {
            // The floating selection is checked first because it covers the base map. It can also
            // answer for points outside the map when the selection was dragged past the edge. An
            // empty range contains no point.
            if ((x >= selectedTileRange.X) && (x < selectedTileRange.Right) && (y >= selectedTileRange.Y) && (y < selectedTileRange.Bottom))
                return selectedTilemap.GetAt(x - selectedTileRange.X, y - selectedTileRange.Y);
            if ((x >= 0) && (y >= 0) && (x < TileCountX) && (y < TileCountY))
                return baseTilemap.GetAt(x, y);
            return null;
        }
        /// <summary>
        /// Gets a tile at a location specified relative to the composite tilemap.
        /// </summary>
        /// <param name="x">The X location in tile coordinates</param>
        /// <param name="y">The Y location in tile coordinates</param>
        /// <returns>The tile at the specified spot (or null)</returns>
        public Tile GetTileAt(int x, int y)
        {
            return GetTileAtComposite(x, y);
        }
        /// <summary>
        /// Sets a tile at a location specified.
        /// </summary>
        /// <param name="x">The X location in tile coordinates</param>
        /// <param name="y">The Y location in tile coordinates</param>
        public void SetTileAt(int x, int y, Tile tile)
        {
            baseTilemap.SetAt(x, y, tile);
        }
        /// <summary>
        /// Sets a tilemap at a location that was specified.
        /// </summary>
        /// <param name="x">The X location to set the tilemap</param>
        /// <param name="y">The Y location to set the tilemap</param>
        /// <param name="tilemap">The tilemap to set</param>
        public void SetTilemapAt(int x, int y, Tilemap tilemap)
        {
            int tpX = 0;
            int tpY = 0;
            for (Point tp = new Point(x, y); tp.Y < tilemap.TileCountY + y; tp.Y++)
            {
                for (tp.X = x; tp.X < tilemap.TileCountX + x; tp.X++)
                {
                    // Source tiles that fall past the right or bottom of the map are skipped. tpX
                    // and tpY still advance so they stay aligned with the source.
                    if ((tp.X < TileCountX) && (tp.Y < TileCountY))
                    {
                        // Each tile is cloned, so the map does not share tile objects with the
                        // source tilemap.
                        SetTileAt(tp.X, tp.Y, (Tile)(tilemap.GetAt(tpX, tpY).Clone()));
                    }
                    tpX++;
                }
                tpX = 0;
                tpY++;
            }
            // Ends with the pasted area selected, which lifts it into a floating selection.
            SelectTiles(new Rectangle(x, y, tilemap.TileCountX, tilemap.TileCountY));
        }
        /// <summary>
        /// Setup the tilemap editor to float the specified tiles while pasting, and when
        /// the pasting is okay, to paste the tilemap.
        /// </summary>
        /// <param name="x">The X location to set the tilemap</param>
        /// <param name="y">The Y location to set the tilemap</param>
        /// <param name="tilemap">The tilemap to set</param>
        public void SetSelectedTilemap(int x, int y, Tilemap tilemap)
        {
            // The previous floating selection is committed before it is replaced, so those tiles
            // are not lost.
            PlaceSelectedTiles(true);
            // A clone, so later changes to the caller's map do not reach the floating tiles.
            selectedTilemap = tilemap.Clone();
            selectedTileRange = new Rectangle(x, y, tilemap.TileCountX, tilemap.TileCountY);
            selectedTileStatus = SelectedTileStatus.Selected;
        }
        /// <summary>
        /// Resets the number of tiles you want to display wide and high.
        /// </summary>
        /// <param name="newTileXCount">New number of tiles wide that we want to show</param>
        /// <param name="newTileYCount">New number of tiles high that we want to show</param>
        public void ResizeTilemap(int newTileXCount, int newTileYCount)
        {
            AskForUndo();
            // Floating tiles are committed before the resize so they are resized along with the
            // base map.
            PlaceSelectedTiles(true);
            OnSelectionChanged(new EventArgs());

            baseTilemap.Resize(newTileXCount, newTileYCount);
            if (this.AutoSize)
            {
                // The control size is tiles times pixels times magnification, rounded. For
                // example, 20 * 16 * 1.5 = 480.
                this.Width = (int)Math.Round(baseTilemap.TileCountX * baseTilemap.TilePixelSize * magnification);
                this.Height = (int)Math.Round(baseTilemap.TileCountY * baseTilemap.TilePixelSize * magnification);
            }
            if (selectedTileStatus == SelectedTileStatus.Selecting)
            {
                // The control may have changed size, so the pointer is re-confined to it while a
                // selection drag is in progress.
                Cursor.Clip = new Rectangle(PointToScreen(Point.Empty), this.Size);
            }
        }
        /// <summary>
        /// Makes a selected tilemap out of the selected tile range and erases that range
        /// from the underlying tilemap.
        /// </summary>
        private void LiftSelectedTiles()
        {
            // After this, the lifted tiles belong only to selectedTilemap until they are placed.
            selectedTilemap = baseTilemap.CopyFrom(selectedTileRange);
            baseTilemap.Erase(selectedTileRange);
        }
        /// <summary>
        /// Place the selected tilemap at its current locaion.
        /// </summary>
        /// <param name="clearSelection">Should the selection be cleared after the tilemap is placed?</param>
        private void PlaceSelectedTiles(bool clearSelection)
        {
            PlaceSelectedTilesAt(new Point(selectedTileRange.X, selectedTileRange.Y), clearSelection);
        }
        /// <summary>
        /// Places the selected tiles and clears the selection
        /// </summary>
        public void DeselectTiles()
        {
            PlaceSelectedTiles(true);
            currentMovedTileMethod = PasteCause.Unknown;
            OnTilesSelecting(new TilesSelectingEventArgs(Rectangle.Empty));
        }
        /// <summary>
        /// Used by the selected tilemap for updating tiles when pasting -- this code should
        /// never execute as pasting is controlled externally.
        /// </summary>
        /// <param name="sender">Whomever.</param>
        /// <param name="e">Details the pasting event.</param>
        private void TilemapPasteCallback(object sender, TileEventArgs e)
        {
            // no-op, external events handle pasting
        }
        /// <summary>
        /// Raises TilesSolidPaste for each selected tile that was moved or copied, with the
        /// tile underneath it in the underlying tilemap.
        /// </summary>
        private void DoTileMoveAndCopyUpdates()
        {
            // Only moves and copies made by the user produce move details. Internal, Nothing and
            // Unknown return at once.
            if ((selectedTilemap == null) || (currentMovedTileMethod == PasteCause.Internal) || (currentMovedTileMethod == PasteCause.Nothing) || (currentMovedTileMethod == PasteCause.Unknown))
            {
                return;
            }
            for (int y = 0; y < selectedTilemap.TileCountY; y++)
            {
                for (int x = 0; x < selectedTilemap.TileCountX; x++)
                {
                    Point originalPosition = new Point(x + selectedTileRange.X, y + selectedTileRange.Y);
                    Tile originalTile = baseTilemap.GetAt(originalPosition.X, originalPosition.Y);
                    Tile movedTile = selectedTilemap.GetAt(x, y);
                    TileMoveEventArgs newEvent = new TileMoveEventArgs(originalTile, movedTile, originalPosition);
                    OnTilesSolidPaste(newEvent);
                }
            }
        }
        /// <summary>
        /// Places the selected tilemap at a point
        /// </summary>
        /// <param name="p">The Tile point to place the selection</param>
        /// <param name="clearSelection">Should we clear the selection after the paste?</param>
        private void PlaceSelectedTilesAt(Point p, bool clearSelection)
        {
            if (selectedTilemap == null)
            {
                return;
            }
            // Reported before the paste, while the base map still holds the tiles underneath.
            DoTileMoveAndCopyUpdates();
            // When clearSelection is false, the tiles are written into the base map but also kept
            // floating, which lets one selection stamp several copies.
            selectedTilemap.PasteTo(baseTilemap, p.X, p.Y);
            if (clearSelection)
            {
                selectedTileRange = Rectangle.Empty;
                selectedTilemap = null;
                selectedTileStatus = SelectedTileStatus.Normal;
            }
        }
        public Tilemap GetSelectedTiles()
        {
            return selectedTilemap;
        }
        public Rectangle GetSelectedTilesBoundary()
        {
            return selectedTileRange;
        }
        /// <summary>
        /// Request that all selected tiles be updated.
        /// </summary>
        public void RequestSelectedTileUpdate()
        {
            AskForUndo();
            // Now - let's increase the properties for ALL modified tiles.
            int tp_y = selectedTileRange.Top;
            int i_y = 0;
            while (tp_y < selectedTileRange.Bottom)
            {
                int tp_x = selectedTileRange.Left;
                int i_x = 0;
                while (tp_x < selectedTileRange.Right)
                {
                    // Copy the tile back into the tilemap
                    TileEventArgs newEvent = new TileEventArgs(selectedTilemap.GetAt(i_x, i_y), tp_x, tp_y);
                    OnTilePropertyUpdate(newEvent);
                    selectedTilemap.SetAt(i_x, i_y, newEvent.Tile);
                    tp_x++;
                    i_x++;
                }
                tp_y++;
                i_y++;
            }
        }
        public void RequestAllTileUpdate()
        {
            AskForUndo();
            int tp_y = 0;
            while (tp_y < TileCountY)
            {
                int tp_x = 0;
                while (tp_x < TileCountX)
                {
                    Tile t = baseTilemap.GetAt(tp_x, tp_y);
                    // Copy the tile back into the tilemap
                    TileEventArgs newEvent = new TileEventArgs(t, tp_x, tp_y);
                    OnTilePropertyUpdate(newEvent);
                    baseTilemap.SetAt(tp_x, tp_y, newEvent.Tile);
                    tp_x++;
                }
                tp_y++;
            }
            // Floating tiles were erased from the base map when lifted, so they need their own
            // pass after the base map.
            RequestSelectedTileUpdate();
            this.Refresh();
        }
        /// <summary>
        /// Select tiles
        /// </summary>
        /// <param name="tiles">Rectangle coordinates - patterned after Excel's range selecter.</param>
        public void SelectTiles(Rectangle tiles)
        {
            selectedTileRange = tiles;
            // Check for radical boundaries
            if ((selectedTileRange.X + selectedTileRange.Width) >= TileCountX)
                selectedTileRange.Width = TileCountX - selectedTileRange.X;
            if ((selectedTileRange.Y + selectedTileRange.Height) >= TileCountY)
                selectedTileRange.Height = TileCountY - selectedTileRange.Y;
            selectedTileStatus = SelectedTileStatus.Selected;

            // The timer's Tag counts ticks every 50 ms. Painting uses the count as the dash offset
            // of the selection border, so the border appears to march.
            refreshTimer.Interval = 50;
            refreshTimer.Enabled = true;
            refreshTimer.Tag = 0;
            refreshTimer.Start();

            // Lifting moves the range out of the base map into selectedTilemap and erases it
            // there. Until the selection is placed, those tiles exist only in the floating map.
            LiftSelectedTiles();
            OnTilesSelected(new TilesSelectedEventArgs(selectedTilemap));
        }
        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            int i = (int)(refreshTimer.Tag);
            i += 1;
            refreshTimer.Tag = i;
            Refresh();
        }
        /// <summary>
        /// Selects a rectangle of tiles, defined by two points.
        /// </summary>
        /// <param name="point1">The tile coordinates of the first point</param>
        /// <param name="point2">The tile coordinates of the second point</param>
        public void SelectTiles(Point point1, Point point2)
        {
            SelectTiles(GetSelectionRectangleFromPoints(point1, point2));
        }
        private Rectangle GetSelectionRectangleFromPoints(Point point1, Point point2)
        {
            Point highpoint = new Point();
            Point lowpoint = new Point();
            if (point1.X < point2.X)
            {
                highpoint.X = point1.X;
                lowpoint.X = point2.X;
            }
            else
            {
                highpoint.X = point2.X;
                lowpoint.X = point1.X;
            }
            if (point1.Y < point2.Y)
            {
                highpoint.Y = point1.Y;
                lowpoint.Y = point2.Y;
            }
            else
            {
                highpoint.Y = point2.Y;
                lowpoint.Y = point1.Y;
            }
            // Both points are inclusive tiles, hence the +1. "highpoint" holds the smaller
            // coordinates. (3,5) and (1,2) give Rectangle(1,2,3,4), and equal points give a 1 by 1
            // rectangle.
            return new Rectangle(highpoint.X, highpoint.Y, (lowpoint.X - highpoint.X) + 1, (lowpoint.Y - highpoint.Y) + 1);
        }

        /// <summary>
        /// The number of tiles we want to display along the horizontal direction.
        /// </summary>
        [Browsable(true)]
        [Description("The number of tiles spanned by this editor horizontally.")]
        public int TileCountX
        {
            get { return this.baseTilemap.TileCountX; }
            set { ResizeTilemap(value, this.baseTilemap.TileCountY); }
        }

        /// <summary>
        /// The number of tiles we want to display along the vertical direction.
        /// </summary>
        [Browsable(true)]
        [Description("The number of tiles spanned by this editor vertically.")]
        public int TileCountY
        {
            get { return this.baseTilemap.TileCountY; }
            set { ResizeTilemap(this.baseTilemap.TileCountX, value); }
        }

        /// <summary>
        /// The number of pixels per tile that should be displayed during onscreen operations.
        /// </summary>
        [Browsable(true)]
        [Description("The size of each tile in pixels")]
        public int TilePixelSize
        {
            get { return baseTilemap.TilePixelSize; }
            set
            {
                baseTilemap.TilePixelSize = value;
                // Resizing with the same counts recomputes the control size for the new tile size.
                ResizeTilemap(baseTilemap.TileCountX, baseTilemap.TileCountY);
            }
        }
        [Browsable(true)]
        [Description("How the tilemap is magnified. Purely visual.")]
        public double Magnification
        {
            get
            {
                return magnification;
            }
            set
            {
                magnification = value;
                // The resize uses the new magnification for AutoSize before auto-magnification may
                // replace it.
                ResizeTilemap(baseTilemap.TileCountX, baseTilemap.TileCountY);
                setAutoMagnificationMagnification();
            }
        }
        [Browsable(true)]
        [Description("The bottom color of the background gradient.")]
        public Color BackgroundColorBottom
        {
            get { return backgroundColorBottom; }
            set { backgroundColorBottom = value; }
        }
        [Browsable(true)]
        [Description("The top color of the background gradient.")]
        public Color BackgroundColorTop
        {
            get { return backgroundColorTop; }
            set { backgroundColorTop = value; }
        }
        [Browsable(true)]
        [Description("Controls whether or not this is an \"editor\" or \"selector\".")]
        public bool CanModify
        {
            get { return userCanModify; }
            set { userCanModify = value; }
        }

        public bool TilesAreSelected
        {
            get { return (selectedTileStatus == SelectedTileStatus.Selected) || (selectedTileStatus == SelectedTileStatus.Moving); }
        }
        [Browsable(true)]
        [Description("Sets whether or not the tilemap should tile if it is too small to fit the control.")]
        public bool RepeatTilemap
        {
            get { return repeatTilemap; }
            set { repeatTilemap = value; }
        }
        [Browsable(true)]
        [Description("Sets whether or not the tilemap should automatically set the optimum magnification if it is too small to fit the control.")]
        public bool AutoMagnification
        {
            get { return autoMagnification; }
            set { autoMagnification = value; }
        }
        [Browsable(false)]
        public Tile DefaultTile
        {
            get
            {
                if (baseTilemap == null)
                {
                    return null;
                }
                else
                {
                    return baseTilemap.DefaultTile;
                }
            }
            set
            {
                if (baseTilemap == null)
                {
                    return;
                }
                baseTilemap.DefaultTile = value;
            }
        }

        private void DrawAsMagnified(Graphics g)
        {
            g.ScaleTransform((float)magnification, (float)magnification);
        }
        private void DrawNormalSized(Graphics g)
        {
            g.ScaleTransform(1, 1);
        }
        /// <summary>
        /// Paints the control on the screen
        /// </summary>
        /// <param name="sender">Whomever wants us to redraw</param>
        /// <param name="e">Details why we're drawing it</param>
        private void TilemapEditor_Paint(object sender, PaintEventArgs e)
        {
            setAutoMagnificationMagnification();

            Point p;
            RectangleF displayedSelectedTileRange = selectedTileRange;
            displayedSelectedTileRange.X *= TilePixelSize;
            displayedSelectedTileRange.Y *= TilePixelSize;
            displayedSelectedTileRange.Width *= TilePixelSize;
            displayedSelectedTileRange.Height *= TilePixelSize;
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
            e.Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
            e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;

            // Ignore magnification in regards to selected tile ranges, etc.
            int gh = this.Height;
            int gw = this.Width;
            DrawNormalSized(e.Graphics);
            // The background is filled before the magnification transform, so it covers the whole
            // control in device pixels.
            using (Brush backgroundBrush = new System.Drawing.Drawing2D.LinearGradientBrush(new Point(0, 0), new Point(0, gh), backgroundColorTop, backgroundColorBottom))
                e.Graphics.FillRectangle(backgroundBrush, new Rectangle(0, 0, gw, gh));
            DrawAsMagnified(e.Graphics);
            if (baseTilemap == null)
                return;
            for (p = new Point(0, 0); p.Y < Height; )
            {
                Tile currentMouseTile = null;
                RectangleF opRectangle = displayedSelectedTileRange;
                opRectangle.X += p.X;
                opRectangle.Y += p.Y;
                currentMouseTile = GetTileAtComposite(currentMouseTilePoint.X, currentMouseTilePoint.Y);
                if (currentMouseTile != null)
                {
                    // Filled before the map so the highlight shows through transparent tile
                    // pixels. The colour is the inverse of the gradient's average. With the
                    // default colours, the average (0,0,175) inverts to (255,255,80).
                    using (Brush highlightBrush = new SolidBrush(InvertColor(AverageColors(backgroundColorBottom, backgroundColorTop))))
                        e.Graphics.FillRectangle(highlightBrush, (currentMouseTilePoint.X * baseTilemap.TilePixelSize) + p.X, (currentMouseTilePoint.Y * baseTilemap.TilePixelSize) + p.Y, baseTilemap.TilePixelSize, baseTilemap.TilePixelSize);
                }
                // Undraw the item we're selecting if tiles are selected
                e.Graphics.SetClip(opRectangle, System.Drawing.Drawing2D.CombineMode.Exclude);
                Bitmap baseBitmap = baseTilemap.ToBitmap();
                if (baseBitmap != null)
                {
                    e.Graphics.DrawImageUnscaled(baseBitmap, p);
                }
                e.Graphics.ResetClip();
                // Draw the map
                if (selectedTilemap != null)
                {
                    // Clipped to the map area, so a selection dragged past the edge is not drawn
                    // outside the map.
                    e.Graphics.SetClip(new Rectangle(0, 0, (TileCountX * TilePixelSize) + p.X, (TileCountY * TilePixelSize) + p.Y));
                    Bitmap b = selectedTilemap.ToBitmap();
                    if (b != null)
                        e.Graphics.DrawImageUnscaled(b, (selectedTileRange.X * TilePixelSize) + p.X, (selectedTileRange.Y * TilePixelSize) + p.Y);
                }
                e.Graphics.ResetClip();
                // Do the inversion effect
                if (currentMouseTile != null)
                {
                    // Invert this
                    Bitmap generated = currentMouseTile.GenerateBitmap();
                    Bitmap invertable = InvertBitmap(generated);
                    // The hovered tile is drawn again, inverted, above everything but the
                    // selection border.
                    e.Graphics.DrawImageUnscaled(invertable, (currentMouseTilePoint.X * baseTilemap.TilePixelSize) + p.X, (currentMouseTilePoint.Y * baseTilemap.TilePixelSize) + p.Y);
                    invertable.Dispose();
                    generated.Dispose();
                }
                e.Graphics.SetClip(new Rectangle(0, 0, (TileCountX * TilePixelSize) + p.X, (TileCountY * TilePixelSize) + p.Y));
                /* Time to draw the selection box */
                if (selectedTileStatus == SelectedTileStatus.Selecting)
                {
                    Rectangle r2 = GetSelectionRectangleFromPoints(tileSelectEnd, tileSelectStart);
                    r2.X *= baseTilemap.TilePixelSize;
                    r2.Y *= baseTilemap.TilePixelSize;
                    r2.Width *= baseTilemap.TilePixelSize;
                    r2.Height *= baseTilemap.TilePixelSize;
                    r2.X += p.X;
                    r2.Y += p.Y;
                    float[] dashValues = { 2, 2 };
                    Pen blackPen = new Pen(Color.Black);
                    Pen whitePen = new Pen(Color.White);
                    blackPen.DashPattern = dashValues;
                    blackPen.Alignment = System.Drawing.Drawing2D.PenAlignment.Inset;
                    whitePen.Alignment = System.Drawing.Drawing2D.PenAlignment.Inset;
                    // A solid white line is drawn under each dashed line, so the gaps between
                    // dashes stay visible on dark tiles.
                    e.Graphics.DrawLine(whitePen, r2.X, r2.Y + 0.5F, r2.X + r2.Width, r2.Y + 0.5F);
                    e.Graphics.DrawLine(blackPen, r2.X, r2.Y + 0.5F, r2.X + r2.Width, r2.Y + 0.5F);
                    e.Graphics.DrawLine(whitePen, r2.X + r2.Width - 0.5F, r2.Y, r2.X + r2.Width - 0.5F, r2.Y + r2.Height);
                    e.Graphics.DrawLine(blackPen, r2.X + r2.Width - 0.5F, r2.Y, r2.X + r2.Width - 0.5F, r2.Y + r2.Height);
                    e.Graphics.DrawLine(whitePen, r2.X + 0.5F, r2.Y, r2.X + 0.5F, r2.Y + r2.Height);
                    e.Graphics.DrawLine(blackPen, r2.X + 0.5F, r2.Y, r2.X + 0.5F, r2.Y + r2.Height);
                    e.Graphics.DrawLine(whitePen, r2.X, r2.Y + r2.Height - 0.5F, r2.X + r2.Width, r2.Y + r2.Height - 0.5F);
                    e.Graphics.DrawLine(blackPen, r2.X, r2.Y + r2.Height - 0.5F, r2.X + r2.Width, r2.Y + r2.Height - 0.5F);
                    blackPen.Dispose();
                    whitePen.Dispose();
                }
                if ((selectedTileStatus == SelectedTileStatus.Selected) || (selectedTileStatus == SelectedTileStatus.Moving))
                {
                    Rectangle r2 = selectedTileRange;
                    r2.X *= baseTilemap.TilePixelSize;
                    r2.Y *= baseTilemap.TilePixelSize;
                    r2.Width *= baseTilemap.TilePixelSize;
                    r2.Height *= baseTilemap.TilePixelSize;
                    r2.X += p.X;
                    r2.Y += p.Y;
                    float[] dashValues = { 4, 4 };
                    Pen bluePen = new Pen(Color.Blue);
                    Pen whitePen = new Pen(Color.White);
                    bluePen.DashPattern = dashValues;
                    bluePen.Alignment = System.Drawing.Drawing2D.PenAlignment.Inset;
                    whitePen.Alignment = System.Drawing.Drawing2D.PenAlignment.Inset;
                    // The offset grows more negative with each timer tick, which shifts the dashes
                    // along the line.
                    bluePen.DashOffset = -(int)(refreshTimer.Tag);
                    e.Graphics.DrawLine(whitePen, r2.X, r2.Y + 0.5F, r2.X + r2.Width, r2.Y + 0.5F);
                    e.Graphics.DrawLine(bluePen, r2.X, r2.Y + 0.5F, r2.X + r2.Width, r2.Y + 0.5F);
                    bluePen.DashOffset = -(int)(refreshTimer.Tag);
                    e.Graphics.DrawLine(whitePen, r2.X + r2.Width - 0.5F, r2.Y, r2.X + r2.Width - 0.5F, r2.Y + r2.Height);
                    e.Graphics.DrawLine(bluePen, r2.X + r2.Width - 0.5F, r2.Y, r2.X + r2.Width - 0.5F, r2.Y + r2.Height);
                    bluePen.DashOffset = -(int)(refreshTimer.Tag);
                    e.Graphics.DrawLine(whitePen, r2.X + 0.5F, r2.Y, r2.X + 0.5F, r2.Y + r2.Height);
                    e.Graphics.DrawLine(bluePen, r2.X + 0.5F, r2.Y, r2.X + 0.5F, r2.Y + r2.Height);
                    bluePen.DashOffset = -(int)(refreshTimer.Tag);
                    e.Graphics.DrawLine(whitePen, r2.X, r2.Y + r2.Height - 0.5F, r2.X + r2.Width, r2.Y + r2.Height - 0.5F);
                    e.Graphics.DrawLine(bluePen, r2.X, r2.Y + r2.Height - 0.5F, r2.X + r2.Width, r2.Y + r2.Height - 0.5F);
                    bluePen.Dispose();
                    whitePen.Dispose();
                }
                /* Done drawing */
                e.Graphics.ResetClip();
                // Without repetition, or with no tiles to repeat, one pass draws the map once at the
                // origin.
                if ((RepeatTilemap == false) || (TileCountX == 0) || (TileCountY == 0))
                    break;
                // With repetition, copies are laid out one map width apart, starting a new row
                // when p.X reaches the control width.
                p.X += TileCountX * TilePixelSize;
                if (p.X >= Width)
                {
                    p.X = 0;
                    p.Y += TileCountY * TilePixelSize;
                }
            }

        }
        // Invert bitmap
        private Bitmap InvertBitmap(Bitmap source)
        {
            //create a blank bitmap the same size as original
            Bitmap newBitmap = new Bitmap(source.Width, source.Height);

            //get a graphics object from the new image
            Graphics g = Graphics.FromImage(newBitmap);

            // create the negative color matrix
            System.Drawing.Imaging.ColorMatrix colorMatrix = new System.Drawing.Imaging.ColorMatrix(new float[][]{
			new float[]{-1f,  0f,  0f, 0f, 0f},
			new float[]{ 0f, -1f,  0f, 0f, 0f},
			new float[]{ 0f,  0,  -1f, 0f, 0f},
			new float[]{ 0f,  0f,  0f, 1f, 0f},
			new float[]{ 1f,  1f,  1f, 0f, 1f}});

            // create some image attributes
            System.Drawing.Imaging.ImageAttributes attributes = new System.Drawing.Imaging.ImageAttributes();

            // The matrix maps each colour channel c to 1 - c and keeps alpha, so 0.25 becomes
            // 0.75.
            attributes.SetColorMatrix(colorMatrix);

            g.DrawImage(source, new Rectangle(0, 0, source.Width, source.Height), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);

            //dispose the Graphics object
            g.Dispose();

            // The caller owns the returned bitmap. The source bitmap is not disposed here.
            return newBitmap;
        }
        private Color AverageColors(Color color1, Color color2)
        {
            // Integer division truncates, so 96 and 255 average to 175.
            return Color.FromArgb((color1.A + color2.A) / 2,
                (color1.R + color2.R) / 2,
                (color1.G + color2.G) / 2,
                (color1.B + color2.B) / 2);
        }
        private Color InvertColor(Color color)
        {
            return Color.FromArgb(color.A, 255 - color.R, 255 - color.G, 255 - color.B);
        }
        /// <summary>
        /// Converts a point on this control to a tile point location.
        /// </summary>
        /// <param name="point">Point on this control</param>
        /// <returns>Derived tile point location</returns>
        private Point convertMousePointToTilePoint(Point point)
        {
            float x, y;
            x = point.X;
            y = point.Y;
            x /= baseTilemap.TilePixelSize;
            y /= baseTilemap.TilePixelSize;
            x /= (float)magnification;
            y /= (float)magnification;
            // Divides by tile size and then magnification, and the cast truncates toward zero.
            // With 16-pixel tiles at magnification 2, pixel 70 is 70 / 16 / 2 = 2.19, so tile 2.
            // Pixel -5 gives -0.16, which also becomes tile 0.
            return new Point((int)x, (int)y);
        }
        /// <summary>
        /// Allows the map to be changed still by dragging, etc.
        /// </summary>
        public void AllowUndo() { okayForUndos = true; }
        /// <summary>
        /// Starts dragging a selection or starts selecting a new selection
        /// </summary>
        /// <param name="sender">Whomever clicked on the control</param>
        /// <param name="e">Where and how the mouse was clicked</param>
        private void TilemapEditor_MouseDown(object sender, MouseEventArgs e)
        {
            // Did the user just click on a selected tile?  This
            // will make it so that if something is selected, and the
            // user clicks away, it'll just unselect
            bool selectedAndClickedWithinSelectedTiles = (selectedTileRange.Contains(this.convertMousePointToTilePoint(new Point(e.X, e.Y))));
            if (e.Button == MouseButtons.Left)
            {
                // A new selection starts when nothing is selected, when the click is outside the
                // selection, or when editing is off. Any existing selection is placed first.
                if ((selectedTileStatus == SelectedTileStatus.Normal) || (!selectedAndClickedWithinSelectedTiles) || (!CanModify))
                {
                    if (selectedTileStatus != SelectedTileStatus.Normal)
                    {
                        PlaceSelectedTiles(true);
                    }
                    tileSelectStart = convertMousePointToTilePoint(new Point(e.X, e.Y));
                    tileSelectEnd = convertMousePointToTilePoint(new Point(e.X, e.Y));
                    // Clicks to the right of or below the map do not start a selection.
                    if ((tileSelectStart.X < TileCountX) && (tileSelectStart.Y < TileCountY))
                    {
                        currentMovedTileMethod = PasteCause.TilesWereMoved;
                        selectedTileStatus = SelectedTileStatus.Selecting;
                        Rectangle clipRect = new Rectangle(PointToScreen(Point.Empty),
                            new Size((int)Math.Round(TileCountX * TilePixelSize * Magnification),
                            (int)Math.Round(TileCountY * TilePixelSize * Magnification)));
                        // Confines the pointer to the on-screen map area for the drag. Its size is
                        // rounded the same way as AutoSize.
                        Cursor.Clip = clipRect;
                    }
                }
                else
                {
                    AskForUndo();
                    // The anchor is the grabbed tile's offset inside the selection, so the block
                    // moves without jumping. A selection at (4,3) grabbed at tile (6,5) has anchor
                    // (2,2). With the mouse at tile (10,8), the selection moves to (8,6).
                    selectedTileDragAnchor = convertMousePointToTilePoint(new Point(e.X, e.Y));
                    selectedTileDragAnchor.X -= selectedTileRange.X;
                    selectedTileDragAnchor.Y -= selectedTileRange.Y;
                    selectedTileStatus = SelectedTileStatus.Moving;
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                if (CanModify)
                {
                    if (selectedAndClickedWithinSelectedTiles)
                    {
                        OnSelectedTilesContextMenuShow(new EventArgs());
                        contextMenuStrip.Show(this, e.Location);
                    }
                    else if ((currentMouseTilePoint.X < TileCountX) && (currentMouseTilePoint.Y < TileCountY))
                    {
                        // Right-click outside the selection stamps a copy of it at the clicked
                        // tile. The paste cause is saved here and restored, so a pending copy
                        // keeps TilesWereCopied.
                        PasteCause oldCause = currentMovedTileMethod;
                        if (currentMovedTileMethod != PasteCause.TilesWereCopied) // Do not infect copy operations!
                        {
                            currentMovedTileMethod = PasteCause.Internal;
                        }
                        AskForUndo();
                        Rectangle rCopy = selectedTileRange;
                        okayForUndos = false;
                        PlaceSelectedTiles(true); // Deselect
                        okayForUndos = true;
                        // Placing cleared the range, so it is put back for the float-paste event
                        // to report as the source.
                        selectedTileRange = rCopy;
                        currentMovedTileMethod = oldCause; // Restore the old cause abd reset the selection
                        TileFloatPasteEventArgs fp_event = new TileFloatPasteEventArgs(selectedTileRange,
                            new Rectangle(convertMousePointToTilePoint(new Point(e.X, e.Y)), new Size(rCopy.Width, rCopy.Height)));
                        OnTilesFloatPaste(fp_event);
                        // A handler that sets Handled takes over the paste, and the editor does
                        // nothing further.
                        if (fp_event.Handled == false)
                        {
                            currentMovedTileMethod = PasteCause.Internal; // Copies to here should be internal
                            selectedTileRange = rCopy;
                            // Re-lifts the original range from the map. Placing it without
                            // clearing then writes it back while keeping a floating copy.
                            SelectTiles(selectedTileRange);
                            PlaceSelectedTiles(false);
                            currentMovedTileMethod = PasteCause.TilesWereCopied;
                            // Moves only the floating copy to the clicked tile. The original stays
                            // placed, and the copy is written in on the next place.
                            selectedTileRange = new Rectangle(convertMousePointToTilePoint(new Point(e.X, e.Y)), new Size(selectedTilemap.TileCountX, selectedTilemap.TileCountY));
                        }
                    }
                }
            }
            else if (e.Button == MouseButtons.Middle)
            {
                // Middle-click drops the selection and releases any pointer confinement.
                DeselectTiles();
                Cursor.Clip = Rectangle.Empty;
            }
            // Raised after every button, whether or not anything changed.
            OnSelectionChanged(new EventArgs());
        }
        /// <summary>
        /// Ends dragging a selection or ends selecting a new selection
        /// </summary>
        /// <param name="sender">Whomever clicked on the control</param>
        /// <param name="e">Where and how the mouse was clicked</param>
        private void TilemapEditor_MouseUp(object sender, MouseEventArgs e)
        {
            if (selectedTileStatus == SelectedTileStatus.Selecting)
            {
                Cursor.Clip = Rectangle.Empty;
                // The selection uses the release point. SelectTiles lifts the tiles, so they float
                // from here on.
                tileSelectEnd = convertMousePointToTilePoint(new Point(e.X, e.Y));
                SelectTiles(tileSelectEnd, tileSelectStart);
                originalTileRange = selectedTileRange;
            }
            else if (selectedTileStatus == SelectedTileStatus.Moving)
            {
                // Ending a move leaves the tiles floating at the new place until they are placed.
                selectedTileStatus = SelectedTileStatus.Selected;
            }
            OnSelectionChanged(new EventArgs());
        }
        /// <summary>
        /// Updates the current mouse location and the tiles that are selected.
        /// </summary>
        /// <param name="sender">Whomever moved the mouse</param>
        /// <param name="e">Details where and how the mouse was moved</param>
        private void TilemapEditor_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            currentMouseActualPoint = new Point(e.X, e.Y);
            currentMouseTilePoint = convertMousePointToTilePoint(currentMouseActualPoint);
            // Dragging is offered only over a finished selection, not during Selecting or Moving.
            bool allowedToClickAndMove = (selectedTileRange.Contains(this.currentMouseTilePoint) && (selectedTileStatus == SelectedTileStatus.Selected));
            if ((currentMouseTilePoint.X >= TileCountX) || (currentMouseTilePoint.Y >= TileCountY))
            {
                Cursor.Current = Cursors.No;
            }

            if ((selectedTileStatus == SelectedTileStatus.Normal) || (selectedTileStatus == SelectedTileStatus.Selected))
            {
                // Hover is reported only when not dragging.
                Tile m = GetTileAtComposite(currentMouseTilePoint.X, currentMouseTilePoint.Y);
                OnTileHover(new TileHoverEventArgs(m, currentMouseTilePoint.X, currentMouseTilePoint.Y, allowedToClickAndMove));
            }
            if (selectedTileStatus == SelectedTileStatus.Selecting)
            {
                tileSelectEnd = convertMousePointToTilePoint(new Point(e.X, e.Y));
                OnTilesSelecting(new TilesSelectingEventArgs(GetSelectionRectangleFromPoints(tileSelectEnd, tileSelectStart)));
            }
            if (CanModify)
            {
                if (allowedToClickAndMove == true)
                {
                    Cursor.Current = Cursors.SizeAll;
                }
            }
            if (selectedTileStatus == SelectedTileStatus.Moving)
            {
                // Uses the anchor from MouseDown, so the selection may be dragged partly off the
                // map. Painting clips it to the map area.
                selectedTileRange.X = currentMouseTilePoint.X - selectedTileDragAnchor.X;
                selectedTileRange.Y = currentMouseTilePoint.Y - selectedTileDragAnchor.Y;
            }
            Refresh();
            // If a move arrives while Selecting but the left button is no longer down, the
            // selection is finished here as MouseUp would finish it.
            if ((e.Button != MouseButtons.Left) && (selectedTileStatus == SelectedTileStatus.Selecting))
            {
                Cursor.Clip = Rectangle.Empty;
                SelectTiles(tileSelectEnd, tileSelectStart);
            }
        }
        /// <summary>
        /// Clears our hold on the mouse.
        /// </summary>
        /// <param name="sender">The control the mouse left.</param>
        /// <param name="e">Any extraneous event data.</param>
        private void TilemapEditor_MouseLeave(object sender, System.EventArgs e)
        {
            // (-1,-1) is outside the map, so hover lookups in painting find no base tile there.
            currentMouseTilePoint = currentMouseActualPoint = new Point(-1, -1);
        }
        public void EraseSelection()
        {
            // Lifting already erased these tiles from the base map, so dropping the floating map
            // deletes them.
            selectedTilemap = null;
            selectedTileRange = Rectangle.Empty;
            OnSelectionChanged(new EventArgs());
        }
        public void FlipSelectionHorizontally()
        {
            if (selectedTilemap == null)
            {
                return;
            }
            // Reads come from the unchanged selection and writes go to a clone, so no tile is read
            // after being overwritten. For width 4, columns 0,1,2,3 go to 3,2,1,0. The middle
            // column of an odd width stays in place.
            Tilemap returnable = this.selectedTilemap.Clone();
            int reverseX = 0;
            int forwardX = this.selectedTilemap.TileCountX - 1;
            for (int y = 0; y < selectedTilemap.TileCountY; y++)
            {
                while (reverseX < selectedTilemap.TileCountX)
                {
                    Tile t = selectedTilemap.GetAt(reverseX, y);
                    OnTilePropertyUpdate(new TileEventArgs(t, reverseX, y));
                    returnable.SetAt(forwardX, y, t);
                    reverseX++;
                    forwardX--;
                }
                reverseX = 0;
                forwardX = this.selectedTilemap.TileCountX - 1;

            }

            selectedTilemap = returnable;
        }
        public void FlipSelectionVertically()
        {
            if (selectedTilemap == null)
            {
                return;
            }
            // The same clone-and-mirror scheme as the horizontal flip, applied down each column.
            Tilemap returnable = this.selectedTilemap.Clone();
            int reverseY = 0;
            int forwardY = this.selectedTilemap.TileCountY - 1;
            for (int x = 0; x < selectedTilemap.TileCountX; x++)
            {
                while (reverseY < selectedTilemap.TileCountY)
                {
                    Tile t = this.selectedTilemap.GetAt(x, reverseY);
                    OnTilePropertyUpdate(new TileEventArgs(t, x, reverseY));
                    returnable.SetAt(x, forwardY, t);
                    reverseY++;
                    forwardY--;
                }
                reverseY = 0;
                forwardY = this.selectedTilemap.TileCountY - 1;

            }
            selectedTilemap = returnable;
        }
        /// <summary>
        /// Copies the selected tiles
        /// </summary>
        public void CopyTiles()
        {
            if (selectedTilemap == null)
            {
                return;
            }
            // The clone is a snapshot, so later edits to the selection do not change the
            // clipboard. The selection stays floating.
            clipboardTilemap = selectedTilemap.Clone();
            currentMovedTileMethod = PasteCause.TilesWereCopied;
        }
        /// <summary>
        /// Cuts the selected tiles
        /// </summary>
        public void CutTiles()
        {
            if (selectedTilemap == null)
            {
                return;
            }
            // The clipboard is taken before the erase, which would otherwise leave nothing to
            // copy.
            clipboardTilemap = selectedTilemap.Clone();
            AskForUndo();
            this.EraseSelection();
            currentMovedTileMethod = PasteCause.TilesWereMoved;
        }
        /// <summary>
        /// Deletes the selected tiles
        /// </summary>
        public void DeleteTiles()
        {
            if (selectedTilemap == null)
            {
                return;
            }
            AskForUndo();
            this.EraseSelection();
        }
        /// <summary>
        /// Pastes any tiles in the clipboard
        /// </summary>
        public void PasteTiles()
        {
            if (clipboardTilemap == null)
            {
                return;
            }
            AskForUndo();
            // The current selection is written into the map but kept floating. It is then replaced
            // by the pasted tiles, so it stays only in the map.
            PlaceSelectedTiles(false); // Paste the current selection

            currentMovedTileMethod = PasteCause.TilesWereCopied;
            Rectangle newLocation = this.selectedTileRange;
            // Pastes at the hovered tile when it is on the map. Otherwise the paste goes to the
            // old selection's origin, which is (0,0) when nothing was selected.
            if (new Rectangle(0, 0, this.TileCountX, this.TileCountY).Contains(currentMouseTilePoint))
            {
                newLocation = new Rectangle(currentMouseTilePoint.X, currentMouseTilePoint.Y, clipboardTilemap.TileCountX, clipboardTilemap.TileCountY);
            }
            TileFloatPasteEventArgs fp_event = new TileFloatPasteEventArgs(this.selectedTileRange, newLocation);
            OnTilesFloatPaste(fp_event);
            if (fp_event.Handled == false)
            {
                // Cloned on each paste, so repeated pastes do not share tiles.
                this.selectedTilemap = clipboardTilemap.Clone();
                if (new Rectangle(0, 0, this.TileCountX, this.TileCountY).Contains(currentMouseTilePoint))
                {
                    this.selectedTileRange = new Rectangle(currentMouseTilePoint.X, currentMouseTilePoint.Y, selectedTilemap.TileCountX, selectedTilemap.TileCountY);
                }
                else
                {
                    this.selectedTileRange = new Rectangle(selectedTileRange.X, selectedTileRange.Y, selectedTilemap.TileCountX, selectedTilemap.TileCountY);
                }
            }
            originalTileRange = selectedTileRange;
            // The status becomes Selected even when a handler took over the paste.
            selectedTileStatus = SelectedTileStatus.Selected;
            OnSelectionChanged(new EventArgs());
        }
        public void SelectAll()
        {
            SelectTiles(new Rectangle(0, 0, TileCountX, TileCountY));
            OnSelectionChanged(new EventArgs());
        }
        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Escape: DeselectTiles(); break; // Deselect the selection
                case Keys.Delete: this.DeleteTiles(); break;
                case Keys.Control | Keys.C: this.CopyTiles(); break;
                case Keys.Control | Keys.X: this.CutTiles(); break;
                case Keys.Control | Keys.V: this.PasteTiles(); break;
                default: return base.ProcessCmdKey(ref msg, keyData);
            }
            // Returning true stops the handled keys from reaching other controls.
            return true;
        }
        /// <summary>
        /// Can we undo the last map operation?
        /// </summary>
        /// <returns>True if we can undo, false otherwise</returns>
        public bool CanUndo() { return undoTileStack.Count != 0; }
        /// <summary>
        /// Undoes the last map operation
        /// </summary>
        public void Undo()
        {
            // Guards the Pop calls, since Stack.Pop throws InvalidOperationException when the
            // stack is empty.
            if (CanUndo())
            {
                RestoreFromUndoList();
            }
        }
        public void BackupToUndo()
        {
            // Do we not want to really make a backup to undo?
            if (okayForUndos == false)
            {
                return;
            }

            // The snapshot is the composite map, so floating tiles are saved as placed. The range
            // is pushed alongside it, and the two stacks must always be pushed and popped
            // together.
            undoTileStack.Push(this.CreateCompositeTilemap());
            undoSelectionRangeStack.Push(this.selectedTileRange);
        }
        /// <summary>
        /// If the user is allowed to undo an action, raise the event on the parent
        /// to tell them an action is being performed.
        /// </summary>
        private void AskForUndo()
        {
            // Only raises the event and takes no snapshot itself; the snapshot is made by
            // BackupToUndo.
            if (okayForUndos == true)
                OnUndoableActionOccurred(new EventArgs());
        }
        private void RestoreFromUndoList()
        {
            // Pops from both stacks together to keep them paired.
            Tilemap laststate = (Tilemap)(undoTileStack.Pop()); // Get the last tilemap
            Rectangle selectionRange = (Rectangle)(undoSelectionRangeStack.Pop());
            // The snapshot replaces the base map outright. Current floating tiles are discarded,
            // not placed.
            baseTilemap = laststate;
            selectedTileStatus = SelectedTileStatus.Normal;
            selectedTileRange = Rectangle.Empty;
            selectedTilemap = null;
            // Suppresses the undo event while resizing the control to the restored map's size.
            okayForUndos = false;
            // The selection is already cleared, so the resize has nothing to place.
            ResizeTilemap(baseTilemap.TileCountX, baseTilemap.TileCountY);
            okayForUndos = true;
            // Lifts the saved range again, so the restored selection floats as it did before the
            // snapshot.
            SelectTiles(selectionRange);
            OnSelectionChanged(new System.EventArgs());
        }

        private void TilemapEditor_SizeChanged(object sender, EventArgs e)
        {
            // Painting recomputes auto-magnification, so a repaint is enough to refit the map.
            Refresh();
        }

        /// <summary>
        /// Overwrites magnification whenever AutoMagnification is on, so a value set through
        /// Magnification lasts only until this runs. It runs from the Magnification setter itself
        /// and at the start of every paint. With an empty map the divisions are by zero and give
        /// infinity or NaN rather than throwing.
        /// </summary>
        private void setAutoMagnificationMagnification()
        {
            if (autoMagnification)
            {
                int originalWidth = (TileCountX * TilePixelSize);
                int originalHeight = (TileCountY * TilePixelSize);
                int newWidth = (Width);
                int newHeight = (Height);
                double magX = (double)newWidth / originalWidth;
                double magY = (double)newHeight / originalHeight;
                double xRatio = 1;
                double yRatio = 1;
                if (originalWidth == originalHeight)
                {
                    yRatio = 1;
                    xRatio = 1;
                }
                else if (originalWidth > originalHeight)
                {
                    yRatio = (double)originalHeight / originalWidth;
                    xRatio = 1;
                }
                else
                {
                    yRatio = 1;
                    // With the longer side normalized to 1, xRatio and yRatio are the map's aspect
                    // ratio. A 40 by 20 map of 16-pixel tiles is 640 by 320, giving xRatio 1 and
                    // yRatio 0.5.
                    xRatio = (double)originalWidth / originalHeight; // This is intentionally backwards!
                }

                // Crammed - width is the determining factor, less space available than
                // the image would allow
                if ((newHeight * xRatio) < (newWidth * yRatio))
                {
                    // Picks the scale of the axis with less room. For that 640 by 320 map in an
                    // 800 by 300 control, 300 * 1 < 800 * 0.5, so magnification is magY = 0.9375.
                    // The map then draws 600 by 300 and fits both ways.
                    magnification = magY;
                }
                else
                {
                    magnification = magX;
                }
            }
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DeleteTiles();
        }

        private void cutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CutTiles();
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CopyTiles();
        }

        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PasteTiles();
        }

        private void flipHorizontallyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FlipSelectionHorizontally();
        }

        private void flipVerticallyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FlipSelectionVertically();
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                refreshTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.flipHorizontallyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.flipVerticallyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.deleteToolStripMenuItem,
            this.cutToolStripMenuItem,
            this.copyToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.flipHorizontallyToolStripMenuItem,
            this.flipVerticallyToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(171, 136);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
            this.deleteToolStripMenuItem.Text = "Delete";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // cutToolStripMenuItem
            // 
            this.cutToolStripMenuItem.Name = "cutToolStripMenuItem";
            this.cutToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
            this.cutToolStripMenuItem.Text = "Cut";
            this.cutToolStripMenuItem.Click += new System.EventHandler(this.cutToolStripMenuItem_Click);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
            this.copyToolStripMenuItem.Text = "Copy";
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
            this.pasteToolStripMenuItem.Text = "Paste";
            this.pasteToolStripMenuItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
            // 
            // flipHorizontallyToolStripMenuItem
            // 
            this.flipHorizontallyToolStripMenuItem.Name = "flipHorizontallyToolStripMenuItem";
            this.flipHorizontallyToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
            this.flipHorizontallyToolStripMenuItem.Text = "Flip Horizontally";
            this.flipHorizontallyToolStripMenuItem.Click += new System.EventHandler(this.flipHorizontallyToolStripMenuItem_Click);
            // 
            // flipVerticallyToolStripMenuItem
            // 
            this.flipVerticallyToolStripMenuItem.Name = "flipVerticallyToolStripMenuItem";
            this.flipVerticallyToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
            this.flipVerticallyToolStripMenuItem.Text = "Flip Vertically";
            this.flipVerticallyToolStripMenuItem.Click += new System.EventHandler(this.flipVerticallyToolStripMenuItem_Click);
            // 
            // TilemapEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "TilemapEditor";
            this.SizeChanged += new System.EventHandler(this.TilemapEditor_SizeChanged);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.TilemapEditor_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.TilemapEditor_MouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.TilemapEditor_MouseUp);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.TilemapEditor_MouseMove);
            this.MouseLeave += new System.EventHandler(this.TilemapEditor_MouseLeave);
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
