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
			File.WriteAllBytes(file, Explorer.Tests.TestImages.Png(5, 3));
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
				Assert.Equal("Mitebex/Omnity/FinalPassShaderPosterWarp", ShaderAfter(FinalPassShaderPosterWarp.Apply));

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

	}
}
