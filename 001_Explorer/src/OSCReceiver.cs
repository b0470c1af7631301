using UnityEngine;
using System.Collections.Generic;
using OSC.NET;

/// <summary>
/// Carries out the video-layer commands that arrive as OSC messages: "/Video/Launch layer url",
/// "/Video/Fade layer opacity seconds" and "/Video/Seek layer t". Local commands come through
/// Application.OSCLocalCallback; when online, messages from the network (read by Osc on its own
/// thread) are queued and carried out in Update, on the main thread.
/// </summary>
public class OSCReceiver : MonoBehaviour
{
	public bool online = false;

	static OSCReceiver singleton;

	private Dictionary<string, OscMessageHandler> handlers = new Dictionary<string, OscMessageHandler>();
	private List<DelayedCallback> pending = new List<DelayedCallback>();

	public static OSCReceiver Get()
	{
		return singleton;
	}

	void Awake()
	{
		singleton = this;
		handlers["/Video/Launch"] = OnVideoLaunch;
		handlers["/Video/Fade"] = OnVideoFade;
		handlers["/Video/Seek"] = OnVideoSeek;
	}

	void Start()
	{
		if (online)
		{
			Osc osc = GetComponent<Osc>();
			UDPPacketIO packetIO = GetComponent<UDPPacketIO>();
			if (osc != null && packetIO != null)
			{
				osc.SetAllMessageHandler(OnNetworkMessage);
				osc.init(packetIO);
			}
		}
	}

	// Runs on the Osc reading thread: only queues.
	void OnNetworkMessage(OscMessage message)
	{
		lock (pending)
		{
			pending.Add(new DelayedCallback(HandleMessage, message));
		}
	}

	void Update()
	{
		DelayedCallback[] calls;
		lock (pending)
		{
			calls = pending.ToArray();
			pending.Clear();
		}
		foreach (DelayedCallback call in calls)
		{
			call.Call();
		}
	}

	public void HandleMessage(OscMessage message)
	{
		OscMessageHandler handler;
		if (message != null && handlers.TryGetValue(message.Address, out handler))
		{
			if (message.Values.Count < 2)
			{
				L.LogWarning("OSC message " + message + " is missing its arguments");
				return;
			}
			handler(message);
		}
		else
		{
			L.LogWarning("Unknown OSC message " + message);
		}
	}

	static string Argument(OscMessage message, int i)
	{
		return System.Convert.ToString(message.Values[i], System.Globalization.CultureInfo.InvariantCulture);
	}

	static float FloatArgument(OscMessage message, int i)
	{
		return System.Convert.ToSingle(message.Values[i], System.Globalization.CultureInfo.InvariantCulture);
	}

	// "/Video/Launch layer url": the url may hold spaces, so every argument after the layer is part of it.
	void OnVideoLaunch(OscMessage message)
	{
		List<string> url = new List<string>();
		for (int i = 1; i < message.Values.Count; i++)
		{
			url.Add(Argument(message, i));
		}
		BaseImageCollection.Load(Argument(message, 0), string.Join(" ", url.ToArray()), null, null);
	}

	// "/Video/Fade layer opacity seconds"
	void OnVideoFade(OscMessage message)
	{
		if (message.Values.Count < 3)
		{
			L.LogWarning("OSC message " + message + " is missing its duration");
			return;
		}
		BaseImageCollection.FadeTo(Argument(message, 0), FloatArgument(message, 1), FloatArgument(message, 2));
	}

	// "/Video/Seek layer t", t from 0 (start) to 1 (end)
	void OnVideoSeek(OscMessage message)
	{
		BaseImageCollection.Seek(Argument(message, 0), FloatArgument(message, 1));
	}
}
