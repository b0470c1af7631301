// Stand-in for the blob store: serves the files of one folder on http://127.0.0.1:<port>/, the
// way the viewer's downloads ask for them.
//   GET  /<path>           the file at <path> in the folder
//   HEAD /<path>           200 with x-amz-meta-blob naming the file's blob, or 404
//   GET  /get.py?f=<path>&f=<path>...
//                          one line per f, in order: the blob id, or an empty line when no file
//   GET  /<blob id>        the file whose blob id that is
// A blob id is the SHA-1 of the file's bytes in hex, with the file's extension.
// Run: BlobStore <folder> <port>
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace BlobStore
{
	public class Server : IDisposable
	{
		private readonly string folder;
		private readonly HttpListener listener = new HttpListener();

		public Server(string folder, int port)
		{
			this.folder = Path.GetFullPath(folder);
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public static void Main(string[] args)
		{
			using (Server server = new Server(args[0], int.Parse(args[1])))
			{
				server.Start();
				Console.WriteLine("Blob store serving '" + server.folder + "' on port " + args[1]);
				Thread.Sleep(Timeout.Infinite);
			}
		}

		public void Start()
		{
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			listener.Close();
		}

		public static string BlobId(string file)
		{
			using (FileStream stream = File.OpenRead(file))
				return Convert.ToHexString(SHA1.HashData(stream)).ToLowerInvariant() + Path.GetExtension(file);
		}

		private void Serve()
		{
			while (listener.IsListening)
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
				ThreadPool.QueueUserWorkItem(_ => Answer(context));
			}
		}

		private void Answer(HttpListenerContext context)
		{
			HttpListenerResponse response = context.Response;
			try
			{
				string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/'));
				byte[] body = null;

				if (path == "get.py")
				{
					StringBuilder lines = new StringBuilder();
					foreach (string name in context.Request.QueryString.GetValues("f") ?? new string[0])
					{
						string file = FileAt(name);
						lines.Append(file != null ? BlobId(file) : string.Empty).Append('\n');
					}
					body = Encoding.UTF8.GetBytes(lines.ToString());
				}
				else
				{
					string file = FileAt(path) ?? FileOfBlob(path);
					if (file != null)
					{
						response.AddHeader("x-amz-meta-blob", BlobId(file));
						body = File.ReadAllBytes(file);
					}
					else
						response.StatusCode = 404;
				}

				if (body != null)
				{
					response.ContentLength64 = body.Length;
					if (context.Request.HttpMethod != "HEAD")
						response.OutputStream.Write(body, 0, body.Length);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Blob store: " + e.Message);
				response.StatusCode = 500;
			}
			response.Close();
		}

		private string FileAt(string name)
		{
			string file = Path.GetFullPath(Path.Combine(folder, name));
			return file.StartsWith(folder) && File.Exists(file) ? file : null;
		}

		private string FileOfBlob(string id)
		{
			foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
				if (BlobId(file) == id)
					return file;
			return null;
		}
	}
}
