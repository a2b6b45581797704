using System;
using System.Drawing;

namespace TilemapEditor
{
    /// <summary>
    /// One cell of a tilemap; a host derives its own tiles from this and says how each is drawn.
    /// </summary>
    public abstract class Tile : ICloneable
    {
        /// <summary>
        /// Draws the tile at its own pixel size. The editor paints it, and inverts it for the
        /// hovered tile.
        /// </summary>
        public abstract Bitmap GenerateBitmap();

        /// <summary>
        /// An independent copy of the tile. A subclass that holds mutable references copies them
        /// too.
        /// </summary>
        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }
}
