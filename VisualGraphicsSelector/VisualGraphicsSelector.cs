/*
 * Builds a table of 0x1000 graphics slot records for a ROM and keeps a per-slot cache of
 * decompressed bitmaps. The constructor merges its sources in a fixed order, each overwriting the
 * one before slot by slot: placeholders, defaults from an embedded XML resource, the per-ROM
 * .gfxml override file, then flags from the ROM's contents and from loose ExGFX .bin files beside
 * the ROM. GraphicsFileInfo holds one slot's name, uses, bpp and slot tags, and writes itself out
 * in the same XML shape that GetInfoFromXml reads back. Bitmaps from loose files are cached up
 * front, while ROM graphics are decompressed lazily on first access.
 */
using Path = System.IO.Path;
using Directory = System.IO.Directory;
using File = System.IO.File;
using Assembly = System.Reflection.Assembly;
using ArgumentException = System.ArgumentException;
using FileNotFoundException = System.IO.FileNotFoundException;

using worldlib;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Security;

namespace VisualGraphicsSelector
{
	public class GraphicsFileInfoList
	{		
		[Serializable]
		public class NoEmptyGraphicsSlotException : Exception
		{
			public override string Message
			{
				get
				{
					return "Could not find any empty ExGFX slots in the ROM.";
				}
			}
		}

		public GraphicsFileInfoList(Rom rom)
		{
			// Init our file info list
			this.rom = rom;

			// Both lists get one entry per slot so that they can be indexed directly by slot
			// number throughout.
			for (int i=0; i<0x1000; i++)
			{
				allGraphicsFiles.Add(new GraphicsFileInfo());
				allGraphicsFiles[i].SlotNumber = i;
				indexedBitmaps.Add(null);
			}

			// Unused slots
			for (int i=0; i<50; i++) {
				// Assigning Name also clears Unused, so slots 0 to 0x7F are never reported as
				// free.
				allGraphicsFiles[i].Name = "";
			}

			for (int i=50; i<127; i++) {
				allGraphicsFiles[i].Name = "DO NOT USE!";
			}
			allGraphicsFiles[127].Name = "Skip file";			

			// Load in the default info
			string tempPathName = Path.GetTempFileName();
			// The embedded defaults are passed through a temporary file because GetInfoFromXml
			// only reads from a path.
			File.WriteAllText(tempPathName, GetResourceTextFile("DefaultFiles.xml"));
			defaultFiles = GetInfoFromXml(tempPathName);
			File.Delete(tempPathName);

			// Now load in any overrides from file
			string romDirectoryPath = Path.GetDirectoryName(rom.FilePath);
			string romFilename = Path.GetFileName(rom.FilePath);

			// For a ROM at C:\hacks\game.smc this reads C:\hacks\game.gfxml; a missing file gives
			// an empty list.
			overriddenFiles = GetInfoFromXml(GetStandardOverrideFileName(romDirectoryPath, romFilename));

			foreach (GraphicsFileInfo gfx in defaultFiles)
			{
				// Parsed records replace the placeholder objects outright, so these instances are
				// shared with defaultFiles and overriddenFiles.
				allGraphicsFiles[gfx.SlotNumber] = gfx;
			}

			foreach (GraphicsFileInfo gfx in overriddenFiles)
			{
				allGraphicsFiles[gfx.SlotNumber] = gfx;
			}

			// Any slot the ROM holds, except 0x7F, is marked in use, and a slot that was still
			// unused gets the name "Unnamed".
			foreach (GraphicsFileInfo gfx in Info)
			{
				if (rom.GraphicsFileExists(gfx.SlotNumber) && (gfx.SlotNumber != 0x7F))
				{
					if (gfx.Unused)
						gfx.Name = "Unnamed";

					gfx.Unused = false;
				}
			}

			// Now the loose .bin files in ExGraphics
			string rawGfxFolderLocation = Path.GetDirectoryName(rom.FilePath)+ "\\ExGraphics";
			if (Directory.Exists(rawGfxFolderLocation))
				foreach (string file in Directory.GetFiles(rawGfxFolderLocation))
				{
					try
					{
						if (Path.GetExtension(file) != ".bin")
							continue;

						string fileName = Path.GetFileNameWithoutExtension(file);
						// The first five characters are dropped without being checked, so
						// ExGFX80A.bin maps to slot 0x80A; a name too short, a non-hex part or a
						// slot past 0xFFF throws, and the empty catch skips that file.
						string hexValue = fileName.Substring("ExGFX".Length);
						Int32 filePtrValue = Convert.ToInt32(hexValue, 16);
						bool wasUnused = allGraphicsFiles[filePtrValue].Unused;
						allGraphicsFiles[filePtrValue].Straggler = true;
						allGraphicsFiles[filePtrValue].Unused = false;
						if (wasUnused)
							allGraphicsFiles[filePtrValue].Name = "Unnamed";
						// Caching the loose file's bytes here makes GetBitmapAt return them
						// instead of decompressing from the ROM.
						indexedBitmaps[filePtrValue] = File.ReadAllBytes(file);
					}
					catch
					{
					}
				}

			// This runs after the loose files are merged, and WriteXml keeps only slots with a
			// cached bitmap, so the file written here lists just the loose-file slots.
			if (overriddenFiles.Count == 0)
			{
				WriteXml(GetStandardOverrideFileName(romDirectoryPath, romFilename));
			}
		}

		/// <summary>
		/// Scans from 0x80 upward and reserves the first free slot by clearing Unused before
		/// returning it, so repeated calls hand out different slots. Throws
		/// NoEmptyGraphicsSlotException when every slot up to 0xFFF is taken.
		/// </summary>
		public int GetUnusedGraphicsSlot()
		{
			for (int i=128; i<0x1000; i++)
			{
				if (Info[i].Unused)
				{
					Info[i].Unused = false;
					return i;
				}
			}

			throw new NoEmptyGraphicsSlotException();
		}

		/// <summary>
		/// Compares the bytes with every slot's bitmap and returns the lowest slot that matches
		/// exactly, or -1. Because it goes through GetBitmapAt, a scan decompresses and caches each
		/// ROM slot it reaches.
		/// </summary>
		public int GetMatchingGraphicsSlot(byte[] graphics)
		{
			for (int i=0; i<0x1000; i++)
			{
				byte[] existingGraphics = GetBitmapAt(i);
				if (existingGraphics != null && graphics.Length == existingGraphics.Length)
				{
					// check contents, all must be equal
					bool allEqual = true;
					for(int j=0; j<graphics.Length; j++)
					{
						if(graphics[j] != existingGraphics[j])
						{
							allEqual = false;
							break;
						}
					}

					if (allEqual)
						return i;
				}
			}
			return -1;
		}

		public static string GetStandardOverrideFileName(string romDirectoryPath, string romFilename)
		{
			return romDirectoryPath + '\\' + Path.GetFileNameWithoutExtension(romFilename) + ".gfxml";
		}

		/// <summary>
		/// Only slots whose bitmap is cached, through loose files, GetBitmapAt or SetBitmapAt, are
		/// written; named slots that were never loaded are left out.
		/// </summary>
		public void WriteXml(string xmlPath)
		{
			string xmlString =
				"<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n\n" +
				"<files>\n";

			for (int i=0; i<0x1000; i++)
			{
				if(indexedBitmaps[i] != null)
					xmlString +=
						Info[i].ToXml() + "\n\n";
			}

			xmlString += "\n</files>";

			File.WriteAllText(xmlPath, xmlString);
		}

		public void WriteXml(string romDirectoryPath, string romFilename)
		{
			this.WriteXml(GetStandardOverrideFileName(romDirectoryPath, romFilename));
		}

		/// <summary>
		/// Returns an empty list when the file does not exist. Index and bpp are read as hex, and a
		/// file element without an index attribute keeps slot number 0.
		/// </summary>
		public static List<GraphicsFileInfo> GetInfoFromXml(string xmlPath)
		{
			List<GraphicsFileInfo> outputList = new List<GraphicsFileInfo>();

			if (!File.Exists(xmlPath))
				return outputList;

			XmlDocument doc = new XmlDocument();
			// With no resolver, the document does not fetch external resources such as DTDs while
			// loading.
			doc.XmlResolver = null;
			doc.Load(xmlPath.Replace('/', '\\'));

			// The root element must be named files; otherwise node is null and reading its
			// children throws.
			XmlNode node = doc["files"];

			XmlNodeList childNodes = node.ChildNodes;

			foreach (XmlNode childNode in childNodes)
			{
				// Only file elements are entries; any other node, such as a comment, is skipped.
				GraphicsFileInfo gfx = new GraphicsFileInfo();

				if (childNode.Name == "file")
				{
					XmlAttributeCollection attributes = childNode.Attributes;

					foreach (XmlAttribute attribute in attributes)
					{
						if (attribute.Name == "index")
							gfx.SlotNumber = Convert.ToInt32(attribute.Value, 16);
					}

					foreach (XmlNode childChildNode in childNode.ChildNodes)
					{
						if (childChildNode.Name == "name")
							gfx.Name = childChildNode.InnerText;

						if (childChildNode.Name == "uses")
							gfx.Uses = childChildNode.InnerText;

						if (childChildNode.Name == "bpp")
							gfx.BitsPerPixel = Convert.ToInt32(childChildNode.InnerText, 16);

						if (childChildNode.Name == "slot")
							gfx.SetSlotsFromString(childChildNode.InnerText);
					}

					// Set explicitly so that a file element with no children still counts as used.
					gfx.Unused = false;

					outputList.Add(gfx);
				}
			}

			return outputList;
		}

		public List<GraphicsFileInfo> Info
		{
			get{return allGraphicsFiles;}
			set{allGraphicsFiles = value;}
		}

		/// <summary>
		/// Decompresses a ROM slot on first request and caches the result; slot 0x7F and slots
		/// absent from the ROM stay null unless a loose file or SetBitmapAt filled them.
		/// </summary>
		public byte[] GetBitmapAt(int index)
		{
			if (this.indexedBitmaps[index] == null && rom.GraphicsFileExists(index) && index != 0x7F)
				this.indexedBitmaps[index] = rom.GetGraphicsFile(index).Decompress();
			return this.indexedBitmaps[index];
		}

		/// <summary>
		/// Changes only the cache, not the slot record; the new bitmap is what WriteXml and
		/// GetMatchingGraphicsSlot see afterward.
		/// </summary>
		public byte[] SetBitmapAt(int index, byte[] newBitmap)
		{
			this.indexedBitmaps[index] = newBitmap;
			return this.indexedBitmaps[index];
		}

		/** Private methods **/

		private string GetResourceTextFile(string filename)
		{
			string result = string.Empty;
			try
			{
				Assembly thisExe = Assembly.GetExecutingAssembly();

				string resourceName = filename;
				// Manifest names are namespace-qualified, so the first name containing the file
				// name is used; if none matches, the bare name is tried.
				foreach (string name in thisExe.GetManifestResourceNames())
				{
					if (name.Contains(filename))
					{
						resourceName = name;
						break;
					}
				}

				using (System.IO.Stream file = thisExe.GetManifestResourceStream(resourceName))
				using (System.IO.StreamReader sr = new System.IO.StreamReader(file))
				{
					result = sr.ReadToEnd();
				}
			}
			catch
			{
				// Any failure, such as a missing resource, yields an empty string.
				return "";
			}
			return result;
		}

		/// <summary>
		/// The constructor fills exactly 0x1000 entries; the larger capacity only preallocates.
		/// </summary>
		private List<GraphicsFileInfo> allGraphicsFiles = new List<GraphicsFileInfo>(0x10000);
		/// <summary>
		/// Runs parallel to allGraphicsFiles; null means no bitmap has been loaded for that slot.
		/// </summary>
		private List<byte[]> indexedBitmaps = new List<byte[]>();
		private List<GraphicsFileInfo> defaultFiles;
		private List<GraphicsFileInfo> overriddenFiles;
		private Rom rom;

	}

	public class GraphicsFileInfo
	{
		public GraphicsFileInfo()
		{
		}

		public int SlotNumber
		{
			get{return number;}
			set{number = value;}
		}

		/// <summary>
		/// Every setter except SlotNumber and Unused clears the unused flag, so assigning any
		/// field, even to its default, marks the slot in use.
		/// </summary>
		public int BitsPerPixel
		{
			get{return bpp;}
			set{bpp = value; unused = false;}
		}

		public string Name
		{
			get{return name;}
			set{name = value; unused = false;}
		}

		public string Uses
		{
			get{return uses;}
			set{uses = value; unused = false;}
		}

		public bool Unused
		{
			get{return unused;}
			// Setting Unused to true resets the name to "Unused"; setting it to false leaves the
			// name unchanged.
			set{unused = value; if (unused) name = "Unused";}
		}

		public bool ForegroundSlot1
		{
			get{return fg1;}
			set{fg1 = value; unused = false;}
		}

		public bool ForegroundSlot2
		{
			get{return fg2;}
			set{fg2 = value; unused = false;}
		}

		public bool BackgroundSlot1
		{
			get{return bg1;}
			set{bg1 = value; unused = false;}
		}

		public bool ForegroundSlot3
		{
			get{return fg3;}
			set{fg3 = value; unused = false;}
		}

		public bool BackgroundSlot2
		{
			get{return bg2;}
			set{bg2 = value; unused = false;}
		}

		public bool BackgroundSlot3
		{
			get{return bg3;}
			set{bg3 = value; unused = false;}
		}

		public bool SpriteSlot1
		{
			get{return sp1;}
			set{sp1 = value; unused = false;}
		}

		public bool SpriteSlot2
		{
			get{return sp2;}
			set{sp2 = value; unused = false;}
		}

		public bool SpriteSlot3
		{
			get{return sp3;}
			set{sp3 = value; unused = false;}
		}

		public bool SpriteSlot4
		{
			get{return sp4;}
			set{sp4 = value; unused = false;}
		}
		public bool AnimationSlot2
		{
			get{return an2;}
			set{an2 = value; unused = false;}
		}

		public bool Layer3Slot1
		{
			get{return lt1;}
			set{lt1 = value; unused = false;}
		}

		public bool Layer3Slot2
		{
			get{return lt2;}
			set{lt2 = value; unused = false;}
		}

		public bool Layer3Slot3
		{
			get{return lt3;}
			set{lt3 = value; unused = false;}
		}
		
		public bool Layer3Slot4
		{
			get{return lt4;}
			set{lt4 = value; unused = false;}
		}

		public bool DataSlot
		{
			get{return dat;}
			set{dat = value; unused = false;}
		}

		public bool UserDefinedSlot1
		{
			get{return ud1;}
			set{ud1 = value; unused = false;}
		}

		public bool UserDefinedSlot2
		{
			get{return ud2;}
			set{ud2 = value; unused = false;}
		}

		public bool UserDefinedSlot3
		{
			get{return ud3;}
			set{ud3 = value; unused = false;}
		}

		public bool UserDefinedSlot4
		{
			get{return ud4;}
			set{ud4 = value; unused = false;}
		}

		public bool Straggler    // whether graphic is not inserted w/asar patch into rom
		{
			get{return straggler;}
			set{straggler = value; unused = false;}
		}

		/// <summary>
		/// Compares against a single exact, case-sensitive tag; unknown text changes nothing, and
		/// flags already set are kept because each one is ORed.
		/// </summary>
		public void SetSlotsFromString(string input)
		{
			fg1 |= (input == "FG1");
			fg2 |= (input == "FG2");
			fg3 |= (input == "FG3");
			bg1 |= (input == "BG1");
			bg2 |= (input == "BG2");
			bg3 |= (input == "BG3");
			sp1 |= (input == "SP1");
			sp2 |= (input == "SP2");
			sp3 |= (input == "SP3");
			sp4 |= (input == "SP4");
			lt1 |= (input == "LT1");
			lt2 |= (input == "LT2");
			lt3 |= (input == "LT3");
			lt4 |= (input == "LT4");
			an2 |= (input == "AN2");
			dat |= (input == "DAT");
			ud1 |= (input == "UD1");
			ud2 |= (input == "UD2");
			ud3 |= (input == "UD3");
			ud4 |= (input == "UD4");
		}

		public override string ToString()
		{
			// Slot 0x80A named "Unnamed" that is flagged as a straggler gives "$80A Unnamed
			// (uninserted)"; X2 pads slot 5 to "$05".
			return "$" + this.number.ToString("X2") + " " + name + (straggler ? " (uninserted)" : "");
		}

		/// <summary>
		/// Writes index and bpp in hex to match the parser; the straggler and unused flags are not
		/// written.
		/// </summary>
		public string ToXml()
		{
			string xmlString = "";

			xmlString += "\t<file index=\"" + SecurityElement.Escape(number.ToString("X")) + "\">\n";
			xmlString += "\t\t<name>" + SecurityElement.Escape(name) + "</name>\n";
			xmlString += "\t\t<uses>" + SecurityElement.Escape(uses) + "</uses>\n";
			xmlString += "\t\t<bpp>" + SecurityElement.Escape(bpp.ToString("X")) + "</bpp>\n";
			if (fg1) xmlString += "\t\t<slot>FG1</slot>\n";
			if (fg2) xmlString += "\t\t<slot>FG2</slot>\n";
			if (bg1) xmlString += "\t\t<slot>BG1</slot>\n";
			if (fg3) xmlString += "\t\t<slot>FG3</slot>\n";
			if (bg2) xmlString += "\t\t<slot>BG2</slot>\n";
			if (bg3) xmlString += "\t\t<slot>BG3</slot>\n";
			if (sp1) xmlString += "\t\t<slot>SP1</slot>\n";
			if (sp2) xmlString += "\t\t<slot>SP2</slot>\n";
			if (sp3) xmlString += "\t\t<slot>SP3</slot>\n";
			if (sp4) xmlString += "\t\t<slot>SP4</slot>\n";
			if (lt1) xmlString += "\t\t<slot>LT1</slot>\n";
			if (lt2) xmlString += "\t\t<slot>LT2</slot>\n";
			if (lt3) xmlString += "\t\t<slot>LT3</slot>\n";
			if (lt4) xmlString += "\t\t<slot>LT4</slot>\n";
			if (an2) xmlString += "\t\t<slot>AN2</slot>\n";
			if (dat) xmlString += "\t\t<slot>DAT</slot>\n";
			if (ud1) xmlString += "\t\t<slot>UD1</slot>\n";
			if (ud2) xmlString += "\t\t<slot>UD2</slot>\n";
			if (ud3) xmlString += "\t\t<slot>UD3</slot>\n";
			if (ud4) xmlString += "\t\t<slot>UD4</slot>\n";
			
			xmlString +=
				"\t</file>";

			return xmlString;
		}

		/// <summary>
		/// These starting values, the name "Unused" with unused set to true, are what a slot keeps
		/// until any setter is called.
		/// </summary>
		private string name = "Unused";
		private string uses = "";
		private int number;
		private int bpp;

		private bool unused = true;
		private bool fg1;
		private bool fg2;
		private bool bg1;
		private bool fg3;
		private bool bg2;
		private bool bg3;
		private bool sp1;
		private bool sp2;
		private bool sp3;
		private bool sp4;
		private bool an2;
		private bool lt1;
		private bool lt2;
		private bool lt3;
		private bool lt4;
		private bool dat;
		private bool ud1;
		private bool ud2;
		private bool ud3;
		private bool ud4;
		private bool straggler; // if gfx is not inserted w/asar patch into rom
	}
}
