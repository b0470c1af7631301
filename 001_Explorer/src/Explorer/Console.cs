using System.Collections.Generic;

namespace Explorer
{
	/// <summary>
	/// The in-app console. It keeps every line written to it, in order, and echoes each line to
	/// standard output; error lines start with "Error: ".
	/// </summary>
	public class Console
	{
		private static Console instance = null;

		/// <summary>
		/// Whether the console is shown; while it is, flight keys and slideshow fades pause.
		/// </summary>
		public bool isVisible = false;

		/// <summary>
		/// Every line written so far.
		/// </summary>
		public readonly List<string> lines = new List<string>();

		private Console()
		{
		}

		public static Console Get()
		{
			if (instance == null)
			{
				instance = new Console();
			}
			return instance;
		}

		[EcmaScript.ExposedFunction]
		public void Write(string text, bool isError = false)
		{
			string line = isError ? "Error: " + text : text;
			lock (lines)
			{
				lines.Add(line);
			}
			System.Console.WriteLine(line);
		}

		public static void Log(string text, bool isError = false)
		{
			Get().Write(text, isError);
		}
	}
}
