using System;
using System.Collections.Generic;

namespace EcmaScript
{
	/// <summary>
	/// Each kind of host object handed to scripts gets a script-side prototype. While count is on,
	/// each prototype built is counted by host type; DumpCounts writes the counts to the console.
	/// </summary>
	public static class PrototypeManager
	{
		public static bool count = false;

		private static Dictionary<Type, int> counts = new Dictionary<Type, int>();

		internal static void Count(Type type)
		{
			if (count)
			{
				int n;
				counts.TryGetValue(type, out n);
				counts[type] = n + 1;
			}
		}

		public static void DumpCounts()
		{
			foreach (KeyValuePair<Type, int> entry in counts)
			{
				Explorer.Console.Get().Write("Prototype " + entry.Key.FullName + ": " + entry.Value, false);
			}
		}
	}
}
