using System.Collections.Generic;
using System.Drawing;

namespace TilemapEditor
{
    /// <summary>
    /// A grid of tiles, held as rows that grow and shrink with ListExtra.Resize. It keeps the
    /// bitmap it last drew and redraws only the cells changed since.
    /// </summary>
    public class Tilemap
    {
        private List<List<Tile>> rows = new List<List<Tile>>();
        private int tileCountX = 0;
        private int tilePixelSize = 8;
        private Tile defaultTile;
        private Bitmap bitmap;
        private bool fullRefresh = true;
        private HashSet<Point> changedCells = new HashSet<Point>();

        /// <summary>
        /// Raised by PasteTo before each tile is written; the handler may replace e.Tile.
        /// </summary>
        public event TileEventHandler TilePasteUpdate;

        public int TileCountX
        {
            get { return tileCountX; }
        }

        public int TileCountY
        {
            get { return rows.Count; }
        }

        public int TilePixelSize
        {
            get { return tilePixelSize; }
            set
            {
                tilePixelSize = value;
                bitmap = null;
            }
        }

        /// <summary>
        /// The tile that new and erased cells get.
        /// </summary>
        public Tile DefaultTile
        {
            get { return defaultTile; }
            set { defaultTile = value; }
        }

        /// <summary>
        /// Gets the tile at a cell, or null outside the map.
        /// </summary>
        public Tile GetAt(int x, int y)
        {
            if ((x < 0) || (y < 0) || (x >= TileCountX) || (y >= TileCountY))
                return null;
            return rows[y][x];
        }

        /// <summary>
        /// Sets the tile at a cell; a cell outside the map is ignored.
        /// </summary>
        public void SetAt(int x, int y, Tile tile)
        {
            if ((x < 0) || (y < 0) || (x >= TileCountX) || (y >= TileCountY))
                return;
            rows[y][x] = tile;
            changedCells.Add(new Point(x, y));
        }

        /// <summary>
        /// Changes the size; tiles in the overlap stay and new cells get DefaultTile.
        /// </summary>
        public void Resize(int x, int y)
        {
            tileCountX = x;
            rows.Resize(y);
            foreach (List<Tile> row in rows)
            {
                row.Resize(x, defaultTile);
            }
            bitmap = null;
        }

        /// <summary>
        /// Makes every cell void, keeping the size.
        /// </summary>
        public void Clear()
        {
            foreach (List<Tile> row in rows)
            {
                for (int x = 0; x < row.Count; x++)
                    row[x] = null;
            }
            fullRefresh = true;
        }

        /// <summary>
        /// Sets the cells in range to DefaultTile.
        /// </summary>
        public void Erase(Rectangle range)
        {
            for (int y = range.Top; y < range.Bottom; y++)
            {
                for (int x = range.Left; x < range.Right; x++)
                    SetAt(x, y, defaultTile);
            }
        }

        /// <summary>
        /// A new tilemap holding the tiles in range, with this map's tile size and default tile.
        /// </summary>
        public Tilemap CopyFrom(Rectangle range)
        {
            Tilemap copy = new Tilemap();
            copy.tilePixelSize = tilePixelSize;
            copy.defaultTile = defaultTile;
            copy.Resize(range.Width, range.Height);
            for (int y = 0; y < range.Height; y++)
            {
                for (int x = 0; x < range.Width; x++)
                    copy.SetAt(x, y, GetAt(range.X + x, range.Y + y));
            }
            return copy;
        }

        /// <summary>
        /// Writes every tile into target at the offset (x, y), skipping cells outside target.
        /// TilePasteUpdate is raised before each, and the tile it leaves is the one written.
        /// </summary>
        public void PasteTo(Tilemap target, int x, int y)
        {
            for (int sourceY = 0; sourceY < TileCountY; sourceY++)
            {
                for (int sourceX = 0; sourceX < TileCountX; sourceX++)
                {
                    int targetX = x + sourceX;
                    int targetY = y + sourceY;
                    if ((targetX < 0) || (targetY < 0) || (targetX >= target.TileCountX) || (targetY >= target.TileCountY))
                        continue;
                    TileEventArgs e = new TileEventArgs(GetAt(sourceX, sourceY), targetX, targetY);
                    if (TilePasteUpdate != null)
                        TilePasteUpdate(this, e);
                    target.SetAt(targetX, targetY, e.Tile);
                }
            }
        }

        /// <summary>
        /// A copy whose tiles are cloned too, so it shares no tile with this map.
        /// </summary>
        public Tilemap Clone()
        {
            Tilemap copy = CopyFrom(new Rectangle(0, 0, TileCountX, TileCountY));
            foreach (List<Tile> row in copy.rows)
            {
                for (int x = 0; x < row.Count; x++)
                {
                    if (row[x] != null)
                        row[x] = (Tile)row[x].Clone();
                }
            }
            return copy;
        }

        /// <summary>
        /// Makes the next ToBitmap redraw every cell, for tiles whose drawing has changed.
        /// </summary>
        public void SetToFullRefresh()
        {
            fullRefresh = true;
        }

        /// <summary>
        /// The map drawn, void cells left transparent; null for a map with no cells.
        /// </summary>
        public Bitmap ToBitmap()
        {
            if ((TileCountX == 0) || (TileCountY == 0))
                return null;
            if (bitmap == null)
            {
                bitmap = new Bitmap(TileCountX * tilePixelSize, TileCountY * tilePixelSize);
                fullRefresh = true;
            }
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                for (int y = 0; y < TileCountY; y++)
                {
                    for (int x = 0; x < TileCountX; x++)
                    {
                        if (!fullRefresh && !changedCells.Contains(new Point(x, y)))
                            continue;
                        Point cell = new Point(x * tilePixelSize, y * tilePixelSize);
                        // The cell is emptied first, so a redrawn tile replaces what was there.
                        g.SetClip(new Rectangle(cell, new Size(tilePixelSize, tilePixelSize)));
                        g.Clear(Color.Transparent);
                        if (rows[y][x] != null)
                        {
                            using (Bitmap tileBitmap = rows[y][x].GenerateBitmap())
                                g.DrawImageUnscaled(tileBitmap, cell);
                        }
                    }
                }
            }
            fullRefresh = false;
            changedCells.Clear();
            return bitmap;
        }
    }
}
