using System;
using System.Collections.Generic;

namespace Explorer
{
	/// <summary>
	/// The program's link to the launching page: calls to page functions are queued and handed
	/// to the page once a frame.
	/// </summary>
	public class NetworkManager
	{
		private static NetworkManager instance;

		/// <summary>
		/// The port this program listens on.
		/// </summary>
		public static int port = 8642;

		/// <summary>
		/// The page's side: receives each call by function name and argument. Without a page the
		/// calls are written to standard output.
		/// </summary>
		public Action<string, string> page;

		private readonly List<KeyValuePair<string, string>> outgoingCalls = new List<KeyValuePair<string, string>>();

		public static NetworkManager Get()
		{
			if (instance == null)
			{
				instance = new NetworkManager();
			}
			return instance;
		}

		public bool ExternalCall(string name, string argument)
		{
			lock (outgoingCalls)
			{
				outgoingCalls.Add(new KeyValuePair<string, string>(name, argument));
			}
			return true;
		}

		public void Update()
		{
			KeyValuePair<string, string>[] calls;
			lock (outgoingCalls)
			{
				calls = outgoingCalls.ToArray();
				outgoingCalls.Clear();
			}
			foreach (KeyValuePair<string, string> call in calls)
			{
				if (page != null)
				{
					page(call.Key, call.Value);
				}
				else
				{
					System.Console.WriteLine("page <- " + call.Key + "(" + call.Value + ")");
				}
			}
		}

		public void OnQuit()
		{
			Update();
		}
	}
}
