// Stand-in for the light-time web service the viewer's <lightTimeServer> asks where a spacecraft
// is seen from the Earth. Listens on http://127.0.0.1:<port>/ (80 by default; the machine points
// the service's host name at 127.0.0.1, e.g. an /etc/hosts line "127.0.0.1 ltd.example").
//   GET /getObservables/<station>/<object>/<station>/<start>/<end>/<step>?raw=y
//     one CSV line: start, station, object, end, station, one-way light time (s), round-trip
//     light time (s), right ascension (deg), declination (deg), distance (km).
//     The right ascension turns with the start time (15 degrees an hour of the UTC day); the
//     declination and distance are the object's own (see objects). An object it does not know,
//     or a time it cannot read, is answered "Error: ...".
// Run: LightTimeServer [port]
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

		public Server(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
		}

		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 80;
			using (Server server = new Server(port))
			{
				server.Start();
				Console.WriteLine("Light-time service on 127.0.0.1:" + port);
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
				string body = Reply(request.Length > 1 ? Uri.UnescapeDataString(request[1].Split('?')[0]) : string.Empty);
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
