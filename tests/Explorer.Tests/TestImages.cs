using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

namespace Explorer.Tests
{
	static class TestImages
	{
		/// <summary>An RGBA PNG of width x height pixels: the given ones, row by row from the top, else all grey.</summary>
		public static byte[] Png(int width, int height, params Color32[] pixels)
		{
			MemoryStream raw = new MemoryStream();
			for (int y = 0; y < height; y++)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels.Length > 0 ? pixels[y * width + x] : new Color32(128, 128, 128, 128);
					raw.Write(new[] { c.r, c.g, c.b, c.a }, 0, 4);
				}
			}
			MemoryStream packed = new MemoryStream();
			using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Optimal, true))
				raw.WriteTo(z);

			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			MemoryStream header = new MemoryStream();
			header.Write(BigEndian((uint)width), 0, 4);
			header.Write(BigEndian((uint)height), 0, 4);
			header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
			Chunk(png, "IHDR", header.ToArray());
			Chunk(png, "IDAT", packed.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Chunk(Stream png, string type, byte[] data)
		{
			byte[] body = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type).CopyTo(body, 0);
			data.CopyTo(body, 4);
			uint crc = 0xFFFFFFFF;
			foreach (byte b in body)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			png.Write(BigEndian((uint)data.Length), 0, 4);
			png.Write(body, 0, body.Length);
			png.Write(BigEndian(~crc), 0, 4);
		}

		static byte[] BigEndian(uint v)
		{
			return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
		}
	}
}
