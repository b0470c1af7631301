using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Explorer.Tests
{
	// The download queue through DownloadManager, with its agents joined by the program's start and
	// frames driven by the player loop. HTTP goes to the blob store stand-in on 127.0.0.1.
	public class DownloadTests : IDisposable
	{
		readonly string dir = Directory.CreateTempSubdirectory("downloads").FullName;
		readonly BlobStore.Server store;
		readonly string http;
		readonly DownloadManager manager = DownloadManager.Get();

		public DownloadTests()
		{
			TestProgram.Start();

			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			store = new BlobStore.Server(dir, port);
			store.Start();
			http = "http://127.0.0.1:" + port + "/";
			manager.maxDownloads = 12;
		}

		public void Dispose()
		{
			store.Dispose();
			Directory.Delete(dir, true);
		}

		string Write(string name, string text)
		{
			File.WriteAllText(Path.Combine(dir, name), text);
			return "file://" + Path.Combine(dir, name);
		}

		void Add(DownloadQueueLocation location, DownloadPriority priority, string url, DownloadDoneDelegate done, DownloadFailDelegate fail = null, int tries = 3)
		{
			manager.AddDownload(location, priority, url, null, done, fail, tries);
		}

		[Fact]
		public void FilesAndHttpArriveAndAMissingFileFailsAfterItsTries()
		{
			var bodies = new Dictionary<string, string>();
			string[] urls = { Write("a.txt", "alpha"), Write("b.txt", "beta"), http + "c.txt" };
			Write("c.txt", "gamma");
			foreach (string url in urls)
				Add(DownloadQueueLocation.Back, DownloadPriority.Medium, url, (d, www) => bodies[url] = www.text);
			Download failed = null;
			bool doneMissing = false;
			Add(DownloadQueueLocation.Back, DownloadPriority.Medium, "file://" + Path.Combine(dir, "none.txt"), (d, www) => doneMissing = true, d => failed = d, 2);

			TestProgram.Frames(() => bodies.Count == 3 && failed != null);

			Assert.Equal(new[] { "alpha", "beta", "gamma" }, new[] { bodies[urls[0]], bodies[urls[1]], bodies[urls[2]] });
			Assert.Equal(0, failed.triesLeft);
			Assert.False(doneMissing);
		}

		[Fact]
		public void UrgentImmediateGoesFirstAndADuplicateIsFetchedOnce()
		{
			manager.maxDownloads = 1;
			var order = new List<string>();
			Add(DownloadQueueLocation.Back, DownloadPriority.Low, Write("low.txt", "low"), (d, www) => order.Add(www.text));
			Add(DownloadQueueLocation.Immediate, DownloadPriority.Urgent, Write("urgent.txt", "urgent"), (d, www) => order.Add(www.text));
			TestProgram.Frames(() => order.Count == 2);
			Assert.Equal(new[] { "urgent", "low" }, order);

			var got = new List<WWW>();
			string dup = Write("dup.txt", "dup");
			Add(DownloadQueueLocation.Back, DownloadPriority.Medium, dup, (d, www) => got.Add(www));
			Add(DownloadQueueLocation.Front, DownloadPriority.High, dup, (d, www) => got.Add(www));
			TestProgram.Frames(() => got.Count == 2);
			Assert.Same(got[0], got[1]);
		}

		[Fact]
		public void BlobHandlersFetchThroughTheStoreAndTheCacheServesTheSecondFetch()
		{
			Write("d.txt", "delta");
			Write("e.txt", "epsilon");
			string cache = Directory.CreateDirectory(Path.Combine(dir, "cache")).FullName;
			TestProgram.agent.SetCache(cache);
			TestProgram.agent.SetBlob(http + "files/~" + http);
			TestProgram.agent.SetBlob(http.Replace("http://", "blob://") + "~" + http);

			var got = new List<BlobDownload>();
			var bodies = new List<string>();
			DownloadDoneDelegate done = (d, www) => { got.Add(d as BlobDownload); bodies.Add(www.text); };
			// Nothing is served under files/: the body can only come from the store's blob.
			foreach (string url in new[] { http + "files/d.txt", http + "e.txt", http + "files/d.txt" })
			{
				int count = got.Count + 1;
				Add(DownloadQueueLocation.Back, DownloadPriority.Medium, url, done);
				TestProgram.Frames(() => got.Count == count);
			}

			Assert.Equal(new[] { "delta", "epsilon", "delta" }, bodies);
			Assert.Equal(new[] { false, false, true }, got.ConvertAll(d => d.fromCache));
			Assert.IsType<FetchBlobDownload>(got[1]);
			Assert.True(File.Exists(Path.Combine(cache, got[0].blobid)));
			Assert.Equal(http + got[0].blobid, got[0].url);
		}

		[Fact]
		public void SetMaxDownloadsTakesANumberOnly()
		{
			TestProgram.agent.SetMaxDownloads("3");
			TestProgram.agent.SetMaxDownloads("x");
			Assert.Equal(3, manager.maxDownloads);

			for (int i = 0; i < 5; i++)
				Add(DownloadQueueLocation.Back, DownloadPriority.Medium, Write(i + ".txt", "n"), null);
			PlayerLoop.RunFrame();
			Assert.Equal(3, manager.numOfDownloads);
			TestProgram.Frames(() => manager.numOfDownloads + manager.numInQueue == 0);
		}
	}
}
