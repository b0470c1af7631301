using System;
using System.IO;
using System.Net.Http;
using UnityEngine;
using OSC.NET;

namespace Explorer
{
	/// <summary>
	/// The application's part in video layers, OSC remote control, the frame counter, the shortcut
	/// link and the Earth data module.
	/// </summary>
	public partial class Application
	{
		private static readonly HttpClient webFileClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) };

		private int applicationFrame = 0;

		/// <summary>Set false when a shortcut link is asked for, true once the shortener answered.</summary>
		[EcmaScript.ExposedMember]
		public bool shortcutIsReady = false;

		/// <summary>The short link the shortener gave for the last shortcut.</summary>
		[EcmaScript.ExposedMember]
		public string shortcutURI = string.Empty;

		[EcmaScript.ExposedMember]
		public Unique.EyesOnTheEarth eyesOnTheEarth
		{
			get { return Unique.EyesOnTheEarth.Get(); }
		}

		public int GetApplicationFrame()
		{
			return applicationFrame;
		}

		public void SetApplicationFrame(int frame)
		{
			applicationFrame = frame;
		}

		/// <summary>The named video layer, or null when no layer has that name.</summary>
		[EcmaScript.ExposedFunction]
		public BaseImageLayer GetBaseImageLayer(string name)
		{
			if (BaseImageCollection.ContainsLayer(name))
			{
				return BaseImageCollection.GetLayer(name);
			}
			Console.Get().Write("Video layer " + name + " not found", true);
			return null;
		}

		/// <summary>
		/// Carries out an OSC command given as text, "address arg arg ...", as if it had come from
		/// the network: "/Video/Launch layer url", "/Video/Fade layer opacity seconds",
		/// "/Video/Seek layer t" and the other commands OSCReceiver lists.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void OSCLocalCallback(string command)
		{
			OscMessage message = Osc.StringToOscMessage(command);
			if (message == null)
			{
				return;
			}
			if (OSCReceiver.Get() == null)
			{
				Console.Get().Write("No OSC receiver for " + command, true);
				return;
			}
			OSCReceiver.Get().HandleMessage(message);
		}

		/// <summary>
		/// Whether a file is there: on disk for paths and file:// URLs, by a HEAD request for
		/// http:// and https:// (the answer is waited for).
		/// </summary>
		[EcmaScript.ExposedFunction]
		public bool WebFileExists(string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				return false;
			}
			if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				try
				{
					using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Head, url))
					using (HttpResponseMessage response = webFileClient.SendAsync(request).Result)
					{
						return response.IsSuccessStatusCode;
					}
				}
				catch (Exception)
				{
					return false;
				}
			}
			string path = url;
			if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
			{
				try
				{
					path = Uri.UnescapeDataString(new Uri(url).LocalPath);
				}
				catch (UriFormatException)
				{
					path = url.SanitizeDirectoryNameToNonURL();
				}
			}
			return File.Exists(path);
		}

		/// <summary>Download-done callback of the link shortener: its answer is the short link.</summary>
		public void ShortcutURIShorteningDone(Download download, WWW webObject)
		{
			shortcutURI = webObject.text.Trim();
			shortcutIsReady = true;
			Console.Get().Write(shortcutURI, false);
		}
	}
}
