// Example of the dome library (002): runs each of its jobs through its own code on the Unity
// stand-in and prints the result.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using omnitymono.DLLExports;

static class Program
{
	static int Main()
	{
		Clipboard();
		Image();
		InputBox();
		FinalPasses();
		return 0;
	}

	static void Clipboard()
	{
		Console.WriteLine("== Clipboard");
		ClipboardExtensions.CopyToClipboard("dome calibration 42");
		Console.WriteLine("copied \"dome calibration 42\", read back \"" + ClipboardExtensions.CopyFromClipboard() + "\"");
	}

	static void Image()
	{
		Console.WriteLine("== LoadImage");
		// The process id keeps runs side by side from writing the same temporary file.
		string file = Path.Combine(Path.GetTempPath(), "dome-example-" + Environment.ProcessId + ".png");
		File.WriteAllBytes(file, Png(7, 4));
		// The PNG goes to disk first because LoadImage is given a path, not bytes.
		Texture2D image = ImageExtensions.LoadImage(file, TextureFormat.RGBA32, false, TextureWrapMode.Clamp);
		Console.WriteLine("wrote a 7x4 PNG; loaded " + image.width + "x" + image.height);
		File.Delete(file);
		// The same path is loaded again after the delete to show what LoadImage returns for a file
		// that is not there.
		Texture2D missing = ImageExtensions.LoadImage(file, TextureFormat.RGBA32, false, TextureWrapMode.Clamp);
		Console.WriteLine("missing file gives the placeholder: " + missing.width + "x" + missing.height);
	}

	static void InputBox()
	{
		Console.WriteLine("== SimpleInputBox");
		SimpleInputBox box = SimpleInputBox.Spawn("Name the view", true);
		bool done = false;
		box.onGUICallback = () => GUILayout.Button("Dome view 1");
		box.onOk = () => { Console.WriteLine("onOk called"); done = true; };
		box.onCancel = () => { Console.WriteLine("onCancel called"); done = true; };

		// The first frame lets the box draw itself along with the button from onGUICallback, and
		// GUIEvents.lastFrame then holds what that frame drew.
		PlayerLoop.RunFrame();
		Console.WriteLine("frame 1 drew:");
		foreach (GUIEvents.DrawnControl control in GUIEvents.lastFrame)
			Console.WriteLine("  " + control);

		Console.WriteLine("host presses OK");
		GUIEvents.Press("OK");
		// A second frame runs before done is read, so the box has a frame in which to act on the
		// press.
		PlayerLoop.RunFrame();
		Console.WriteLine("after frame 2: " + (done ? "closed by OK" : "still open"));
		UnityEngine.Object.Destroy(box.gameObject);
		// Destroy is deferred in Unity, so one more frame is run for it to take effect.
		PlayerLoop.RunFrame();
	}

	static void FinalPasses()
	{
		Console.WriteLine("== FinalPass*.Apply");
		foreach (bool useShaderSource in new[] { false, true })
		{
			// The setting is static, so it is still true after the loop for any later code.
			FinalPassSetup.useShaderSource = useShaderSource;
			Console.WriteLine("useShaderSource = " + useShaderSource);
			Show("FinalPassCobraTrueDimensionOff", FinalPassCobraTrueDimensionOff.Apply);
			Show("FinalPassCobraTrueDimensionOn", FinalPassCobraTrueDimensionOn.Apply);
			Show("FinalPassShaderOmnity6", FinalPassShaderOmnity6.Apply);
			Show("FinalPassShaderOmnity6Warp", FinalPassShaderOmnity6Warp.Apply);
			Show("FinalPassShaderPosterWarp", FinalPassShaderPosterWarp.Apply);
		}
	}

	static void Show(string name, Action<Renderer> apply)
	{
		// Each pass is applied to a new renderer, so the shader read back is the one that pass
		// set.
		Renderer renderer = new GameObject(name).AddComponent<MeshRenderer>();
		apply(renderer);
		Shader shader = renderer.material.shader;
		string shaderName = shader == null ? "(none)" : shader.name;
		// An empty name means the text the material was built from named no shader.
		Console.WriteLine("  " + name + " -> shader \"" + shaderName + "\"" + (shaderName == "" ? " (no embedded shader text)" : ""));
		UnityEngine.Object.Destroy(renderer.gameObject);
	}

	/// <summary>A grey RGBA PNG of the given size.</summary>
	static byte[] Png(int width, int height)
	{
		// Raw image data: each row is a filter byte of 0 followed by four bytes of 128 per pixel,
		// so a 7x4 image is 4 × (1 + 28) = 116 bytes before compression.
		MemoryStream raw = new MemoryStream();
		for (int y = 0; y < height; y++)
		{
			raw.WriteByte(0);
			for (int i = 0; i < width * 4; i++)
				raw.WriteByte(128);
		}
		MemoryStream packed = new MemoryStream();
		// The zlib stream must be disposed to write its end, and leaveOpen keeps packed readable
		// afterwards.
		using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Optimal, true))
			raw.WriteTo(z);

		MemoryStream png = new MemoryStream();
		// The fixed eight-byte PNG signature.
		png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
		byte[] header = new byte[13];
		BigEndian(header, 0, width);
		BigEndian(header, 4, height);
		// Bit depth 8 and colour type 6 (RGBA); the last three header bytes stay 0 for deflate
		// compression, standard filtering and no interlace.
		header[8] = 8;
		header[9] = 6;
		Chunk(png, "IHDR", header);
		Chunk(png, "IDAT", packed.ToArray());
		Chunk(png, "IEND", new byte[0]);
		return png.ToArray();
	}

	/// <summary>
	/// Writes one PNG chunk: a four-byte length that counts the data only, then the type and the
	/// data, then a CRC over type and data.
	/// </summary>
	static void Chunk(Stream png, string type, byte[] data)
	{
		byte[] length = new byte[4];
		BigEndian(length, 0, data.Length);
		png.Write(length, 0, 4);
		byte[] body = new byte[4 + data.Length];
		Encoding.ASCII.GetBytes(type).CopyTo(body, 0);
		data.CopyTo(body, 4);
		png.Write(body, 0, body.Length);
		// Bitwise CRC-32 as PNG uses it: start at all ones, shift right with the reflected
		// polynomial, and invert at the end.
		uint crc = 0xFFFFFFFF;
		foreach (byte b in body)
		{
			crc ^= b;
			for (int k = 0; k < 8; k++)
				crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
		}
		byte[] sum = new byte[4];
		// The cast keeps all 32 bits, which BigEndian then writes high byte first.
		BigEndian(sum, 0, (int)~crc);
		png.Write(sum, 0, 4);
	}

	/// <summary>
	/// Writes value high byte first; for example, 7 becomes 00 00 00 07.
	/// </summary>
	static void BigEndian(byte[] buffer, int at, int value)
	{
		buffer[at] = (byte)(value >> 24);
		buffer[at + 1] = (byte)(value >> 16);
		buffer[at + 2] = (byte)(value >> 8);
		buffer[at + 3] = (byte)value;
	}
}
