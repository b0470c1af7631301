// The host's part: starts the viewer the way the engine and its launching page would.
//   dotnet run --project examples/Host -- [--SetXxx value]... [--frames N] [--press text] [--key name] [--click x,y]
// Every --SetXxx option is sent to ApplicationAgent by name, in order, as the page did; then
// InitializationDone. The player loop runs N frames, or until every document is done (at most
// --max-frames, 3000 by default). --press clicks the GUI control with that text and --key presses a
// key, once the documents are open; each --click x,y (screen pixels, origin bottom left) then moves the
// mouse there, presses the left button for a frame and releases it. The console is printed, then the program quits.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		int frames = -1, maxFrames = 3000;
		var messages = new List<KeyValuePair<string, string>>();
		var presses = new List<string>();
		var keys = new List<string>();
		var clicks = new List<Vector3>();
		for (int i = 0; i < args.Length; i++) {
			string name = args[i].TrimStart('-');
			string value = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[++i] : "";
			if (name == "frames") frames = int.Parse(value);
			else if (name == "max-frames") maxFrames = int.Parse(value);
			else if (name == "press") presses.Add(value);
			else if (name == "key") keys.Add(value);
			else if (name == "click") { string[] xy = value.Split(','); clicks.Add(new Vector3(float.Parse(xy[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(xy[1], System.Globalization.CultureInfo.InvariantCulture), 0f)); }
			else messages.Add(new KeyValuePair<string, string>(name, value));
		}

		GameObject go = new GameObject("Application");
		go.AddComponent<ApplicationAgent>();
		new GameObject("Audio Listener").AddComponent<AudioListener>(); // the engine's scene holds the one listener
		PlayerLoop.RunFrame();
		foreach (KeyValuePair<string, string> message in messages) go.SendMessage(message.Key, message.Value);
		go.SendMessage("InitializationDone", "");

		int frame = 0;
		bool inputSent = false;
		int clickStep = 0;
		while (frames < 0 ? frame < maxFrames : frame < frames) {
			PlayerLoop.RunFrame();
			frame++;
			Thread.Sleep(2);
			Explorer.DocumentManager documents = Explorer.DocumentManager.Get();
			if (!inputSent && documents.activeDocuments.Length > 0 && documents.queuedDocuments.Length == 0) {
				inputSent = true;
				foreach (string p in presses) GUIEvents.Press(p);
				foreach (string k in keys) Input.SetKey(k, true);
			} else if (inputSent) {
				foreach (string k in keys) Input.SetKey(k, false);
			}
			if (inputSent && clickStep < clicks.Count * 2) {
				Input.mousePosition = clicks[clickStep / 2];
				Input.SetMouseButton(0, clickStep++ % 2 == 0);
			}
			if (frames < 0 && documents.activeDocuments.Length == 0 && documents.queuedDocuments.Length == 0 && frame > 1) break;
		}
		System.Console.WriteLine("== " + frame + " frames; last frame drew:");
		foreach (var drawn in GUIEvents.lastFrame) System.Console.WriteLine("  " + drawn.kind + " \"" + drawn.text + "\" " + drawn.rect);
		System.Console.WriteLine("== console");
		foreach (string line in Explorer.Console.Get().lines) System.Console.WriteLine(line);
		System.Console.Out.Flush();
		PlayerLoop.Quit();
		return 0;
	}
}
