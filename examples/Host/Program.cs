// The host's part: starts the viewer the way the engine and its launching page would.
//   dotnet run --project examples/Host -- [--SetXxx value]... [--frames N] [--press text] [--key name]
// Every --SetXxx option is sent to ApplicationAgent by name, in order, as the page did; then
// InitializationDone. The player loop runs N frames, or until every document is done (at most
// --max-frames, 3000 by default). --press clicks the GUI control with that text and --key presses a
// key, once the documents are open. The console is printed, then the program quits.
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
		for (int i = 0; i < args.Length; i++) {
			string name = args[i].TrimStart('-');
			string value = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[++i] : "";
			if (name == "frames") frames = int.Parse(value);
			else if (name == "max-frames") maxFrames = int.Parse(value);
			else if (name == "press") presses.Add(value);
			else if (name == "key") keys.Add(value);
			else messages.Add(new KeyValuePair<string, string>(name, value));
		}

		GameObject go = new GameObject("Application");
		go.AddComponent<ApplicationAgent>();
		PlayerLoop.RunFrame();
		foreach (KeyValuePair<string, string> message in messages) go.SendMessage(message.Key, message.Value);
		go.SendMessage("InitializationDone", "");

		int frame = 0;
		bool inputSent = false;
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
