using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Explorer
{
	/// <summary>
	/// The program's link to the launching page: calls to page functions are queued and handed
	/// to the page once a frame. It also listens on all interfaces at <see cref="port"/> for the lines
	/// DsnSync peers send ("dsn &lt;spacecraft&gt; &lt;site&gt; &lt;dish&gt; &lt;view&gt;") and applies them
	/// to DsnSync on the main thread, in Update.
	/// </summary>
	public class NetworkManager
	{
		private static NetworkManager instance;

		/// <summary>
		/// The port this program listens on.
		/// </summary>
		public static int port = 44555;

		/// <summary>
		/// The page's side: receives each call by function name and argument. Without a page the
		/// calls are written to standard output.
		/// </summary>
		public Action<string, string> page;

		private readonly List<KeyValuePair<string, string>> outgoingCalls = new List<KeyValuePair<string, string>>();

		private TcpListener listener;
		private int listeningPort = -1;
		private readonly List<Socket> peers = new List<Socket>();
		private readonly Dictionary<Socket, StringBuilder> pendingText = new Dictionary<Socket, StringBuilder>();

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
			ReceiveSyncLines();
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
			StopListening();
		}

		/// <summary>
		/// Starts (or, when port changed, restarts) the listener, accepts waiting peers and applies
		/// every complete line they sent. A port already in use is reported once and not retried
		/// until port changes.
		/// </summary>
		private void ReceiveSyncLines()
		{
			if (listeningPort != port)
			{
				StopListening();
				listeningPort = port;
				try
				{
					listener = new TcpListener(IPAddress.Any, port);
					listener.Start();
				}
				catch (SocketException e)
				{
					Console.Get().Write("Cannot listen on port " + port + ": " + e.Message, false);
					listener = null;
				}
			}
			if (listener == null)
			{
				return;
			}
			while (listener.Pending())
			{
				Socket peer = listener.AcceptSocket();
				peer.Blocking = false;
				peers.Add(peer);
				pendingText[peer] = new StringBuilder();
			}
			byte[] buffer = new byte[4096];
			foreach (Socket peer in peers.ToArray())
			{
				bool closed = false;
				try
				{
					while (peer.Available > 0)
					{
						int count = peer.Receive(buffer);
						pendingText[peer].Append(Encoding.UTF8.GetString(buffer, 0, count));
					}
					// Readable with nothing to read means the peer closed the connection.
					closed = peer.Poll(0, SelectMode.SelectRead) && peer.Available == 0;
				}
				catch (SocketException)
				{
					closed = true;
				}
				string text = pendingText[peer].ToString();
				int end;
				while ((end = text.IndexOf('\n')) >= 0)
				{
					ApplySyncLine(text.Substring(0, end).TrimEnd('\r'));
					text = text.Substring(end + 1);
				}
				pendingText[peer].Clear().Append(text);
				if (closed)
				{
					peer.Close();
					peers.Remove(peer);
					pendingText.Remove(peer);
				}
			}
		}

		/// <summary>
		/// "dsn spacecraft site dish view" sets DsnSync's backing fields, so the state is not sent
		/// on again; other lines are reported and ignored.
		/// </summary>
		private void ApplySyncLine(string line)
		{
			string[] parts = line.Split(' ');
			int view;
			if (parts.Length != 5 || parts[0] != "dsn" || !int.TryParse(parts[4], out view))
			{
				Console.Get().Write("Ignoring sync line '" + line + "'", false);
				return;
			}
			Unique.DsnSync dsnSync = Unique.DsnSync.Get();
			dsnSync._activeSpacecraftId = parts[1];
			dsnSync._activeSiteName = parts[2];
			dsnSync._activeDishName = parts[3];
			dsnSync._activeViewIndex = view;
		}

		private void StopListening()
		{
			foreach (Socket peer in peers)
			{
				peer.Close();
			}
			peers.Clear();
			pendingText.Clear();
			if (listener != null)
			{
				listener.Stop();
				listener = null;
			}
		}
	}
}
