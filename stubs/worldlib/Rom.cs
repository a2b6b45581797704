// A stand-in for the ROM library's Rom: only the members VisualGraphicsSelector calls.
using System.IO;

namespace worldlib
{
	/// <summary>
	/// A LoROM image read whole from a file, and the pointers to its graphics files.
	/// </summary>
	public class Rom
	{
		private string filePath;
		private byte[] data;

		/// <summary>
		/// Reads the whole file, skipping a 512-byte copier header.
		/// </summary>
		public Rom(string filePath)
		{
			this.filePath = filePath;
			byte[] file = File.ReadAllBytes(filePath);
			int header = (file.Length % 0x8000 == 0x200) ? 0x200 : 0;
			data = new byte[file.Length - header];
			System.Array.Copy(file, header, data, 0, data.Length);
		}

		public string FilePath
		{
			get { return filePath; }
		}

		/// <summary>
		/// Whether the slot has a pointer that is not 0 and lies inside the file.
		/// </summary>
		public bool GraphicsFileExists(int number)
		{
			int pointer = GetPointer(number);
			return (pointer != 0) && (ToOffset(pointer) < data.Length);
		}

		public GraphicsFile GetGraphicsFile(int number)
		{
			return new GraphicsFile(data, ToOffset(GetPointer(number)));
		}

		/// <summary>
		/// The slot's 24-bit SNES pointer, or 0 where the slot has none.
		/// </summary>
		private int GetPointer(int number)
		{
			if ((number >= 0x00) && (number <= 0x31))
				return ReadByte(0x00B992 + number) | (ReadByte(0x00B9C4 + number) << 8) | (ReadByte(0x00B9F6 + number) << 16);
			if ((number >= 0x80) && (number <= 0xFF))
				return ReadPointer(0x0FF600 + 3 * (number - 0x80));
			if ((number >= 0x100) && (number <= 0xFFF))
			{
				int table = ReadPointer(0x0FF937);
				return (table == 0) ? 0 : ReadPointer(table + 3 * (number - 0x100));
			}
			return 0;
		}

		private int ReadPointer(int address)
		{
			return ReadByte(address) | (ReadByte(address + 1) << 8) | (ReadByte(address + 2) << 16);
		}

		/// <summary>
		/// The byte at a SNES address; 0 past the end of the file.
		/// </summary>
		private int ReadByte(int address)
		{
			int offset = ToOffset(address);
			return (offset < data.Length) ? data[offset] : 0;
		}

		/// <summary>
		/// LoROM: bank:addr is file offset (bank &amp; 0x7F) * 0x8000 + (addr &amp; 0x7FFF).
		/// </summary>
		private static int ToOffset(int address)
		{
			return ((address >> 16) & 0x7F) * 0x8000 + (address & 0x7FFF);
		}
	}
}
