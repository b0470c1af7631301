using UnityEngine;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

/// <summary>
/// Takes the same commands as OSC over HTTP on this machine: a request for
/// http://127.0.0.1:port/Video/Fade?layer&amp;1&amp;2 is the command "/Video/Fade layer 1 2". The
/// listener thread only queues; Update hands each command to Application.OSCLocalCallback.
/// </summary>
public class OSCWebServer : MonoBehaviour
{
	public int port = 8090;

	private HttpListener listener;
	private Thread listenThread;
	private List<string> pending = new List<string>();

	void Start()
	{
		try
		{
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
		}
		catch (Exception e)
		{
			L.LogError("OSCWebServer: cannot listen on port " + port + ": " + e.Message);
			listener = null;
			return;
		}
		listenThread = new Thread(Listen);
		listenThread.IsBackground = true;
		listenThread.Start();
	}

	void Listen()
	{
		while (listener != null && listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			// '+' becomes a space before unescaping, so "/Video/Launch?a&my+clip" gives
			// "/Video/Launch a my clip"; a literal plus must be sent as %2B.
			string command = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
			string query = context.Request.Url.Query;
			if (query.Length > 1)
			{
				foreach (string argument in query.Substring(1).Split('&'))
				{
					command += " " + Uri.UnescapeDataString(argument.Replace('+', ' '));
				}
			}
			lock (pending)
			{
				pending.Add(command);
			}
			byte[] reply = Encoding.UTF8.GetBytes("OK");
			context.Response.ContentType = "text/plain";
			context.Response.ContentLength64 = reply.Length;
			context.Response.OutputStream.Write(reply, 0, reply.Length);
			context.Response.Close();
		}
	}

	void Update()
	{
		string[] commands;
		lock (pending)
		{
			// Copying and clearing under the lock keeps the listener thread waiting only briefly,
			// and the callbacks run outside the lock.
			commands = pending.ToArray();
			pending.Clear();
		}
		foreach (string command in commands)
		{
			Explorer.Application.Get().OSCLocalCallback(command);
		}
	}

	void Stop()
	{
		if (listener != null)
		{
			HttpListener l = listener;
			// Nulling the field first makes the Listen loop test fail, and the blocked GetContext
			// throws on Close, so the thread returns.
			listener = null;
			l.Close();
		}
	}

	void OnDisable()
	{
		Stop();
	}

	void OnApplicationQuit()
	{
		Stop();
	}
}
