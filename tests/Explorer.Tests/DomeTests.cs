using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Explorer;
using Explorer.Document.Interface;
using UnityEngine;
using Xunit;

namespace Explorer.Tests
{
	/// <summary>The dome projection as the program joins it: Application.StartDome on the main camera, F12 to reload.</summary>
	public class DomeTests
	{
		/// <summary>Turns the dome on through the program and lets the new components start.</summary>
		static Omnity DomeOn()
		{
			TestProgram.Start();
			Explorer.Application.Get().StartDome();
			PlayerLoop.RunFrame();
			return Omnity.anOmnity;
		}

		/// <summary>Turns it off again so other tests see the plain screen and network.</summary>
		static void DomeOff()
		{
			SettingsManager.useOmnity = false;
			if (Omnity.anOmnity != null) UnityEngine.Object.DestroyImmediate(Omnity.anOmnity);
		}

		/// <summary>Presses the reload key as the host would and runs frames until the reload is over.</summary>
		static void PressReload(Func<bool> done)
		{
			Input.SetKey(Explorer.Application.omnityReloadKey, true);
			PlayerLoop.RunFrame();
			Input.SetKey(Explorer.Application.omnityReloadKey, false);
			TestProgram.Frames(done, 20);
		}

		static string CaptureStdout(Action action)
		{
			TextWriter old = System.Console.Out;
			var writer = new StringWriter();
			System.Console.SetOut(writer);
			try { action(); } finally { System.Console.SetOut(old); }
			return writer.ToString();
		}

		[Fact]
		public void GUIPositionerMovesDomeWindowToViewportHintAfterReloadAndRemovesItself()
		{
			try
			{
				Omnity omnity = DomeOn();
				Assert.NotNull(omnity);
				Assert.Null(omnity.GetComponent<GUIPositioner>());
				Screen.width = 1024; Screen.height = 768;
				omnity.windowInfo.GUIViewportPositionHint = new Rect(0.5f, 0.5f, 0.5f, 0.5f);
				omnity.myOmnityGUI.windowRect = new Rect(1, 2, 3, 4);
				Rect expected = new Rect(512, 0, 512, 384);
				PressReload(() => omnity.myOmnityGUI.windowRect == expected);
				Assert.Equal(expected, omnity.myOmnityGUI.windowRect);
			}
			finally { DomeOff(); }
		}

		[Fact]
		public void EventCallbackExampleHearsReloadStartConfigLoadResizeAndEnd()
		{
			try
			{
				Omnity omnity = DomeOn();
				string output = CaptureStdout(() => PressReload(() => false));
				Assert.Contains("StartCallback\n", output);
				Assert.Contains("OnLoadInMemoryConfigStartCallback", output);
				Assert.Contains("Warning Use easyMultiDisplay", output);
				Assert.Contains("EndCallback", output);
				Assert.Contains("OnGUIEnd", output);
			}
			finally { DomeOff(); }
		}

		[Fact]
		public void ScreenElementReportsDomeSubwindowSize()
		{
			try
			{
				Omnity omnity = DomeOn();
				omnity.windowInfo.subwindowWidthPixels = 640;
				omnity.windowInfo.subwindowHeightPixels = 360;
				Screen.height = 768;
				Assert.Equal(640f, ScreenElement.Get().width);
				Assert.Equal(360f, ScreenElement.Get().height);
				SettingsManager.useOmnity = false;
				Assert.Equal(768f, ScreenElement.Get().height);
			}
			finally { DomeOff(); }
		}
	}
}
