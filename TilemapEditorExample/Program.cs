/*
 * Builds a 16 x 12 map of solid-colour tiles and hosts it in a form, with undo wired so that each
 * undoable action backs up the map and Ctrl+Z restores the last backup. The constructor sets the
 * default tile, tile size and magnification, sizes the map, then fills every cell before adding
 * the editor and fitting the form to it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TilemapEditor;

namespace TilemapEditorExample
{
    /// <summary>
    /// A tile of one solid colour.
    /// </summary>
    public class ColorTile : Tile
    {
        private Color color;

        public ColorTile(Color c)
        {
            color = c;
        }

        public override Bitmap GenerateBitmap()
        {
            // The bitmap is always 8 x 8, the same as the TilePixelSize the form sets.
            Bitmap b = new Bitmap(8, 8);
            using (Graphics g = Graphics.FromImage(b))
            {
                g.Clear(color);
            }
            return b;
        }
    }

    /// <summary>
    /// A form doing a host's part for a TilemapEditor: its tiles, and undo on Ctrl+Z.
    /// </summary>
    public class ExampleForm : Form
    {
        private TilemapEditor.TilemapEditor tilemapEditor = new TilemapEditor.TilemapEditor();

        public ExampleForm()
        {
            Color[] colors = { Color.Black, Color.Red, Color.Green, Color.Gold, Color.White };
            Text = "TilemapEditor example";
            tilemapEditor.AutoSize = true;
            tilemapEditor.RepeatTilemap = false;
            tilemapEditor.DefaultTile = new ColorTile(colors[0]);
            tilemapEditor.TilePixelSize = 8;
            tilemapEditor.Magnification = 2;
            tilemapEditor.ResizeTilemap(16, 12);
            for (int y = 0; y < 12; y++)
            {
                // Colours run in blocks of 4 columns by 3 rows: cell (5, 4) takes 5 / 4 + 4 / 3 =
                // 2, Green, and the modulo wraps the sum back into the five colours.
                for (int x = 0; x < 16; x++)
                    tilemapEditor.SetTileAt(x, y, new ColorTile(colors[(x / 4 + y / 3) % colors.Length]));
            }
            tilemapEditor.AllowUndo();
            // Without this handler no backup is taken, and Ctrl+Z has nothing to restore.
            tilemapEditor.UndoableActionOccurred += delegate { tilemapEditor.BackupToUndo(); };
            Controls.Add(tilemapEditor);
            ClientSize = tilemapEditor.Size;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Returning true marks Ctrl+Z as handled; every other key goes to the default
            // handling.
            if (keyData == (Keys.Control | Keys.Z))
            {
                tilemapEditor.Undo();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        [STAThread]
        static void Main()
        {
            Application.Run(new ExampleForm());
        }
    }
}
