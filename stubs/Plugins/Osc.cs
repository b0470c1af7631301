// Stand-in for the Unity OSC transport scripts (Osc, UDPPacketIO) and the OSC.NET message types
// (OscMessage, OscMessageHandler): OSC 1.0 messages with int, float and string arguments, received
// as UDP packets on a real socket.
using System;
using System.Collections;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using OSC.NET;

namespace OSC.NET
{
	public class OscMessage
	{
		public string Address;
		public ArrayList Values = new ArrayList();

		public OscMessage(string address) { Address = address; }

		/// <summary>"address arg arg ...".</summary>
		public override string ToString() {
			StringBuilder s = new StringBuilder(Address);
			foreach (object v in Values) s.Append(' ').Append(Convert.ToString(v, CultureInfo.InvariantCulture));
			return s.ToString();
		}
	}

	public delegate void OscMessageHandler(OscMessage message);
}

/// <summary>A UDP socket receiving on localPort.</summary>
public class UDPPacketIO : MonoBehaviour
{
	public int localPort = 8000;

	UdpClient receiver;

	public bool IsOpen() { return receiver != null; }

	public bool Open() {
		try {
			receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, localPort));
			return true;
		} catch (SocketException e) {
			Debug.LogError("UDPPacketIO: cannot open port " + localPort + ": " + e.Message);
			receiver = null;
			return false;
		}
	}

	public void Close() {
		if (receiver != null) receiver.Close();
		receiver = null;
	}

	/// <summary>Blocks until a packet arrives; returns its length, or 0 once the socket is closed.</summary>
	public int ReceivePacket(byte[] buffer) {
		UdpClient r = receiver;
		if (r == null) return 0;
		try {
			IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
			byte[] packet = r.Receive(ref from);
			int n = Math.Min(packet.Length, buffer.Length);
			Array.Copy(packet, buffer, n);
			return n;
		} catch (SocketException) {
			return 0;
		} catch (ObjectDisposedException) {
			return 0;
		}
	}

	void OnDisable() { Close(); }
	void OnApplicationQuit() { Close(); }
}

/// <summary>
/// Reads OSC packets from a UDPPacketIO on a background thread and hands each message to the
/// all-messages handler, which runs on that thread.
/// </summary>
public class Osc : MonoBehaviour
{
	UDPPacketIO packetIO;
	volatile bool reading;
	OscMessageHandler allMessageHandler;

	public void init(UDPPacketIO packetIO) {
		this.packetIO = packetIO;
		if (!packetIO.IsOpen() && !packetIO.Open()) return;
		reading = true;
		new Thread(Read) { IsBackground = true }.Start();
	}

	void Read() {
		byte[] buffer = new byte[4096];
		while (reading) {
			int length = packetIO.ReceivePacket(buffer);
			if (length <= 0) break;
			OscMessage message = PacketToOscMessage(buffer, length);
			if (message != null && allMessageHandler != null) allMessageHandler(message);
		}
	}

	public void SetAllMessageHandler(OscMessageHandler handler) { allMessageHandler = handler; }

	public void Cancel() {
		reading = false;
		if (packetIO != null) packetIO.Close();
	}

	void OnDisable() { Cancel(); }
	void OnApplicationQuit() { Cancel(); }

	/// <summary>"address arg arg ...": integers become int, other numbers float, the rest strings.</summary>
	public static OscMessage StringToOscMessage(string text) {
		string[] parts = text.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0) return null;
		OscMessage message = new OscMessage(parts[0]);
		for (int i = 1; i < parts.Length; i++) {
			int iv; float fv;
			if (int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out iv)) message.Values.Add(iv);
			else if (float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out fv)) message.Values.Add(fv);
			else message.Values.Add(parts[i]);
		}
		return message;
	}

	/// <summary>Null when the packet is not an OSC message (bundles are not read).</summary>
	public static OscMessage PacketToOscMessage(byte[] packet, int length) {
		int pos = 0;
		string address = ReadString(packet, length, ref pos);
		if (address == null || !address.StartsWith("/")) return null;
		OscMessage message = new OscMessage(address);
		string tags = ReadString(packet, length, ref pos);
		if (tags == null || !tags.StartsWith(",")) return message;
		foreach (char tag in tags.Substring(1)) {
			if (tag == 'i' || tag == 'f') {
				if (pos + 4 > length) break;
				byte[] b = new byte[4];
				Array.Copy(packet, pos, b, 0, 4);
				if (BitConverter.IsLittleEndian) Array.Reverse(b);
				pos += 4;
				if (tag == 'i') message.Values.Add(BitConverter.ToInt32(b, 0));
				else message.Values.Add(BitConverter.ToSingle(b, 0));
			} else if (tag == 's') {
				string s = ReadString(packet, length, ref pos);
				if (s == null) break;
				message.Values.Add(s);
			}
		}
		return message;
	}

	static string ReadString(byte[] packet, int length, ref int pos) {
		int end = pos;
		while (end < length && packet[end] != 0) end++;
		if (end >= length) return null;
		string s = Encoding.UTF8.GetString(packet, pos, end - pos);
		pos = (end + 4) & ~3;
		return s;
	}
}
