using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Common
{
	/// <summary>
	/// Frame profiler. The static Start/End pairs time named blocks while enabled; the sections
	/// A to G are separate timers that each code area switches on by itself. Blocks nest, and a
	/// block's name is its path ("Update/Network"). An End with nothing open does nothing, and
	/// Frame drops blocks left open. Dump prints the totals. The global P is the same profiler.
	/// </summary>
	public class Profiler
	{
		/// <summary>
		/// One timer with its own stack of open blocks and its own totals.
		/// </summary>
		public class Section
		{
			public bool enabled = false;

			private readonly string _name;
			private readonly Stack<KeyValuePair<string, long>> _open = new Stack<KeyValuePair<string, long>>();
			private readonly Dictionary<string, long> _ticks = new Dictionary<string, long>();
			private readonly Dictionary<string, int> _calls = new Dictionary<string, int>();

			public Section(string name)
			{
				_name = name;
			}

			public void Start(string name)
			{
				if (!enabled)
				{
					return;
				}
				string path = _open.Count > 0 ? _open.Peek().Key + "/" + name : name;
				_open.Push(new KeyValuePair<string, long>(path, Stopwatch.GetTimestamp()));
			}

			public void End()
			{
				if (!enabled || _open.Count == 0)
				{
					return;
				}
				KeyValuePair<string, long> block = _open.Pop();
				long ticks;
				int calls;
				_ticks.TryGetValue(block.Key, out ticks);
				_calls.TryGetValue(block.Key, out calls);
				_ticks[block.Key] = ticks + Stopwatch.GetTimestamp() - block.Value;
				_calls[block.Key] = calls + 1;
			}

			/// <summary>
			/// Ends the open block and starts a sibling named name.
			/// </summary>
			public void Next(string name)
			{
				End();
				Start(name);
			}

			internal void DropOpen()
			{
				_open.Clear();
			}

			internal void Clear()
			{
				_open.Clear();
				_ticks.Clear();
				_calls.Clear();
			}

			internal void Dump(int frames)
			{
				if (_ticks.Count == 0)
				{
					return;
				}
				System.Console.WriteLine("Profiler section " + _name + ":");
				List<string> paths = new List<string>(_ticks.Keys);
				paths.Sort(StringComparer.Ordinal);
				foreach (string path in paths)
				{
					double ms = _ticks[path] * 1000.0 / Stopwatch.Frequency;
					System.Console.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
						"  {0}: {1:F3} ms total, {2} calls, {3:F3} ms per frame",
						path, ms, _calls[path], ms / Math.Max(frames, 1)));
				}
			}
		}

		private static readonly Section main = new Section("main");
		private static int frames = 0;

		public static readonly Section A = new Section("A");
		public static readonly Section B = new Section("B");
		public static readonly Section C = new Section("C");
		public static readonly Section D = new Section("D");
		public static readonly Section E = new Section("E");
		public static readonly Section F = new Section("F");
		public static readonly Section G = new Section("G");

		protected Profiler()
		{
		}

		public static bool enabled
		{
			get { return main.enabled; }
			set { main.enabled = value; }
		}

		private static IEnumerable<Section> all
		{
			get { return new Section[] { main, A, B, C, D, E, F, G }; }
		}

		/// <summary>
		/// Starts collecting afresh: totals and the frame count go back to zero.
		/// </summary>
		public static void InitReceiver()
		{
			foreach (Section section in all)
			{
				section.Clear();
			}
			frames = 0;
		}

		/// <summary>
		/// Marks the start of a frame.
		/// </summary>
		public static void Frame()
		{
			frames++;
			foreach (Section section in all)
			{
				section.DropOpen();
			}
		}

		public static void Start(string name)
		{
			main.Start(name);
		}

		public static void End()
		{
			main.End();
		}

		/// <summary>
		/// Prints every block's total time, call count and time per frame to standard output.
		/// </summary>
		public static void Dump()
		{
			System.Console.WriteLine("Profiler: " + frames + " frames");
			foreach (Section section in all)
			{
				section.Dump(frames);
			}
		}
	}
}
