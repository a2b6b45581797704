/*
 * Runs the slot list and the selector form against a temporary copy of a sample ROM and of one
 * loose ExGraphics file, and Dispose deletes them after each test. The tests check default names
 * and bit depths, the gfxml file that the first load writes and the next load reads as overrides,
 * free-slot and matching-slot lookups, and the tiles the form draws for chosen slots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using VisualGraphicsSelector;
using worldlib;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test works on a copy of stubs/sample (see make_sample.py for what its slots hold).
    /// </summary>
    public class VisualGraphicsSelectorTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own randomly named
        /// folder.
        /// </summary>
        private string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private string romPath;

        public VisualGraphicsSelectorTests()
        {
            // The sample files are looked for in a "sample" folder beside the test assembly.
            string sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample");
            Directory.CreateDirectory(Path.Combine(folder, "ExGraphics"));
            romPath = Path.Combine(folder, "sample.smc");
            File.Copy(Path.Combine(sample, "sample.smc"), romPath);
            // The loose file goes into ExGraphics beside the ROM, where the list is expected to
            // find it as slot 0x1A3.
            File.Copy(Path.Combine(sample, "ExGFX1A3.bin"), Path.Combine(folder, "ExGraphics", "ExGFX1A3.bin"));
        }

        public void Dispose()
        {
            // The recursive delete also removes any gfxml a test wrote.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void TheListAppliesDefaultsNamesInsertedSlotsAndTakesLooseFiles()
        {
            GraphicsFileInfoList list = new GraphicsFileInfoList(new Rom(romPath));

            Assert.Equal("GFX00", list.Info[0].Name);
            Assert.Equal(3, list.Info[0].BitsPerPixel);
            // Slots 0x80 and 0x100 have data but no name; 0x101 is expected to be marked unused.
            Assert.Equal(new[] { "Unnamed", "Unnamed", "Unused" }, new[] { list.Info[0x80].Name, list.Info[0x100].Name, list.Info[0x101].Name });
            Assert.True(list.Info[0x1A3].Straggler);
            // The loose file's bytes are expected back unchanged.
            Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "ExGraphics", "ExGFX1A3.bin")), list.GetBitmapAt(0x1A3));
        }

        [Fact]
        public void TheFirstStartWritesTheGfxmlAndTheNextReadsItAsOverrides()
        {
            // The first load writes a gfxml file named after the ROM, beside it.
            new GraphicsFileInfoList(new Rom(romPath));
            string gfxml = Path.Combine(folder, "sample.gfxml");
            string written = File.ReadAllText(gfxml);
            Assert.Contains("<file index=\"1A3\">", written);

            // Renamed entries in the file must override the defaults on the next load.
            File.WriteAllText(gfxml, written.Replace("Unnamed", "Clouds"));
            GraphicsFileInfoList list = new GraphicsFileInfoList(new Rom(romPath));

            Assert.Equal("Clouds", list.Info[0x1A3].Name);
        }

        [Fact]
        public void GetUnusedGraphicsSlotGivesTheNextFreeSlotEachTime()
        {
            GraphicsFileInfoList list = new GraphicsFileInfoList(new Rom(romPath));

            // Two calls in a row give different slots, so each call hands out a new one.
            Assert.Equal(new[] { 0x81, 0x82 }, new[] { list.GetUnusedGraphicsSlot(), list.GetUnusedGraphicsSlot() });
        }

        [Fact]
        public void GetMatchingGraphicsSlotFindsASlotByItsBytes()
        {
            // The bytes come from one list and are searched for in a second one. Flipping one bit
            // of byte 5 then leaves no slot matching, which gives -1.
            byte[] wanted = new GraphicsFileInfoList(new Rom(romPath)).GetBitmapAt(0x100);
            GraphicsFileInfoList list = new GraphicsFileInfoList(new Rom(romPath));

            Assert.Equal(0x100, list.GetMatchingGraphicsSlot(wanted));
            wanted[5] ^= 1;
            Assert.Equal(-1, list.GetMatchingGraphicsSlot(wanted));
        }

        [Fact]
        public void GfxmlReadingSkipsOtherNodesAndReadsBackTheBppThatToXmlWrites()
        {
            GraphicsFileInfo gfx = new GraphicsFileInfo();
            gfx.SlotNumber = 0x1A;
            gfx.BitsPerPixel = 0x10;
            string path = Path.Combine(folder, "test.gfxml");
            // The comment node placed before the entry must be skipped, leaving exactly one entry
            // read.
            File.WriteAllText(path, "<files><!-- a note -->" + gfx.ToXml() + "</files>");

            List<GraphicsFileInfo> read = GraphicsFileInfoList.GetInfoFromXml(path);

            Assert.Single(read);
            Assert.Equal(0x10, read[0].BitsPerPixel);
        }

        [Fact]
        public void TheFormShowsAChosenSlotsTilesAndClearsForASlotWithNoData()
        {
            using (VisualGraphicsSelectorForm form = new VisualGraphicsSelectorForm(romPath, folder, 0x105, VisualGraphicsSelectorForm.Mode.Display))
            {
                ListBox slots = (ListBox)form.Controls.Find("slotListBox", true)[0];
                TilemapEditor.TilemapEditor editor = (TilemapEditor.TilemapEditor)form.Controls.Find("tilemapEditor", true)[0];
                // One item for each slot from 0 to 0xFFF, the top of the ROM's pointer ranges.
                Assert.Equal(0x1000, slots.Items.Count);

                // Slot 0 is 3 bpp: tile 0's pixel (3, 2) is index 5 of 7.
                slots.SelectedIndex = 0;
                // 16 tiles a row over 8 rows means slot 0 decodes to between 113 and 128 tiles of
                // 24 bytes each.
                Assert.Equal(new[] { 16, 8 }, new[] { editor.TileCountX, editor.TileCountY });
                // The grey is index * 255 / (2^3 - 1).
                Assert.Equal(5 * 255 / 7, editor.GetTileAt(0, 0).GenerateBitmap().GetPixel(3, 2).R);

                // Slot 0x80 has no bpp, so is shown at 4: tile 5's pixel (6, 0) is index 8 of 15.
                slots.SelectedIndex = 0x80;
                // At 4 bpp the divisor becomes 15.
                Assert.Equal(8 * 255 / 15, editor.GetTileAt(5, 0).GenerateBitmap().GetPixel(6, 0).R);

                slots.SelectedIndex = 0x101;
                // Slot 0x101 has no data, so the view is cleared and cell (0, 0) is null.
                Assert.Null(editor.GetTileAt(0, 0));
            }
        }
    }
}
