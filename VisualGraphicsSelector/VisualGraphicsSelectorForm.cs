using System;
using System.IO;
using System.Windows.Forms;
using worldlib;

namespace VisualGraphicsSelector
{
	/// <summary>
	/// Lists the graphics slots of a ROM and shows the tiles of the chosen one.
	/// </summary>
	public class VisualGraphicsSelectorForm : Form
	{
		/// <summary>
		/// What the form is opened for.
		/// </summary>
		public enum Mode
		{
			Display
		}

		private const int TilesPerRow = 16;
		private GraphicsFileInfoList graphicsFiles;
		private ListBox slotListBox;
		private Panel tilePanel;
		private TilemapEditor.TilemapEditor tilemapEditor;

		public VisualGraphicsSelectorForm(string romPathName, string romDirectoryPath, int levelNumber, Mode mode)
		{
			InitializeComponent();
			graphicsFiles = new GraphicsFileInfoList(new Rom(romPathName));
			Text = Path.GetFileName(romPathName) + " - level " + levelNumber.ToString("X");
			slotListBox.Items.AddRange(graphicsFiles.Info.ToArray());
		}

		/// <summary>
		/// Shows the chosen slot's data as tiles, 16 a row, at its bits per pixel (4 where that
		/// is 0); a slot with no data clears the view.
		/// </summary>
		private void slotListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			GraphicsFileInfo gfx = (GraphicsFileInfo)slotListBox.SelectedItem;
			byte[] data = graphicsFiles.GetBitmapAt(gfx.SlotNumber);
			tilemapEditor.DeselectTiles();
			tilemapEditor.Clear();
			if (data != null)
			{
				int bpp = (gfx.BitsPerPixel == 0) ? 4 : gfx.BitsPerPixel;
				int tileCount = data.Length / (8 * bpp);
				tilemapEditor.ResizeTilemap(TilesPerRow, Math.Max(1, (tileCount + TilesPerRow - 1) / TilesPerRow));
				for (int i = 0; i < tileCount; i++)
					tilemapEditor.SetTileAt(i % TilesPerRow, i / TilesPerRow, new GraphicsTile(data, i * 8 * bpp, bpp));
			}
			tilemapEditor.Refresh();
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.slotListBox = new System.Windows.Forms.ListBox();
			this.tilePanel = new System.Windows.Forms.Panel();
			this.tilemapEditor = new TilemapEditor.TilemapEditor();
			this.tilePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// slotListBox
			// 
			this.slotListBox.Dock = System.Windows.Forms.DockStyle.Left;
			this.slotListBox.IntegralHeight = false;
			this.slotListBox.Name = "slotListBox";
			this.slotListBox.Size = new System.Drawing.Size(240, 400);
			this.slotListBox.TabIndex = 0;
			this.slotListBox.SelectedIndexChanged += new System.EventHandler(this.slotListBox_SelectedIndexChanged);
			// 
			// tilePanel
			// 
			this.tilePanel.AutoScroll = true;
			this.tilePanel.Controls.Add(this.tilemapEditor);
			this.tilePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tilePanel.Name = "tilePanel";
			this.tilePanel.TabIndex = 1;
			// 
			// tilemapEditor
			// 
			this.tilemapEditor.AutoSize = true;
			this.tilemapEditor.CanModify = false;
			this.tilemapEditor.Location = new System.Drawing.Point(0, 0);
			this.tilemapEditor.Magnification = 2D;
			this.tilemapEditor.Name = "tilemapEditor";
			this.tilemapEditor.RepeatTilemap = false;
			this.tilemapEditor.TileCountX = 16;
			this.tilemapEditor.TileCountY = 16;
			// 
			// VisualGraphicsSelectorForm
			// 
			this.ClientSize = new System.Drawing.Size(520, 400);
			this.Controls.Add(this.tilePanel);
			this.Controls.Add(this.slotListBox);
			this.Name = "VisualGraphicsSelectorForm";
			this.tilePanel.ResumeLayout(false);
			this.tilePanel.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
