// Stand-in for the link-shortening web service the shortcut feature calls
// ("/v3/shorten?...&format=txt&longUrl=<escaped url>", answered with the short link as plain text).
// A tiny HTTP server on 127.0.0.1. The program names the service's own host, so it is reached as an
// HTTP proxy (http_proxy=http://127.0.0.1:<port>, or HttpClient.DefaultProxy): it takes request
// lines in absolute form as well as plain paths. GET /<code> redirects to the long link.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace LinkShortener
{
	public class LinkShortenerServer
	{
		readonly TcpListener listener;
		readonly Dictionary<string, string> longUrls = new Dictionary<string, string>();

		public int port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

		public LinkShortenerServer(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
		}

		public LinkShortenerServer Start()
		{
			listener.Start();
			Task.Run(async () => {
				while (true) {
					TcpClient client = await listener.AcceptTcpClientAsync();
					_ = Task.Run(() => Serve(client));
				}
			});
			return this;
		}

		void Serve(TcpClient client)
		{
			using (client)
			using (NetworkStream stream = client.GetStream())
			{
				var reader = new StreamReader(stream, Encoding.ASCII);
				string requestLine = reader.ReadLine() ?? "";
				while (!string.IsNullOrEmpty(reader.ReadLine())) { }
				string[] parts = requestLine.Split(' ');
				string target = parts.Length > 1 ? parts[1] : "/";
				if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase)) {
					int slash = target.IndexOf('/', 7);
					target = slash < 0 ? "/" : target.Substring(slash);
				}
				string status = "404 Not Found", body = "not found\n", location = null;
				int query = target.IndexOf("longUrl=", StringComparison.Ordinal);
				if (target.StartsWith("/v3/shorten?") && query >= 0) {
					string longUrl = Uri.UnescapeDataString(target.Substring(query + 8));
					string code;
					lock (longUrls) {
						code = (longUrls.Count + 1).ToString("x4");
						longUrls[code] = longUrl;
					}
					status = "200 OK";
					body = "http://127.0.0.1:" + port + "/" + code + "\n";
				} else {
					lock (longUrls) {
						if (longUrls.TryGetValue(target.TrimStart('/'), out location)) {
							status = "301 Moved Permanently";
							body = location + "\n";
						}
					}
				}
				byte[] content = Encoding.UTF8.GetBytes(body);
				string head = "HTTP/1.1 " + status + "\r\nContent-Type: text/plain\r\nContent-Length: " + content.Length + "\r\n" +
					(location != null ? "Location: " + location + "\r\n" : "") + "Connection: close\r\n\r\n";
				byte[] headBytes = Encoding.ASCII.GetBytes(head);
				stream.Write(headBytes, 0, headBytes.Length);
				stream.Write(content, 0, content.Length);
			}
		}
	}
}
