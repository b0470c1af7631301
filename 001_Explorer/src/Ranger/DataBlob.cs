using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ranger
{
	/// <summary>
	/// A data file with a text header and a binary body. The header is a run of UTF-8 lines, each
	/// ending in '\n' (a '\r' before it is dropped), one header a line, such as "'naif_id',399";
	/// an empty line ends it. Every byte after that empty line is the data.
	/// </summary>
	public class DataBlob
	{
		public List<String> headers = new List<String>();
		public byte[] data;

		public DataBlob(Stream stream)
		{
			MemoryStream copy = new MemoryStream();
			stream.CopyTo(copy);
			byte[] bytes = copy.ToArray();

			int position = 0;
			while (true)
			{
				int end = Array.IndexOf(bytes, (byte)'\n', position);
				if (end < 0)
				{
					throw new FormatException("Data blob header is not ended by an empty line");
				}
				int length = end - position;
				if (length > 0 && bytes[end - 1] == (byte)'\r')
				{
					length--;
				}
				string line = Encoding.UTF8.GetString(bytes, position, length);
				position = end + 1;
				if (line.Length == 0)
				{
					break;
				}
				headers.Add(line);
			}

			data = new byte[bytes.Length - position];
			Array.Copy(bytes, position, data, 0, data.Length);
		}
	}
}
