/*
 * Event data carrying a Tile and its x and y position.
 */
using System;

namespace TilemapEditor
{
    public class TileEventArgs : EventArgs
    {
        private Tile tile;
        private int x;
        private int y;

        public TileEventArgs(Tile t, int xPos, int yPos)
        {
            tile = t;
            x = xPos;
            y = yPos;
        }

        public int X
        {
            get
            {
                return x;
            }
        }

        public int Y
        {
            get
            {
                return y;
            }
        }

        public Tile Tile
        {
            get
            {
                return tile;
            }
            // Only the tile can be replaced after construction; X and Y stay as given to the
            // constructor.
            set
            {
                tile = value;
            }
        }
    }
}
