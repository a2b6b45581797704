/*
 * Event data carrying one Rectangle, stored as the tilemap bounds and exposed read-only through
 * Bounds; it holds no tiles.
 */
using System;
using System.Drawing;

namespace TilemapEditor
{
    public class TilesSelectingEventArgs : EventArgs
    {
        private Rectangle tilemapBounds;

        public TilesSelectingEventArgs(Rectangle t)
        {
            tilemapBounds = t;
        }

        public Rectangle Bounds
        {
            get
            {
                return tilemapBounds;
            }
        }
    }
}
