// Stand-in for the Unity engine: WWW, which fetches for real: file:// URLs and plain paths from disk,
// http:// and https:// with the platform's HTTP client, in the background.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public partial class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		readonly object gate = new object();
		bool done;
		byte[] body;
		string failure;
		Texture2D textureValue;

		public string url { get; private set; }

		public WWW(string url) : this(url, null) { }
		public WWW(string url, byte[] postData) {
			this.url = url;
			Task.Run(() => Fetch(postData));
		}

		async Task Fetch(byte[] postData) {
			byte[] data = null; string error = null;
			try {
				if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) {
					HttpResponseMessage res = postData == null
						? await client.GetAsync(url)
						: await client.PostAsync(url, new ByteArrayContent(postData));
					data = await res.Content.ReadAsByteArrayAsync();
					if (!res.IsSuccessStatusCode) error = (int)res.StatusCode + " " + res.ReasonPhrase;
				} else {
					data = File.ReadAllBytes(LocalPath(url));
				}
			} catch (Exception e) {
				error = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			lock (gate) { body = data; failure = error; done = true; }
		}

		static string LocalPath(string u) {
			if (!u.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) return u;
			// "file:///" + an absolute Unix path gives four slashes; the engine reads it as that path.
			if (u.StartsWith("file:////", StringComparison.OrdinalIgnoreCase)) u = "file:///" + u.Substring(9);
			return Uri.UnescapeDataString(new Uri(u).LocalPath);
		}

		public bool isDone { get { lock (gate) return done; } }
		public float progress { get { return isDone ? 1f : 0f; } }
		public string error { get { lock (gate) return done ? failure : null; } }
		public byte[] bytes { get { lock (gate) return body ?? new byte[0]; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }

		/// <summary>A new texture of the downloaded image; a red-free 8x8 placeholder when it is not an image, as Unity gives.</summary>
		public Texture2D texture {
			get {
				if (textureValue == null) {
					textureValue = new Texture2D(8, 8);
					textureValue.LoadImage(bytes);
				}
				return textureValue;
			}
		}
		public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }

		public void Dispose() { }
	}
}
