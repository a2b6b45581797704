/*
 * Event data carrying a single Tilemap, set in the constructor and exposed read-only.
 */
using System;

namespace TilemapEditor
{
    public class TilesSelectedEventArgs : EventArgs
    {
        private Tilemap tilemap;

        public TilesSelectedEventArgs(Tilemap t)
        {
            tilemap = t;
        }

        public Tilemap Tilemap
        {
            get
            {
                return tilemap;
            }
        }
    }
}
