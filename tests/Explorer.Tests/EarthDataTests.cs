using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Explorer.Unique;
using UnityEngine;
using Xunit;

namespace Explorer.Tests
{
	using Document = Explorer.Document.Document;

	static class EarthDataStart
	{
		public static int FreePort()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/// <summary>A catalogue in MetaDatabase's binary format with a column of every field type.</summary>
		public static byte[] MakeCatalogue()
		{
			var ms = new MemoryStream();
			var w = new BinaryWriter(ms);
			w.Write((uint)1163415344);
			string[] names = { "count", "displayName", "alt_name", "commonName", "mag", "dist", "v2", "v2d", "position", "v3d", "q", "qd", "color", "hasPlanets", "starType" };
			sbyte[] types = { 0, 1, 1, 2, 3, 4, 5, 6, 1, 8, 9, 10, 11, 12, -1 };
			w.Write((ushort)names.Length);
			for (int i = 0; i < names.Length; i++) { w.Write(types[i]); w.Write((byte)names[i].Length); w.Write(Encoding.UTF8.GetBytes(names[i])); }
			void Str(string s) { w.Write((byte)s.Length); w.Write(Encoding.UTF8.GetBytes(s)); }
			void Row(string id, string display, string pos, string type)
			{
				Str(id); w.Write(3); Str(display); Str(""); byte[] n = Encoding.UTF8.GetBytes("long note"); w.Write(n.Length); w.Write(n);
				w.Write(1.5f); w.Write(2.25); w.Write(1f); w.Write(2f); w.Write(3.0); w.Write(4.0); Str(pos);
				w.Write(1.0); w.Write(2.0); w.Write(3.0); w.Write(0f); w.Write(0f); w.Write(0f); w.Write(1f);
				w.Write(0.0); w.Write(0.0); w.Write(0.0); w.Write(1.0); w.Write((byte)255); w.Write((byte)128); w.Write((byte)0);
				w.Write((byte)1); Str(type);
			}
			Row("SIRIUS", "Sirius", "(0, 0, 0)", "A");
			Row("VEGA", "Vega", "(3, 4, 0)", "A");
			Row("ALTAIR", "Altair", "(0, 0, 12)", "G");
			w.Flush();
			return ms.ToArray();
		}
	}

	public class EarthDataTests
	{
		[Fact]
		public void DsnSyncSendsTheStateLineToAPeerAndSkipsItsOwnPort()
		{
			TestProgram.Start();
			var peer = new TcpListener(IPAddress.Loopback, 0);
			peer.Start();
			int peerPort = ((IPEndPoint)peer.LocalEndpoint).Port;
			DsnSync dsn = DsnSync.Get();
			dsn.AddSync("127.0.0.1", NetworkManager.port);
			Assert.DoesNotContain(Console.Get().lines, l => l.Contains("Adding sync target 127.0.0.1:" + NetworkManager.port));
			dsn.AddSync("127.0.0.1:" + peerPort);
			dsn.activeSiteName = "Madrid";
			using (TcpClient client = peer.AcceptTcpClient())
			{
				client.ReceiveTimeout = 5000;
				string line = new StreamReader(client.GetStream()).ReadLine();
				Assert.Equal("Madrid", line.Split(' ')[2]);
				Assert.StartsWith("dsn ", line);
			}
			peer.Stop();
		}

		[Fact]
		public void NetworkManagerAppliesAReceivedDsnLineToDsnSync()
		{
			TestProgram.Start();
			NetworkManager.port = EarthDataStart.FreePort();
			PlayerLoop.RunFrame();
			using (var client = new TcpClient("127.0.0.1", NetworkManager.port))
			{
				byte[] line = Encoding.UTF8.GetBytes("dsn earthdataCraft Canberra DSS43 3\n");
				client.GetStream().Write(line, 0, line.Length);
				TestProgram.Frames(() => DsnSync.Get().activeSiteName == "Canberra");
			}
			Assert.Equal("earthdataCraft", DsnSync.Get().activeSpacecraftId);
			Assert.Equal("DSS43", DsnSync.Get().activeDishName);
			Assert.Equal(3, DsnSync.Get().activeViewIndex);
		}

		[Fact]
		public void MetaDatabaseTagLoadsTheCatalogueAndScriptsQueryIt()
		{
			TestProgram.Start();
			string dir = Path.Combine(Path.GetTempPath(), "earthdata-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string db = Path.Combine(dir, "stars.db");
			File.WriteAllBytes(db, EarthDataStart.MakeCatalogue());
			var document = new Document("earthdataMeta", Path.Combine(dir, "meta.xml"));
			Explorer.Document.Parser.Parse(document,
				"<document><metaDatabase id=\"catalogue\" url=\"file://" + db + "\" ignoredValues=\"none\" />" +
				"<script id=\"row\">console.Write('row ' + planet.GetAttribute('displayName'));</script></document>", "earthdata-meta");
			var database = (Explorer.Utility.MetaDatabase)document.GetIdentifier("catalogue");
			TestProgram.Frames(() => database.ObjectCount() == 3);

			Assert.Equal(3, database.ObjectCount());
			Assert.Equal("Vega", database.Get("vega").GetAttribute("displayName"));
			Assert.Equal(new Vector3d(1, 2, 3), database.Get("Sirius").GetAttribute("v3d"));
			Assert.Equal(new Color(255, 128, 0), database.Get("Sirius").GetAttribute("color"));
			Assert.Equal(new[] { "Vega" }, database.Search("Vegq", 1).ToArray());
			Assert.Equal("ALTAIR", database.GetFieldValueBy("displayName", "altair", "id"));
			Assert.Equal("5", database.DistanceBetweenTwoDBEntries("SIRIUS", "VEGA"));
			database.IndexedGet("row", "starType", "A", document);
			Assert.Contains(Console.Get().lines, l => l.EndsWith("row Sirius"));
			Assert.Contains(Console.Get().lines, l => l.EndsWith("row Vega"));
			Assert.Contains("_Seed", database.ReturnShaderString("gas giant", "Vega"));
			database.Print(dir);
			Assert.Contains("Max Length = 6 AVG(16, 3) = 5", File.ReadAllText(Path.Combine(dir, "databasecatalogue.txt")));
		}
	}
}
