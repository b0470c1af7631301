using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using Xunit;
using omnitymono.DLLExports;

namespace Explorer.Tests
{
	/// <summary>One test for each job of the dome library (002), run through its own code.</summary>
	public class DomeLibraryTests
	{
		[Fact]
		public void ClipboardGivesBackWhatWasCopied()
		{
			ClipboardExtensions.CopyToClipboard("dome calibration 42");

			Assert.Equal("dome calibration 42", ClipboardExtensions.CopyFromClipboard());
		}

		[Fact]
		public void LoadImageHasTheFileSizeOrIsThePlaceholder()
		{
			string file = Path.Combine(Path.GetTempPath(), "dome-" + Guid.NewGuid() + ".png");
			File.WriteAllBytes(file, Png(5, 3));
			try
			{
				Texture2D loaded = ImageExtensions.LoadImage(file, TextureFormat.RGBA32, false, TextureWrapMode.Clamp);
				Assert.Equal(5, loaded.width);
				Assert.Equal(3, loaded.height);
				Assert.Equal(TextureWrapMode.Clamp, loaded.wrapMode);
			}
			finally
			{
				File.Delete(file);
			}

			TextWriter console = System.Console.Out;
			StringWriter output = new StringWriter();
			System.Console.SetOut(output);
			Texture2D missing;
			try
			{
				missing = ImageExtensions.LoadImage(file, TextureFormat.RGBA32, false, TextureWrapMode.Repeat);
			}
			finally
			{
				System.Console.SetOut(console);
			}
			Assert.Equal(2, missing.width);
			Assert.Equal(2, missing.height);
			Assert.Contains("Trying to load " + file, output.ToString());
		}

		[Fact]
		public void InputBoxCallsOkAndCancelWhenPressed()
		{
			PlayerLoop.Reset();
			SimpleInputBox box = SimpleInputBox.Spawn("Name the view", true);
			int ok = 0, cancel = 0;
			box.onOk = () => ok++;
			box.onCancel = () => cancel++;
			box.onGUICallback = () => GUILayout.Button("inside");

			PlayerLoop.RunFrame();
			GUIEvents.DrawnControl window = Find("Window", "Name the view");
			Assert.True(window.rect.Contains(Find("Button", "inside").rect.center));
			Assert.True(window.rect.Contains(Find("Button", "OK").rect.center));
			Assert.True(window.rect.Contains(Find("Button", "Cancel").rect.center));
			Assert.Equal(0, ok + cancel);

			GUIEvents.Press("OK");
			PlayerLoop.RunFrame();
			Assert.Equal(1, ok);
			Assert.Equal(0, cancel);

			GUIEvents.Press("Cancel");
			PlayerLoop.RunFrame();
			PlayerLoop.RunFrame();
			Assert.Equal(1, ok);
			Assert.Equal(1, cancel);
			PlayerLoop.Reset();
		}

		[Fact]
		public void FinalPassesGiveTheRendererTheirShader()
		{
			bool before = FinalPassSetup.useShaderSource;
			try
			{
				FinalPassSetup.useShaderSource = false;
				Assert.Equal("Mitebex/Omnity/Equirectangular3Warp", ShaderAfter(FinalPassCobraTrueDimensionOff.Apply));
				Assert.Equal("Mitebex/Omnity/Equirectangular3", ShaderAfter(FinalPassCobraTrueDimensionOn.Apply));
				Assert.Equal("Mitebex/Omnity/FinalPass6", ShaderAfter(FinalPassShaderOmnity6.Apply));
				Assert.Equal("Mitebex/Omnity/FinalPass6Warp", ShaderAfter(FinalPassShaderOmnity6Warp.Apply));

				FinalPassSetup.useShaderSource = true;
				Assert.Equal("Mitebex/Omnity/Equirectangular3Warp", ShaderAfter(FinalPassCobraTrueDimensionOff.Apply));
				Assert.Equal("Mitebex/Omnity/Equirectangular3", ShaderAfter(FinalPassCobraTrueDimensionOn.Apply));
				Assert.Equal("Mitebex/Omnity/FinalPass6", ShaderAfter(FinalPassShaderOmnity6.Apply));
				Assert.Equal("Mitebex/Omnity/FinalPass6Warp", ShaderAfter(FinalPassShaderOmnity6Warp.Apply));
				Assert.Equal("Mitebex/Omnity/FinalPassShaderPosterWarp", ShaderAfter(FinalPassShaderPosterWarp.Apply));
			}
			finally
			{
				FinalPassSetup.useShaderSource = before;
			}
		}

		private static string ShaderAfter(Action<Renderer> apply)
		{
			Renderer renderer = new GameObject("final pass").AddComponent<MeshRenderer>();
			apply(renderer);
			string name = renderer.material.shader.name;
			UnityEngine.Object.DestroyImmediate(renderer.gameObject);
			return name;
		}

		private static GUIEvents.DrawnControl Find(string kind, string text)
		{
			foreach (GUIEvents.DrawnControl control in GUIEvents.lastFrame)
			{
				if (control.kind == kind && control.text == text)
					return control;
			}
			throw new Xunit.Sdk.XunitException("nothing drawn as " + kind + " \"" + text + "\"");
		}

		/// <summary>A grey RGBA PNG of the given size.</summary>
		private static byte[] Png(int width, int height)
		{
			MemoryStream raw = new MemoryStream();
			for (int y = 0; y < height; y++)
			{
				raw.WriteByte(0);
				for (int i = 0; i < width * 4; i++)
					raw.WriteByte(128);
			}
			MemoryStream packed = new MemoryStream();
			using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Optimal, true))
				raw.WriteTo(z);

			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			BigEndian(header, 0, width);
			BigEndian(header, 4, height);
			header[8] = 8;
			header[9] = 6;
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", packed.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void Chunk(Stream png, string type, byte[] data)
		{
			byte[] length = new byte[4];
			BigEndian(length, 0, data.Length);
			png.Write(length, 0, 4);
			byte[] body = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type).CopyTo(body, 0);
			data.CopyTo(body, 4);
			png.Write(body, 0, body.Length);
			uint crc = 0xFFFFFFFF;
			foreach (byte b in body)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			byte[] sum = new byte[4];
			BigEndian(sum, 0, (int)~crc);
			png.Write(sum, 0, 4);
		}

		private static void BigEndian(byte[] buffer, int at, int value)
		{
			buffer[at] = (byte)(value >> 24);
			buffer[at + 1] = (byte)(value >> 16);
			buffer[at + 2] = (byte)(value >> 8);
			buffer[at + 3] = (byte)value;
		}
	}
}
