/*
 * Event data describing a floating paste as a source and a destination rectangle, both fixed at
 * construction.
 */
using System;
using System.Drawing;

namespace TilemapEditor
{
    public class TileFloatPasteEventArgs : EventArgs
    {
        private Rectangle sourceRectangle;
        private Rectangle destinationRectangle;
        private bool handled;

        public Rectangle SourceRectangle
        {
            get { return sourceRectangle; }
        }

        public Rectangle DestinationRectangle
        {
            get { return destinationRectangle; }
        }

        /// <summary>
        /// Handled starts false and is the only writable member, so a subscriber can mark the paste
        /// as dealt with.
        /// </summary>
        public bool Handled
        {
            get { return handled; }
            set { handled = value; }
        }

        public TileFloatPasteEventArgs(Rectangle src, Rectangle dest)
        {
            sourceRectangle = src;
            destinationRectangle = dest;
        }
    }
}
