// Stand-in for the Unity engine: media. MovieTexture (Ogg Theora, read from its headers), AudioClip
// (length read from WAV, Ogg Vorbis or MPEG-1 Layer III data), AudioSource (plays a clip on the game
// clock), AssetBundle (a zip archive of named assets) and WWW.movie / audioClip / assetBundle. Nothing
// is decoded or heard; playback positions follow Time.time. Texture.GetNativeTexturePtr gives a handle.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public partial class Texture
	{
		/// <summary>The texture's handle for native code: its instance id (there is no graphics device).</summary>
		public IntPtr GetNativeTexturePtr() { return new IntPtr(GetInstanceID()); }
	}

	/// <summary>What the pages of an Ogg stream tell: the Theora picture and frame count, the Vorbis length.</summary>
	internal class OggInfo
	{
		public bool hasTheora;
		public int width, height;
		public double framesPerSecond;
		public long frames;
		public bool hasVorbis;
		public int sampleRate;
		public long samples;

		public static OggInfo Read(byte[] data) {
			OggInfo info = new OggInfo();
			var kinds = new Dictionary<int, string>();
			var shifts = new Dictionary<int, int>();
			int pos = 0;
			while (pos + 27 <= data.Length) {
				if (data[pos] != 'O' || data[pos + 1] != 'g' || data[pos + 2] != 'g' || data[pos + 3] != 'S') { pos++; continue; }
				long granule = BitConverter.ToInt64(data, pos + 6);
				int serial = BitConverter.ToInt32(data, pos + 14);
				int segments = data[pos + 26];
				if (pos + 27 + segments > data.Length) break;
				int bodyLength = 0;
				for (int i = 0; i < segments; i++) bodyLength += data[pos + 27 + i];
				int body = pos + 27 + segments;
				if (body + bodyLength > data.Length) break;
				bool beginning = (data[pos + 5] & 2) != 0;
				if (beginning && bodyLength >= 42 && data[body] == 0x80 && Ascii(data, body + 1, 6) == "theora") {
					kinds[serial] = "theora";
					info.hasTheora = true;
					info.width = (data[body + 14] << 16) | (data[body + 15] << 8) | data[body + 16];
					info.height = (data[body + 17] << 16) | (data[body + 18] << 8) | data[body + 19];
					long numerator = BigEndian(data, body + 22, 4), denominator = BigEndian(data, body + 26, 4);
					info.framesPerSecond = denominator != 0 ? (double)numerator / denominator : 0;
					shifts[serial] = (((data[body + 40] << 8) | data[body + 41]) >> 5) & 31;
				} else if (beginning && bodyLength >= 16 && data[body] == 0x01 && Ascii(data, body + 1, 6) == "vorbis") {
					kinds[serial] = "vorbis";
					info.hasVorbis = true;
					info.sampleRate = BitConverter.ToInt32(data, body + 12);
				} else if (granule != -1 && kinds.ContainsKey(serial)) {
					if (kinds[serial] == "theora") {
						int shift = shifts[serial];
						info.frames = (granule >> shift) + (granule & ((1L << shift) - 1));
					} else {
						info.samples = granule;
					}
				}
				pos = body + bodyLength;
			}
			return info;
		}

		static string Ascii(byte[] data, int at, int count) {
			return at + count <= data.Length ? System.Text.Encoding.ASCII.GetString(data, at, count) : string.Empty;
		}
		static long BigEndian(byte[] data, int at, int count) {
			long v = 0;
			for (int i = 0; i < count; i++) v = (v << 8) | data[at + i];
			return v;
		}
	}

	public partial class AudioClip : Object
	{
		public float length { get; private set; }

		public AudioClip(string name, float length) { this.name = name; this.length = length; }

		static readonly int[] mp3Kbps = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 0 };

		/// <summary>A clip of the data's length when the data is WAV, Ogg Vorbis or MPEG-1 Layer III; null otherwise.</summary>
		internal static AudioClip FromBytes(byte[] data, string name) {
			if (data.Length >= 12 && System.Text.Encoding.ASCII.GetString(data, 0, 4) == "RIFF" && System.Text.Encoding.ASCII.GetString(data, 8, 4) == "WAVE") {
				int byteRate = 0;
				for (int pos = 12; pos + 8 <= data.Length; ) {
					string id = System.Text.Encoding.ASCII.GetString(data, pos, 4);
					int size = BitConverter.ToInt32(data, pos + 4);
					if (id == "fmt " && pos + 20 <= data.Length) byteRate = BitConverter.ToInt32(data, pos + 16);
					if (id == "data" && byteRate > 0) return new AudioClip(name, (float)Math.Min(size, data.Length - pos - 8) / byteRate);
					pos += 8 + size + (size & 1);
				}
				return null;
			}
			if (data.Length >= 4 && System.Text.Encoding.ASCII.GetString(data, 0, 4) == "OggS") {
				OggInfo ogg = OggInfo.Read(data);
				if (ogg.hasVorbis && ogg.sampleRate > 0) return new AudioClip(name, (float)ogg.samples / ogg.sampleRate);
				return null;
			}
			int start = 0;
			if (data.Length >= 10 && data[0] == 'I' && data[1] == 'D' && data[2] == '3')
				start = 10 + ((data[6] & 127) << 21 | (data[7] & 127) << 14 | (data[8] & 127) << 7 | (data[9] & 127));
			for (int pos = start; pos + 4 <= data.Length; pos++) {
				// MPEG-1 Layer III frame sync: 11 set bits, version bits 11, layer bits 01.
				if (data[pos] == 0xFF && (data[pos + 1] & 0xFE) == 0xFA) {
					int kbps = mp3Kbps[data[pos + 2] >> 4];
					if (kbps > 0) return new AudioClip(name, (data.Length - pos) * 8f / (kbps * 1000f));
				}
			}
			return null;
		}
	}

	/// <summary>A playback position on the game clock: it runs from where it was started, and loops or stops at the end.</summary>
	internal class ClockPlayback
	{
		float offset;
		float startedAt;
		public bool playing;

		float Elapsed() { return offset + (Time.time - startedAt); }

		public bool IsPlaying(float length, bool loop) {
			if (playing && !loop && Elapsed() >= length) { offset = length; playing = false; }
			return playing;
		}

		public float Position(float length, bool loop) {
			if (!IsPlaying(length, loop)) return offset;
			float t = Elapsed();
			return loop && length > 0f ? Mathf.Repeat(t, length) : Mathf.Min(t, length);
		}

		public void Seek(float position) { offset = position; startedAt = Time.time; }

		/// <summary>Runs from the held position, or from the start once the end was reached.</summary>
		public void Play(float length) {
			if (!playing && offset >= length) offset = 0f;
			startedAt = Time.time;
			playing = true;
		}
		public void Pause(float length, bool loop) {
			if (!playing) return;
			offset = Position(length, loop);
			playing = false;
		}
		public void Stop() { playing = false; offset = 0f; }
	}

	/// <summary>Plays its clip on the game clock: time runs from where it was started, loops or stops at the clip's end.</summary>
	public partial class AudioSource : Behaviour
	{
		AudioClip clipValue;
		readonly ClockPlayback playback = new ClockPlayback();

		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;

		public AudioClip clip {
			get { return clipValue; }
			set { clipValue = value; playback.Stop(); }
		}

		public bool isPlaying { get { return clipValue != null && playback.IsPlaying(clipValue.length, loop); } }

		public float time {
			get { return clipValue == null ? 0f : playback.Position(clipValue.length, loop); }
			set { playback.Seek(clipValue != null ? Mathf.Clamp(value, 0f, clipValue.length) : 0f); }
		}

		public void Play() { if (clipValue != null) playback.Play(clipValue.length); }
		public void Pause() { if (clipValue != null) playback.Pause(clipValue.length, loop); }
		public void Stop() { playback.Stop(); }
	}

	/// <summary>An Ogg Theora movie: picture size, duration and sound from its headers; it plays on the game clock.</summary>
	public partial class MovieTexture : Texture
	{
		readonly float durationValue;
		readonly bool ready;
		readonly ClockPlayback playback = new ClockPlayback();

		public bool loop { get; set; }
		public AudioClip audioClip { get; private set; }

		internal MovieTexture(byte[] data, string name) {
			this.name = name;
			OggInfo ogg = OggInfo.Read(data);
			if (ogg.hasTheora && ogg.framesPerSecond > 0) {
				ready = true;
				width = ogg.width;
				height = ogg.height;
				durationValue = (float)(ogg.frames / ogg.framesPerSecond);
			}
			if (ogg.hasVorbis && ogg.sampleRate > 0) audioClip = new AudioClip(name, (float)ogg.samples / ogg.sampleRate);
		}

		public bool isReadyToPlay { get { return ready; } }
		public float duration { get { return ready ? durationValue : -1f; } }

		/// <summary>False once a movie that does not loop has reached its end.</summary>
		public bool isPlaying { get { return playback.IsPlaying(durationValue, loop); } }

		/// <summary>Does nothing while the movie plays already.</summary>
		public void Play() { if (ready && !playback.playing) playback.Play(durationValue); }
		public void Pause() { playback.Pause(durationValue, loop); }
		public void Stop() { playback.Stop(); }
	}

	/// <summary>A zip archive of assets: each entry is named by its path, found with or without its extension.</summary>
	public partial class AssetBundle : Object
	{
		ZipArchive archive;

		internal static AssetBundle FromBytes(byte[] data) {
			try {
				return new AssetBundle { archive = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read) };
			} catch (InvalidDataException) {
				return null;
			}
		}

		ZipArchiveEntry Find(string name) {
			if (archive == null) return null;
			foreach (ZipArchiveEntry e in archive.Entries) {
				string path = e.FullName;
				string bare = Path.Combine(Path.GetDirectoryName(path) ?? "", Path.GetFileNameWithoutExtension(path)).Replace('\\', '/');
				if (path == name || bare == name || Path.GetFileNameWithoutExtension(path) == name) return e;
			}
			return null;
		}

		public bool Contains(string name) { return Find(name) != null; }

		/// <summary>Images load as Texture2D, anything else as TextAsset; null when the bundle has no such asset.</summary>
		public Object Load(string name) {
			ZipArchiveEntry e = Find(name);
			if (e == null) return null;
			byte[] data;
			using (Stream s = e.Open()) using (MemoryStream m = new MemoryStream()) { s.CopyTo(m); data = m.ToArray(); }
			string ext = Path.GetExtension(e.FullName).ToLowerInvariant();
			Object result;
			if (ext == ".png" || ext == ".jpg" || ext == ".jpeg") {
				Texture2D t = new Texture2D(2, 2);
				t.LoadImage(data);
				result = t;
			} else {
				result = new TextAsset(data);
			}
			result.name = name;
			return result;
		}
		public Object Load(string name, Type type) {
			Object o = Load(name);
			return o != null && type.IsInstanceOfType(o) ? o : null;
		}

		public void Unload(bool unloadAllLoadedObjects) {
			if (archive != null) archive.Dispose();
			archive = null;
		}
	}

	public partial class WWW
	{
		MovieTexture movieValue;
		AudioClip audioClipValue;
		AssetBundle assetBundleValue;

		/// <summary>The downloaded Ogg movie; it never becomes ready to play when the data holds no Theora stream.</summary>
		public MovieTexture movie {
			get {
				if (movieValue == null && isDone) movieValue = new MovieTexture(bytes, Path.GetFileNameWithoutExtension(url));
				return movieValue ?? new MovieTexture(new byte[0], Path.GetFileNameWithoutExtension(url));
			}
		}
		public AudioClip audioClip {
			get {
				if (audioClipValue == null && isDone) audioClipValue = AudioClip.FromBytes(bytes, Path.GetFileNameWithoutExtension(url));
				return audioClipValue;
			}
		}
		public AssetBundle assetBundle {
			get {
				if (assetBundleValue == null && isDone) assetBundleValue = AssetBundle.FromBytes(bytes);
				return assetBundleValue;
			}
		}
	}
}
