/*
 * Mirrors the current dsn view selection (spacecraft, site, dish and view index) to a list of
 * remote TCP peers. Setting any of the four exposed properties calls PostDsnSync, which hands one
 * newline-terminated text line to every SyncState. Each SyncState creates its socket when needed,
 * then connects and sends asynchronously. It guards its fields with a lock because the callbacks
 * run on other threads. A failure closes and drops the socket, so the next update starts a fresh
 * connection.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

using EcmaScript;

namespace Explorer.Unique {
	public class DsnSync {
		#region -------------------- Singleton Stuff --------------------
		private static DsnSync instance = null;
		public static DsnSync Get () {
			if(instance == null) {
				instance = new DsnSync();
			}
			return instance;
		}
		private DsnSync () { }
		#endregion

		[ExposedMember]
		public bool isEnabled;
		
		[ExposedMember]
		public Vector2 madridLatLon = new Vector2(40.241356f, 355.75198f);
		[ExposedMember]
		public Vector2 goldstoneLatLon = new Vector2(35.24435f, 243.11046f);
		[ExposedMember]
		public Vector2 canberraLatLon = new Vector2(-35.22092f, 148.98126f);

		public string _activeSiteName = string.Empty;
		public string _activeDishName = string.Empty;
		public int _activeViewIndex = 0;
		public string _activeSpacecraftId = string.Empty;

		[ExposedMember]
		public string activeSiteName {
			get { return (_activeSiteName); }
			// Every assignment posts, even when the value is unchanged, so setting all four
			// properties sends four messages.
			set { _activeSiteName = value; PostDsnSync(); }
		}

		[ExposedMember]
		public string activeDishName {
			get { return (_activeDishName); }
			set { _activeDishName = value; PostDsnSync(); }
		}

		[ExposedMember]
		public int activeViewIndex {
			get { return (_activeViewIndex); }
			set { _activeViewIndex = value; PostDsnSync(); }
		}

		[ExposedMember]
		public string activeSpacecraftId {
			get { return (_activeSpacecraftId); }
			set { _activeSpacecraftId = value; PostDsnSync(); }
		}

		private List<SyncState> syncSockets = new List<SyncState>();

		/// <summary>
		/// Per-peer connection state whose connecting and sending flags keep at most one connect or
		/// send in flight.
		/// </summary>
		private class SyncState : IDisposable {
			public string target;
			public int port;
			private Socket socket;
			private bool connecting;
			private bool sending;
			private byte[] buffer;
			private int bufferPosition;

			public SyncState(string target, int port) {
				this.target = target;
				this.port = port;
				this.socket = null;
				this.connecting = false;
				this.sending = false;
			}

			public void Update(string data) {
				lock(this) {
					if(this.socket == null) {
						try {
							Console.Get().Write("Connecting to " + target + ":" + port, false);
							// Creating the socket does not connect it. The branch below starts the
							// connection during this same call.
							this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
						}
						catch(Exception e) {
							Console.Get().Write("Failed to connect to " + target + ":" + port + ": " + e, false);
							this.socket = null;
							return;
						}
					}

					// While a connect or send is in flight, new data is dropped rather than
					// queued. Only the message given when the connection starts is sent from
					// ConnectCallback.
					if(!this.socket.Connected && !this.connecting) {
						this.buffer = Encoding.UTF8.GetBytes(data + "\n");
						this.bufferPosition = 0;
						this.connecting = true;
						try {
							this.socket.BeginConnect(this.target, this.port, new AsyncCallback(ConnectCallback), this);
						}
						catch(Exception e) {
							Console.Get().Write("Failed to connect to " + target + ":" + port + ": " + e, false);
							this.connecting = false;
							this.socket.Close();
							this.socket = null;
						}
					}
					else if(this.socket.Connected && !this.sending) {
						this.buffer = Encoding.UTF8.GetBytes(data + "\n");
						this.bufferPosition = 0;
						try {
							this.sending = true;
							this.socket.BeginSend(this.buffer, 0, this.buffer.Length, 0, new AsyncCallback(SendCallback), this);
						}
						catch(Exception e) {
							Console.Get().Write("Failed to send sync message to " + this.target + ": " + e, false);
							this.sending = false;
							this.socket.Close();
							this.socket = null;
						}
					}
				}
			}

			static void ConnectCallback(IAsyncResult ar) {
				SyncState state = ar.AsyncState as SyncState;
				lock(state) {
					try {
						state.socket.EndConnect(ar);
						Console.Get().Write("Connected to " + state.target + ":" + state.port, false);
					}
					catch(Exception e) {
						Console.Get().Write("Failed to connect to " + state.target + ":" + state.port + ": " + e, false);
						if(state.socket != null)
							state.socket.Close();
						state.socket = null;
					}
					// Connecting is cleared on both paths, so after a failed attempt the next
					// Update retries with a new socket.
					state.connecting = false;
					if(state.socket == null)
						return;
					try {
						state.sending = true;
						state.socket.BeginSend(state.buffer, 0, state.buffer.Length, 0, new AsyncCallback(SendCallback), state);
					}
					catch(Exception e) {
						Console.Get().Write("Failed to send sync message to " + state.target + ": " + e, false);
						state.sending = false;
						state.socket.Close();
						state.socket = null;
					}
				}
			}

			static void SendCallback(IAsyncResult ar) {
				SyncState state = ar.AsyncState as SyncState;
				lock(state) {
					try {
						int count = state.socket.EndSend(ar);
						// For example, with a 40-byte message where EndSend reports 25, the
						// remaining 15 bytes are sent from offset 25. Once count plus position
						// reaches the length, the send is complete.
						if(count + state.bufferPosition < state.buffer.Length) {
							state.bufferPosition += count;
							state.socket.BeginSend(state.buffer, state.bufferPosition, state.buffer.Length - state.bufferPosition, 0, new AsyncCallback(SendCallback), state);
						}
						else
							state.sending = false;
					}
					catch(Exception e) {
						Console.Get().Write("Failed to send sync message to " + state.target + ": " + e, false);
						if(state.socket != null)
							state.socket.Close();
						state.socket = null;
						state.sending = false;
					}
				}
			}

			#region -------------------- IDisposable Implementation --------------------
			protected bool disposed = false;
			public void Dispose(){
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Closes the socket whether or not this is called from Dispose(). The reference is
			/// cleared only on the explicit path.
			/// </summary>
			protected virtual void Dispose(bool disposing) {
				if(!disposed) {
					if(this.socket != null)
						this.socket.Close();
					if(disposing) {
						this.socket = null;
					}

					disposed = true;
				}
			}
			#endregion
		}

		[ExposedFunction]
		public void AddSync(string host, int port) {
			bool addToList = true;
			if(port == NetworkManager.port) {
				if(host.ToLower() == "localhost" || host == "127.0.0.1")
					return;
				foreach(IPAddress addr in Dns.GetHostAddresses(Dns.GetHostName())) {
					foreach(IPAddress testAddr in Dns.GetHostAddresses(host)) {
						if(addr.Equals(testAddr))
							addToList = false;
					}
				}
			}
			if(addToList) {
				Console.Get().Write("Adding sync target " + host + ":" + port, false);
				this.syncSockets.Add(new SyncState(host, port));
			} else {
				Console.Get().Write("Ignoring sync target " + host + ":" + port, false);
			}
		}

		[ExposedFunction]
		public void AddSync(string target) {
			string[] parts = target.Split(new char[] { ':' });
			string host = parts[0];
			// Accepts "host" or "host:port". Without a colon the port defaults to 44555, and
			// "h:5000" gives port 5000. A non-numeric port makes int.Parse throw.
			int port = parts.Length > 1 ? int.Parse(parts[1]) : 44555;
			if(host != null)
				this.AddSync(host, port);
		}

		[ExposedFunction]
		public void PostDsnSync() {
			foreach(SyncState state in this.syncSockets) {
				// The message is space separated: "dsn", spacecraft id, site, dish, then view
				// index. Empty fields produce consecutive spaces.
				state.Update("dsn " + this.activeSpacecraftId + " " + this.activeSiteName + " " + this.activeDishName + " " + this.activeViewIndex);
			}
		}
	}
}
