// A stand-in for the ROM library's graphics file: only the members VisualGraphicsSelector calls.
using System.Collections.Generic;

namespace worldlib
{
	/// <summary>
	/// One slot's data in the ROM, compressed in the LZ2 format.
	/// </summary>
	public class GraphicsFile
	{
		private byte[] data;
		private int offset;

		public GraphicsFile(byte[] data, int offset)
		{
			this.data = data;
			this.offset = offset;
		}

		/// <summary>
		/// Decodes chunks until the 0xFF that ends the data. A header's bits 7-5 are the command
		/// and bits 4-0 the length - 1; command 7 takes the command from bits 4-2 and a 10-bit
		/// length - 1 from bits 1-0 and the next byte.
		/// </summary>
		public byte[] Decompress()
		{
			List<byte> output = new List<byte>();
			int i = offset;
			while (data[i] != 0xFF)
			{
				int header = data[i++];
				int command = header >> 5;
				int length = (header & 0x1F) + 1;
				if (command == 7)
				{
					command = (header >> 2) & 7;
					length = (((header & 3) << 8) | data[i++]) + 1;
				}
				switch (command)
				{
					case 0:
						for (int n = 0; n < length; n++)
							output.Add(data[i++]);
						break;
					case 1:
						for (int n = 0; n < length; n++)
							output.Add(data[i]);
						i++;
						break;
					case 2:
						for (int n = 0; n < length; n++)
							output.Add(data[i + (n & 1)]);
						i += 2;
						break;
					case 3:
						for (int n = 0; n < length; n++)
							output.Add((byte)(data[i] + n));
						i++;
						break;
					case 4:
						int source = (data[i] << 8) | data[i + 1];
						i += 2;
						for (int n = 0; n < length; n++)
							output.Add(output[source + n]);
						break;
				}
			}
			return output.ToArray();
		}
	}
}
