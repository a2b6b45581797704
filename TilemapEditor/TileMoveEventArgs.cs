/*
 * Event data pairing a bottom and a top Tile with a Point position, all read-only after
 * construction.
 */
using System;
using System.Drawing;

namespace TilemapEditor
{
    public class TileMoveEventArgs : EventArgs
    {
        private Tile bottomTile;

        private Tile topTile;

        private Point tilePoint;

        public Tile BottomTile
        {
            get 
            {
                return bottomTile; 
            }
        }

        public Tile TopTile
        {
            get 
            {
                return topTile; 
            }
        }

        public Point TilePoint
        {
            get
            {
                return tilePoint;
            }
        }

        /// <summary>
        /// The parameters have the same names as the fields, so this. is needed to assign the
        /// fields rather than the parameters themselves.
        /// </summary>
        public TileMoveEventArgs(Tile bottomTile, Tile topTile, Point tilePoint)
            : base()
        {
            this.bottomTile = bottomTile;
            this.topTile = topTile;
            this.tilePoint = tilePoint;
        }
    }
}
