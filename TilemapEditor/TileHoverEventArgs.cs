/*
 * Event data for a hovered tile: the tile, its x and y position, and whether it is the selected
 * tile, all set by the constructor.
 */
using System;

namespace TilemapEditor
{
    public class TileHoverEventArgs : EventArgs
    {
        private Tile tile;
        private int x;
        private int y;
        private bool isSelectedTile;

        public TileHoverEventArgs(Tile t, int xPos, int yPos, bool selected)
        {
            tile = t;
            x = xPos;
            y = yPos;
            isSelectedTile = selected;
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

        /// <summary>
        /// Tile is the only member with a setter; the position and the selection flag stay fixed
        /// once constructed.
        /// </summary>
        public Tile Tile
        {
            get
            {
                return tile;
            }
            set
            {
                tile = value;
            }
        }

        public bool IsSelectedTile
        {
            get
            {
                return isSelectedTile;
            }
        }
    }
}
