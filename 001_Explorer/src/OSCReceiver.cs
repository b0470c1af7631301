using UnityEngine;
using System.Collections.Generic;
using OSC.NET;

/// <summary>
/// Carries out the video-layer commands that arrive as OSC messages: "/Video/Launch layer url",
/// "/Video/Fade layer opacity seconds", "/Video/Seek layer t", "/Video/Play layer",
/// "/Video/Stop layer", "/Video/Rate layer r", "/Video/FPS layer fps", "/Video/Loop layer 1|0",
/// "/Video/Next layer offset" (the DDS playlist), "/Video/AutoFPS layer", "/Video/Loading layer"
/// and "/Video/Failed layer" (mark the layer's texture as loading or failed). Local commands come
/// through Application.OSCLocalCallback; when online, messages from the network (read by Osc on its
/// own thread) are queued and carried out in Update, on the main thread.
/// </summary>
public class OSCReceiver : MonoBehaviour
{
	public bool online = false;

	static OSCReceiver singleton;

	private Dictionary<string, OscMessageHandler> handlers = new Dictionary<string, OscMessageHandler>();
	private Dictionary<string, int> argumentCounts = new Dictionary<string, int>();
	private List<DelayedCallback> pending = new List<DelayedCallback>();

	public static OSCReceiver Get()
	{
		return singleton;
	}

	void Awake()
	{
		singleton = this;
		Handle("/Video/Launch", 2, OnVideoLaunch);
		Handle("/Video/Fade", 2, OnVideoFade);
		Handle("/Video/Seek", 2, OnVideoSeek);
		Handle("/Video/Play", 1, m => BaseImageCollection.Play(Argument(m, 0)));
		Handle("/Video/Stop", 1, m => BaseImageCollection.Stop(Argument(m, 0)));
		Handle("/Video/Rate", 2, m => BaseImageCollection.SetRate(Argument(m, 0), FloatArgument(m, 1)));
		Handle("/Video/FPS", 2, m => BaseImageCollection.SetFPS(Argument(m, 0), FloatArgument(m, 1)));
		Handle("/Video/Loop", 2, m => BaseImageCollection.SetIsLooping(Argument(m, 0), System.Convert.ToBoolean(m.Values[1], System.Globalization.CultureInfo.InvariantCulture)));
		Handle("/Video/Next", 2, m => BaseImageCollection.NextVideo(Argument(m, 0), System.Convert.ToInt32(m.Values[1], System.Globalization.CultureInfo.InvariantCulture)));
		Handle("/Video/AutoFPS", 1, m => BaseImageCollection.AutoFPS(Argument(m, 0)));
		Handle("/Video/Loading", 1, m => BaseImageCollection.SetVideoAsLoading(Argument(m, 0)));
		Handle("/Video/Failed", 1, m => BaseImageCollection.SetVideoAsFailed(Argument(m, 0)));
	}

	// address, how many arguments it needs at least, and the handler
	void Handle(string address, int arguments, OscMessageHandler handler)
	{
		handlers[address] = handler;
		argumentCounts[address] = arguments;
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
			if (message.Values.Count < argumentCounts[message.Address])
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
