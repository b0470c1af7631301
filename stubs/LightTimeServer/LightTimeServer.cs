// Stand-in for the light-time web service the viewer's <lightTimeServer> asks where a spacecraft
// is seen from the Earth. The program names the service's own host, so it is reached as an HTTP
// proxy on 127.0.0.1:<port> (a free port by default): it takes request lines in absolute form
// (GET http://ltd.example/...) as well as plain paths.
//   GET /getObservables/<station>/<object>/<station>/<start>/<end>/<step>?raw=y
//     one CSV line: start, station, object, end, station, one-way light time (s), round-trip
//     light time (s), right ascension (deg), declination (deg), distance (km).
//     The right ascension turns with the start time (15 degrees an hour of the UTC day); the
//     declination and distance are the object's own (see objects). An object it does not know,
//     or a time it cannot read, is answered "Error: ...".
// Run: dotnet run --project stubs/LightTimeServer -- [port], then point the proxy setting at it, e.g.
//   http_proxy=http://127.0.0.1:<port> dotnet run --project examples/Host -- \
//     --SetSceneDefinition examples/animation/scene.xml --SetDocument examples/animation/report.xml
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LightTimeServer
{
	public class Server : IDisposable
	{
		private const double SpeedOfLight = 299792.458; // km/s

		/// <summary>
		/// Declination (degrees) and distance (km) of the objects it knows.
		/// </summary>
		private static readonly Dictionary<string, double[]> objects = new Dictionary<string, double[]>
		{
			{ "Moon", new double[] { -5.0, 384400.0 } },
		};

		private readonly TcpListener listener;

		public int port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

		public Server(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
		}

		public static void Main(string[] args)
		{
			using (Server server = new Server(args.Length > 0 ? int.Parse(args[0]) : 0))
			{
				server.Start();
				Console.WriteLine("Light-time service on 127.0.0.1:" + server.port);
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
			listener.Stop();
		}

		private void Serve()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Answer(client));
			}
		}

		private static void Answer(TcpClient client)
		{
			using (client)
			{
				NetworkStream stream = client.GetStream();
				StreamReader reader = new StreamReader(stream, Encoding.ASCII);
				string requestLine = reader.ReadLine() ?? string.Empty;
				while (!string.IsNullOrEmpty(reader.ReadLine())) { }
				string[] request = requestLine.Split(' ');
				string target = request.Length > 1 ? request[1] : string.Empty;
				if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
				{
					int slash = target.IndexOf('/', 7);
					target = slash < 0 ? "/" : target.Substring(slash);
				}
				string body = Reply(Uri.UnescapeDataString(target.Split('?')[0]));
				byte[] bytes = Encoding.UTF8.GetBytes(body);
				byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
				stream.Write(head, 0, head.Length);
				stream.Write(bytes, 0, bytes.Length);
			}
		}

		/// <summary>
		/// The reply to a request path.
		/// </summary>
		public static string Reply(string path)
		{
			string[] parts = path.Trim('/').Split('/');
			if (parts.Length < 6 || parts[0] != "getObservables")
			{
				return "Error: unknown request " + path + "\n";
			}
			double[] known;
			if (!objects.TryGetValue(parts[2], out known))
			{
				return "Error: unknown object " + parts[2] + "\n";
			}
			DateTime start;
			if (!DateTime.TryParseExact(parts[4], "yyyy-MM-ddTHH:mm:ss.f", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out start))
			{
				return "Error: bad time " + parts[4] + "\n";
			}
			double rightAscension = start.TimeOfDay.TotalHours * 15.0;
			double lightTime = known[1] / SpeedOfLight;
			return string.Join(", ", parts[4], parts[1], parts[2], parts[5], parts[3],
				lightTime.ToString("R", CultureInfo.InvariantCulture), (2.0 * lightTime).ToString("R", CultureInfo.InvariantCulture),
				rightAscension.ToString("R", CultureInfo.InvariantCulture), known[0].ToString("R", CultureInfo.InvariantCulture),
				known[1].ToString("R", CultureInfo.InvariantCulture)) + "\n";
		}
	}
}
