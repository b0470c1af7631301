using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

namespace Explorer.Tests
{
	using Document = Explorer.Document.Document;
	using Video = Explorer.Document.Content.Video;

	/// <summary>Starts the application once per process, the way the host does.</summary>
	static class VideoStart
	{
		public static int udpPort, httpPort;

		public static void Ensure()
		{
			// The engine's scene holds the one audio listener the soundtracks play on.
			if (UnityEngine.Object.FindObjectOfType(typeof(AudioListener)) == null) new GameObject("Audio Listener").AddComponent<AudioListener>();
			if (TestProgram.agent == null)
			{
				// OSC over the network is switched on as for the Host; the page sends the DDS playlist's location before InitializationDone.
				System.Environment.SetEnvironmentVariable(Application.useOSCNetworkingVariable, "1");
				TestProgram.Start("SetLocation", "$EARTHAUTOPLAYLIST~" + Path.Combine(VideoMedia.WriteExamples(), "playlist"));
				// Free loopback ports for the OSC listeners, set before they start listening on the next frame.
				BaseImageCollection.Get().GetComponent<UDPPacketIO>().localPort = udpPort = FreePort(SocketType.Dgram, ProtocolType.Udp);
				BaseImageCollection.Get().GetComponent<OSCWebServer>().port = httpPort = FreePort(SocketType.Stream, ProtocolType.Tcp);
			}
			TestProgram.Frames(3);
		}

		static int FreePort(SocketType type, ProtocolType protocol)
		{
			using (Socket socket = new Socket(AddressFamily.InterNetwork, type, protocol))
			{
				socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
				return ((IPEndPoint)socket.LocalEndPoint).Port;
			}
		}

		/// <summary>Writes the document to a fresh folder and opens it through the application; waits until it is ready.</summary>
		public static Document Open(string id, string xml)
		{
			Ensure();
			string dir = Path.Combine(Path.GetTempPath(), "videotests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string file = Path.Combine(dir, id + ".xml");
			File.WriteAllText(file, xml);
			Application.Get().AddDocument(id, file);
			Assert.True(TestProgram.Frames(() => DocumentManager.Get().GetDocumentById(id) != null && DocumentManager.Get().GetDocumentById(id).isReady));
			return DocumentManager.Get().GetDocumentById(id);
		}
	}

	/// <summary>Makes tiny media files: DDS frames, a WAV soundtrack, an Ogg Theora and an MP4 header.</summary>
	static class VideoMedia
	{
		public static string Root()
		{
			return Path.Combine(Path.GetTempPath(), "explorer-tests-" + System.Environment.ProcessId, "video");
		}

		/// <summary>A DDS file of width x height, DXT1, with one blank 4x4 block a 4x4 area.</summary>
		public static byte[] Dds(int width, int height)
		{
			int blocks = Math.Max(1, width / 4) * Math.Max(1, height / 4);
			byte[] d = new byte[128 + blocks * 8];
			Encoding.ASCII.GetBytes("DDS ").CopyTo(d, 0);
			BitConverter.GetBytes(124).CopyTo(d, 4);
			BitConverter.GetBytes(0x1007).CopyTo(d, 8);
			BitConverter.GetBytes(height).CopyTo(d, 12);
			BitConverter.GetBytes(width).CopyTo(d, 16);
			BitConverter.GetBytes(32).CopyTo(d, 76);
			BitConverter.GetBytes(4).CopyTo(d, 80);
			Encoding.ASCII.GetBytes("DXT1").CopyTo(d, 84);
			return d;
		}

		/// <summary>8-bit mono WAV at 1000 bytes a second: seconds long.</summary>
		public static byte[] Wav(int seconds)
		{
			int n = 1000 * seconds;
			var m = new MemoryStream();
			var w = new BinaryWriter(m);
			w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + n); w.Write(Encoding.ASCII.GetBytes("WAVE"));
			w.Write(Encoding.ASCII.GetBytes("fmt ")); w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(1000); w.Write(1000); w.Write((short)1); w.Write((short)8);
			w.Write(Encoding.ASCII.GetBytes("data")); w.Write(n); w.Write(new byte[n]);
			return m.ToArray();
		}

		/// <summary>A folder of n DDS frames (frame000.dds ...), with a soundtrack when soundSeconds > 0.</summary>
		public static string Frames(string folder, int n, int width, int height, int soundSeconds)
		{
			Directory.CreateDirectory(folder);
			foreach (string old in Directory.GetFiles(folder)) File.Delete(old);
			for (int i = 0; i < n; i++) File.WriteAllBytes(Path.Combine(folder, "frame" + i.ToString("000") + ".dds"), Dds(width + 4 * i, height));
			if (soundSeconds > 0) File.WriteAllBytes(Path.Combine(folder, "sound.wav"), Wav(soundSeconds));
			return folder;
		}

		static byte[] OggPage(byte flags, long granule, int serial, int seq, byte[] body)
		{
			var m = new MemoryStream();
			m.Write(Encoding.ASCII.GetBytes("OggS"));
			m.WriteByte(0); m.WriteByte(flags);
			m.Write(BitConverter.GetBytes(granule)); m.Write(BitConverter.GetBytes(serial)); m.Write(BitConverter.GetBytes(seq)); m.Write(new byte[4]);
			m.WriteByte(1); m.WriteByte((byte)body.Length);
			m.Write(body);
			return m.ToArray();
		}

		/// <summary>An Ogg file with a Theora stream of width x height, frames at fps (granule shift 6), and a Vorbis stream of soundSeconds when above 0.</summary>
		public static byte[] Ogv(int width, int height, int fps, int frames, int soundSeconds = 0)
		{
			byte[] id = new byte[42];
			id[0] = 0x80; Encoding.ASCII.GetBytes("theora").CopyTo(id, 1);
			id[7] = 3; id[8] = 2;
			id[14] = (byte)(width >> 16); id[15] = (byte)(width >> 8); id[16] = (byte)width;
			id[17] = (byte)(height >> 16); id[18] = (byte)(height >> 8); id[19] = (byte)height;
			id[25] = (byte)fps; id[29] = 1;
			id[41] = 6 << 5;
			var m = new MemoryStream();
			m.Write(OggPage(2, 0, 7, 0, id));
			m.Write(OggPage(4, (long)frames << 6, 7, 1, new byte[] { 0 }));
			if (soundSeconds > 0)
			{
				byte[] vorbis = new byte[30];
				vorbis[0] = 1; Encoding.ASCII.GetBytes("vorbis").CopyTo(vorbis, 1);
				vorbis[11] = 1; BitConverter.GetBytes(1000).CopyTo(vorbis, 12);
				m.Write(OggPage(2, 0, 8, 0, vorbis));
				m.Write(OggPage(4, 1000L * soundSeconds, 8, 1, new byte[] { 0 }));
			}
			return m.ToArray();
		}

		static byte[] Box(string type, params byte[][] parts)
		{
			int size = 8 + parts.Sum(p => p.Length);
			var m = new MemoryStream();
			m.Write(BE(size)); m.Write(Encoding.ASCII.GetBytes(type));
			foreach (byte[] p in parts) m.Write(p);
			return m.ToArray();
		}
		static byte[] BE(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }
		static byte[] Z(int n) { return new byte[n]; }

		/// <summary>An MP4 header (moov only): one video track of width x height, frames over seconds.</summary>
		public static byte[] Mp4(int width, int height, int frames, int seconds)
		{
			byte[] tkhd = Box("tkhd", Z(76), BE(width << 16), BE(height << 16));
			byte[] mdhd = Box("mdhd", Z(12), BE(1000), BE(1000 * seconds), Z(4));
			byte[] hdlr = Box("hdlr", Z(8), Encoding.ASCII.GetBytes("vide"), Z(12));
			byte[] stts = Box("stts", Z(4), BE(1), BE(frames), BE(1000 * seconds / frames));
			byte[] trak = Box("trak", tkhd, Box("mdia", mdhd, hdlr, Box("minf", Box("stbl", stts))));
			return Box("moov", Box("mvhd", Z(12), BE(1000), BE(1000 * seconds), Z(80)), trak);
		}

		/// <summary>Writes media like the examples' (examples/video/media) into the tests' own folder, with a third playlist folder.</summary>
		public static string WriteExamples()
		{
			string root = Root();
			Frames(Path.Combine(root, "playlist", "clipA"), 4, 8, 4, 2);
			Frames(Path.Combine(root, "playlist", "clipB"), 3, 16, 8, 0);
			Frames(Path.Combine(root, "playlist", "clipD"), 2, 8, 8, 0);
			File.WriteAllBytes(Path.Combine(root, "clip.ogv"), Ogv(32, 16, 4, 8));
			File.WriteAllBytes(Path.Combine(root, "clip.mp4"), Mp4(64, 32, 50, 2));
			return root;
		}
	}

	public class VideoTests
	{
		static string Esc(string s) { return System.Security.SecurityElement.Escape(s); }

		/// <summary>The soundtrack source on the listener whose clip comes from the named file.</summary>
		static AudioSource SoundOf(string clipName)
		{
			return AudioExtensions.mainAudioListenerGameObject.GetComponents<AudioSource>().FirstOrDefault(s => s.clip != null && s.clip.name == clipName);
		}

		[Fact]
		public void FactoryPicksEngineFromFolderTypeAndExtension()
		{
			string root = VideoMedia.WriteExamples();
			string folder = Path.Combine(root, "playlist", "clipB");
			Document document = VideoStart.Open("videoFactory", "<document>"
				+ "<video id='vfFolder' url='" + Esc(folder) + "'/>"
				+ "<video id='vfTyped' video.type='dds' url='" + Esc(folder + ".dds") + "'/>"
				+ "<video id='vfOgg' url='" + Esc(Path.Combine(root, "clip.ogv")) + "'/>"
				+ "<video id='vfMp4' url='" + Esc(Path.Combine(root, "clip.mp4")) + "'/>"
				+ "</document>");

			Assert.IsType<VideoDDS>(document.GetVideoById("vfFolder").videoBase);
			Assert.IsType<VideoDDS>(document.GetVideoById("vfTyped").videoBase);
			Assert.IsType<VideoOGV>(document.GetVideoById("vfOgg").videoBase);
			Assert.IsType<VideoAVPRO>(document.GetVideoById("vfMp4").videoBase);
			Assert.Equal(3, document.GetVideoById("vfTyped").videoBase.durationFrames);
			document.Close();
		}

		[Fact]
		public void DdsFolderPlaysFrameByFrameLoopsAndStopsAtTheEnd()
		{
			string root = VideoMedia.WriteExamples();
			string folder = Path.Combine(root, "playlist", "clipA");
			Document document = VideoStart.Open("videoDdsPlay", "<document>"
				+ "<video id='ddsOnce' url='" + Esc(folder) + "' baseFPS='20' video.loop='false' video.state='Playing'/>"
				+ "<video id='ddsPing' url='" + Esc(folder) + "' baseFPS='20' video.state='Playing'/>"
				+ "</document>");
			VideoDDS once = (VideoDDS)document.GetVideoById("ddsOnce").videoBase;
			VideoDDS ping = (VideoDDS)document.GetVideoById("ddsPing").videoBase;
			ping.loopMode = VideoDDS.LoopMode.PINGPONG;

			// The soundtrack of the folder is the clip's audio and plays with it.
			Assert.True(TestProgram.Frames(() => once.audioSource != null && once.audioSource.clip != null));
			Assert.Equal(2f, once.audioSource.clip.length, 2);
			// Frames are taken in name order: frame000 (8 wide) shows first.
			Assert.Equal(8, once.width);

			// Not looping: from the start, the frames shown run 0..3 in order with the soundtrack
			// playing, then it stops on the last one.
			once.Rewind();
			once.Play();
			var shown = new System.Collections.Generic.List<int>();
			bool heard = false;
			Assert.True(TestProgram.Frames(() => { heard |= once.audioSource.isPlaying; if (!shown.Contains(once.timeFrames)) shown.Add(once.timeFrames); return once.state == VideoBase.State.Paused; }));
			Assert.True(heard);
			Assert.Equal(new[] { 0, 1, 2, 3 }, shown.ToArray());
			Assert.Equal(3, once.timeFrames);
			Assert.Equal(0.2f, once.durationSeconds, 3);

			// PINGPONG: it runs past the end and comes back without leaving the clip.
			bool back = false; int last = 0;
			Assert.True(TestProgram.Frames(() => { int f = ping.timeFrames; Assert.InRange(f, 0, 3); back |= f < last; last = f; return back; }));

			// REPEAT wraps to the start.
			ping.loopMode = VideoDDS.LoopMode.REPEAT;
			bool wrapped = false; last = 0;
			Assert.True(TestProgram.Frames(() => { int f = ping.timeFrames; wrapped |= last == 3 && f == 0; last = f; return wrapped; }));
			document.Close();
		}

		[Fact]
		public void DdsAtAHighRateStopsOnTheLastFrame()
		{
			Document document = VideoStart.Open("videoDdsFast", "<document>"
				+ "<video id='ddsFast' url='" + Esc(Path.Combine(VideoMedia.WriteExamples(), "playlist", "clipB")) + "' baseFPS='20' video.rate='10' video.loop='false' video.state='Playing'/>"
				+ "</document>");
			VideoDDS fast = (VideoDDS)document.GetVideoById("ddsFast").videoBase;
			// One frame at ten times the speed runs past the end of the three frames.
			Assert.True(TestProgram.Frames(() => fast.loadingState == VideoBase.LOADINGSTATE.LOADEDSUCCESS && fast.state == VideoBase.State.Paused));
			Assert.Equal(2, fast.timeFrames);
			Assert.EndsWith("frame002.dds", fast.myDDSPluginOGL.currentFrame);
			document.Close();
		}

		[Fact]
		public void ClosingADdsVideoReleasesItsFrameTexture()
		{
			Document document = VideoStart.Open("videoDdsClose", "<document>"
				+ "<video id='ddsClose' url='" + Esc(Path.Combine(VideoMedia.WriteExamples(), "playlist", "clipD")) + "' baseFPS='4'/>"
				+ "</document>");
			Texture2D frames = ((VideoDDS)document.GetVideoById("ddsClose").videoBase).myDDSPluginOGL.tex;
			Assert.True(frames != null);
			document.Close();
			TestProgram.Frames(1);
			Assert.True(frames == null);
		}

		[Fact]
		public void DestroyingTheProxyDestroysItsVideo()
		{
			Document document = VideoStart.Open("videoProxy", "<document>"
				+ "<video id='proxied' url='" + Esc(Path.Combine(VideoMedia.WriteExamples(), "clip.ogv")) + "' video.state='Playing'/>"
				+ "</document>");
			VideoBase vb = document.GetVideoById("proxied").videoBase;
			Assert.True(TestProgram.Frames(() => vb.isPlaying && vb.isReadyToPlay));
			GameObject holder = new GameObject("video proxy");
			holder.AddComponent<VideoBaseProxy>().vb = vb;
			TestProgram.Frames(1);
			UnityEngine.Object.Destroy(holder);
			TestProgram.Frames(1);
			// The video stops and lets its movie go.
			Assert.False(vb.isPlaying);
			Assert.False(vb.isReadyToPlay);
			document.Close();
		}

		[Fact]
		public void OgvSoundResumesWhereItWasPaused()
		{
			string file = Path.Combine(VideoMedia.WriteExamples(), "pausedSound.ogv");
			File.WriteAllBytes(file, VideoMedia.Ogv(32, 16, 4, 16, 4));
			Document document = VideoStart.Open("videoOgvPause", "<document>"
				+ "<video id='ogvPause' url='" + Esc(file) + "' video.state='Playing'/>"
				+ "</document>");
			VideoBase ogv = document.GetVideoById("ogvPause").videoBase;
			AudioSource sound = null;
			Assert.True(TestProgram.Frames(() => (sound = SoundOf("pausedSound")) != null && sound.time > 0.5f));
			ogv.Pause();
			float at = sound.time;
			ogv.Play();
			TestProgram.Frames(1);
			Assert.InRange(sound.time, at, at + 0.1f);
			document.Close();
		}

		[Fact]
		public void OgvLaunchedOverAnotherPlaysTheNewSoundtrack()
		{
			string root = VideoMedia.WriteExamples();
			File.WriteAllBytes(Path.Combine(root, "firstSound.ogv"), VideoMedia.Ogv(32, 16, 4, 8, 2));
			File.WriteAllBytes(Path.Combine(root, "secondSound.ogv"), VideoMedia.Ogv(32, 16, 4, 12, 3));
			Document document = VideoStart.Open("videoOgvSwap", "<document>"
				+ "<video id='ogvSwap' url='" + Esc(Path.Combine(root, "firstSound.ogv")) + "' video.state='Playing'/>"
				+ "</document>");
			VideoBase ogv = document.GetVideoById("ogvSwap").videoBase;
			AudioSource sound = null;
			Assert.True(TestProgram.Frames(() => (sound = SoundOf("firstSound")) != null && sound.isPlaying));
			Application.Get().OSCLocalCallback("/Video/Launch ogvSwap " + Path.Combine(root, "secondSound.ogv"));
			Assert.True(TestProgram.Frames(() => ogv.durationSeconds == 3f));
			Assert.Equal("secondSound", sound.clip.name);
			Assert.True(sound.isPlaying);
			document.Close();
		}

		[Fact]
		public void ScriptDrivesVideoAndFadeMovesOpacityAndVolumeTogether()
		{
			string root = VideoMedia.WriteExamples();
			Document document = VideoStart.Open("videoScript", "<document>"
				+ "<video id='scriptClip' url='" + Esc(Path.Combine(root, "playlist", "clipA")) + "' baseFPS='4'/>"
				+ "<onReady>var v = document.GetVideoById('scriptClip').videoBase; v.Play(); v.loop = false; v.Seek(0.5);"
				+ " document.PutIdentifier('afterSeek', v.timeFrames); v.Pause(); document.PutIdentifier('playing', v.isPlaying);"
				+ " v.SetRate(3); document.PutIdentifier('rate', v.GetRate()); document.PutIdentifier('loopRead', v.loop); document.PutIdentifier('volumeRead', v.volume);</onReady>"
				+ "</document>");
			TestProgram.Frames(2);
			VideoBase vb = document.GetVideoById("scriptClip").videoBase;
			Assert.Equal(2, Convert.ToInt32(document.GetIdentifier("afterSeek")));
			Assert.Equal(false, document.GetIdentifier("playing"));
			Assert.False(vb.loop);
			Assert.Equal(false, document.GetIdentifier("loopRead"));
			Assert.Equal(1.0, Convert.ToDouble(document.GetIdentifier("volumeRead")));
			Assert.Equal(3f, vb.GetRate());
			Assert.Equal(3.0, Convert.ToDouble(document.GetIdentifier("rate")));

			Video video = document.GetVideoById("scriptClip");
			BaseImageCollection.FadeTo("scriptClip", 0f, 0.3f);
			TestProgram.Frames(2);
			Assert.InRange(video.opacity, 0.01f, 0.99f);
			Assert.Equal(video.opacity, vb.volume);
			Assert.True(TestProgram.Frames(() => video.opacity == 0f));
			Assert.Equal(0f, vb.volume);
			document.Close();
		}

		[Fact]
		public void OscCommandsLocalAndOverHttpActOnTheNamedLayerAndSpaceWalksThePlaylistInNameOrder()
		{
			string root = VideoMedia.WriteExamples();
			Document document = VideoStart.Open("videoOsc", "<document>"
				+ "<video id='" + BaseImageCollection.layerNameDDS + "' url='" + Esc(Path.Combine(root, "playlist", "clipB")) + "' baseFPS='1'/>"
				+ "</document>");
			Video video = document.GetVideoById(BaseImageCollection.layerNameDDS);
			VideoDDS dds = (VideoDDS)video.videoBase;

			Application.Get().OSCLocalCallback("/Video/Launch " + BaseImageCollection.layerNameDDS + " " + Path.Combine(root, "playlist", "clipA"));
			Assert.True(TestProgram.Frames(() => dds.ddsFrames.Length == 4 && dds.loadingState == VideoBase.LOADINGSTATE.LOADEDSUCCESS));
			Assert.True(dds.isPlaying);
			dds.Pause();
			Application.Get().OSCLocalCallback("/Video/Seek " + BaseImageCollection.layerNameDDS + " 0.5");
			Assert.Equal(2, dds.timeFrames);
			Application.Get().OSCLocalCallback("/Video/Fade " + BaseImageCollection.layerNameDDS + " 0.25 0.05");
			Assert.True(TestProgram.Frames(() => video.opacity == 0.25f));

			// The Space key steps through the DDS folders of $EARTHAUTOPLAYLIST in name order.
			var playlist = BaseImageCollection.Get().autoPlayListDDS.Select(Path.GetFileName).ToList();
			Assert.Equal(new[] { "clipA", "clipB", "clipD" }, playlist);
			int[] frames = { 4, 3, 2 };
			foreach (int next in new[] { 1, 2, 0 })
			{
				Input.SetKey(KeyCode.Space, true); TestProgram.Frames(1); Input.SetKey(KeyCode.Space, false);
				Assert.True(TestProgram.Frames(() => dds.filename.EndsWith("/" + playlist[next]) && dds.ddsFrames.Length == frames[next]));
			}

			// The HTTP command server takes the same commands: back one folder, AutoFPS picks the rate
			// from the frame count, the texture is marked as loading and as failed.
			using (var http = new System.Net.Http.HttpClient())
			{
				Func<string, bool> request = command => http.GetStringAsync("http://127.0.0.1:" + VideoStart.httpPort + command).Result == "OK";
				Assert.True(request("/Video/Next?" + BaseImageCollection.layerNameDDS + "&-1"));
				Assert.True(TestProgram.Frames(() => dds.filename.EndsWith("/clipD") && dds.loadingState == VideoBase.LOADINGSTATE.LOADEDSUCCESS));
				Assert.True(request("/Video/AutoFPS?" + BaseImageCollection.layerNameDDS));
				Assert.True(TestProgram.Frames(() => dds.GetFPS() == 0.5f));
				BaseImageCollection.GetLayer(BaseImageCollection.layerNameDDS).downloadingVideo = true;
				Assert.True(request("/Video/Loading?" + BaseImageCollection.layerNameDDS));
				Assert.True(TestProgram.Frames(() => dds.loadingState == VideoBase.LOADINGSTATE.LOADING));
				Assert.True(request("/Video/Failed?" + BaseImageCollection.layerNameDDS));
				Assert.True(TestProgram.Frames(() => dds.loadingState == VideoBase.LOADINGSTATE.LOADEDFAILED));
			}
			document.Close();
		}

		/// <summary>An OSC 1.0 message: strings, ints and floats, each padded to 4 bytes, numbers big-endian.</summary>
		static byte[] OscPacket(string address, params object[] values)
		{
			var m = new MemoryStream();
			Action<string> text = s => { byte[] b = Encoding.ASCII.GetBytes(s); m.Write(b); m.Write(new byte[4 - b.Length % 4]); };
			text(address);
			text("," + string.Concat(values.Select(v => v is string ? "s" : v is int ? "i" : "f")));
			foreach (object v in values)
			{
				if (v is string) text((string)v);
				else m.Write((v is int ? BitConverter.GetBytes((int)v) : BitConverter.GetBytes((float)v)).Reverse().ToArray());
			}
			return m.ToArray();
		}

		[Fact]
		public void OscPacketsOverUdpStopSeekRateLoopFadeAndPlayTheLayer()
		{
			string root = VideoMedia.WriteExamples();
			Document document = VideoStart.Open("videoUdp", "<document>"
				+ "<video id='udpLayer' url='" + Esc(Path.Combine(root, "playlist", "clipA")) + "' baseFPS='1' video.state='Playing'/>"
				+ "</document>");
			Video video = document.GetVideoById("udpLayer");
			VideoBase vb = video.videoBase;
			Assert.True(TestProgram.Frames(() => vb.isPlaying && vb.loadingState == VideoBase.LOADINGSTATE.LOADEDSUCCESS));

			using (var udp = new UdpClient())
			{
				Action<byte[]> send = packet => udp.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, VideoStart.udpPort));
				send(OscPacket("/Video/Stop", "udpLayer"));
				send(OscPacket("/Video/FPS", "udpLayer", 3f));
				send(OscPacket("/Video/Seek", "udpLayer", 0.5f));
				send(OscPacket("/Video/Rate", "udpLayer", 2f));
				send(OscPacket("/Video/Loop", "udpLayer", 0));
				send(OscPacket("/Video/Fade", "udpLayer", 0.25f, 0.05f));
				Assert.True(TestProgram.Frames(() => video.opacity == 0.25f));
				Assert.False(vb.isPlaying);
				Assert.Equal(2, vb.timeFrames);
				Assert.Equal(2f, vb.GetRate());
				Assert.Equal(3f, vb.GetFPS());
				Assert.False(vb.loop);
				send(OscPacket("/Video/Play", "udpLayer"));
				Assert.True(TestProgram.Frames(() => vb.isPlaying));
			}
			document.Close();
		}

		[Fact]
		public void OgvAndAvproLoadAndReportDurationAndTime()
		{
			string root = VideoMedia.WriteExamples();
			Document document = VideoStart.Open("videoPlayers", "<document>"
				+ "<video id='ogvClip' url='" + Esc(Path.Combine(root, "clip.ogv")) + "' video.state='Playing'/>"
				+ "<video id='mp4Clip' url='" + Esc(Path.Combine(root, "clip.mp4")) + "' video.state='Playing' video.loop='false'/>"
				+ "</document>");
			VideoBase ogv = document.GetVideoById("ogvClip").videoBase;
			VideoBase mp4 = document.GetVideoById("mp4Clip").videoBase;
			Assert.True(TestProgram.Frames(() => ogv.width == 32 && mp4.isReadyToPlay && mp4.durationSeconds > 0));
			Assert.Equal(2f, ogv.durationSeconds, 2);
			Assert.Equal(32, ogv.width);
			Assert.Equal(2f, mp4.durationSeconds, 2);
			Assert.Equal(50, mp4.durationFrames);
			Assert.Equal(64, mp4.width);
			// The AVPro player reports its position; a MovieTexture gives none, so the OGV's time stays 0.
			Assert.True(TestProgram.Frames(() => mp4.timeSeconds > 0.1f && mp4.timeFrames > 2));
			Assert.True(ogv.isPlaying);
			Assert.Equal(0f, ogv.timeSeconds);
			document.Close();
		}
	}
}
