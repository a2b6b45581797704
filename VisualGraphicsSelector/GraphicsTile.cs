using System.Drawing;

namespace VisualGraphicsSelector
{
	/// <summary>
	/// One 8 x 8 SNES planar tile, drawn in grey levels with colour index 0 darkest.
	/// </summary>
	public class GraphicsTile : TilemapEditor.Tile
	{
		private byte[] pixels = new byte[64];
		private int bitsPerPixel;

		/// <summary>
		/// Reads the 8 * bpp bytes at offset: planes 0 and 1 in the first 16 bytes, two bytes a
		/// row, planes 2 and 3 likewise in the next 16, and so on; a lone last plane takes one
		/// byte a row.
		/// </summary>
		public GraphicsTile(byte[] data, int offset, int bpp)
		{
			bitsPerPixel = bpp;
			for (int plane = 0; plane < bpp; plane++)
			{
				int planeOffset = offset + 16 * (plane / 2);
				bool lonePlane = (plane == bpp - 1) && (bpp % 2 == 1);
				for (int y = 0; y < 8; y++)
				{
					int row = lonePlane ? data[planeOffset + y] : data[planeOffset + 2 * y + (plane % 2)];
					for (int x = 0; x < 8; x++)
						pixels[y * 8 + x] |= (byte)(((row >> (7 - x)) & 1) << plane);
				}
			}
		}

		public override Bitmap GenerateBitmap()
		{
			Bitmap b = new Bitmap(8, 8);
			for (int i = 0; i < 64; i++)
			{
				int grey = pixels[i] * 255 / ((1 << bitsPerPixel) - 1);
				b.SetPixel(i % 8, i / 8, Color.FromArgb(grey, grey, grey));
			}
			return b;
		}
	}
}
