using System;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Explorer.Tests
{
	// Starts the program once per test process, as the host does: the engine makes the agent, the
	// page sends InitializationDone. Tests never quit it (that kills the process).
	static class TestProgram
	{
		public static ApplicationAgent agent;

		/// <summary>pageParameters: name, value, ... sent as the page does, before InitializationDone, on the first start.</summary>
		public static ApplicationAgent Start(params string[] pageParameters)
		{
			if (agent == null)
			{
				agent = new GameObject("Application").AddComponent<ApplicationAgent>();
				PlayerLoop.RunFrame();
				for (int i = 0; i + 1 < pageParameters.Length; i += 2)
				{
					agent.SendMessage(pageParameters[i], pageParameters[i + 1]);
				}
			}
			if (Application.Get().init != Application.InitializationState.RUNNING)
			{
				agent.SendMessage("InitializationDone", "");
			}
			return agent;
		}

		/// <summary>Runs frames until the condition holds (at most max frames); tells whether it does.</summary>
		public static bool Frames(Func<bool> until, int max = 1000)
		{
			for (int i = 0; i < max && !until(); i++)
			{
				PlayerLoop.RunFrame();
				Thread.Sleep(2);
			}
			return until();
		}

		public static void Frames(int count)
		{
			for (int i = 0; i < count; i++)
			{
				PlayerLoop.RunFrame();
				Thread.Sleep(1);
			}
		}

		public static string WriteFile(string name, string text)
		{
			string path = Path.Combine(Path.GetTempPath(), "explorer-tests-" + System.Environment.ProcessId, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}
	}
}
