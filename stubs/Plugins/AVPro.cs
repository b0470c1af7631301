// Stand-in for the AVPro Windows Media movie-player plugin: AVProManager, AVProWindowsMediaMovie /
// AVProMovie (the component), AVProWindowsMedia (the player) and AVProWindowsMediaPlugin. The player
// reads the movie's length, frame count and picture size from an MP4/MOV (ISO boxes) or AVI header,
// reports ready once that is read, and advances its position on the game clock while playing.
// Nothing is decoded: the output texture is a blank texture of the picture size.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

public class AVProManager : MonoBehaviour
{
	public static AVProManager Instance { get; private set; }

	void Awake() {
		Instance = this;
	}
}

public static class AVProWindowsMediaPlugin
{
	static readonly Dictionary<int, AVProWindowsMedia> players = new Dictionary<int, AVProWindowsMedia>();
	static int nextHandle = 1;

	internal static int Register(AVProWindowsMedia player) {
		lock (players) { players[nextHandle] = player; return nextHandle++; }
	}

	public static void SetLooping(int handle, bool loop) {
		AVProWindowsMedia player;
		lock (players) players.TryGetValue(handle, out player);
		if (player != null) player.Loop = loop;
	}
}

public class AVProWindowsMedia
{
	readonly object gate = new object();
	bool ready;
	float durationSeconds;
	uint durationFrames;
	int pictureWidth, pictureHeight;
	float position;
	bool playing;

	public string Filename { get; private set; }
	public int Handle { get; private set; }
	public float PlaybackRate { get; set; } = 1f;
	public bool Loop { get; set; }
	public Texture2D OutputTexture { get; private set; }

	/// <summary>Starts reading the movie's header in the background; false when the name is empty.</summary>
	public bool StartVideo(string filename) {
		if (string.IsNullOrEmpty(filename)) return false;
		Filename = filename;
		Handle = AVProWindowsMediaPlugin.Register(this);
		Task.Run(() => ReadHeader());
		return true;
	}

	void ReadHeader() {
		byte[] data;
		try {
			if (Filename.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || Filename.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) {
				using (HttpClient client = new HttpClient()) data = client.GetByteArrayAsync(Filename).Result;
			} else {
				string path = Filename.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(new Uri(Filename).LocalPath) : Filename;
				data = File.ReadAllBytes(path);
			}
		} catch (Exception e) {
			Debug.LogError("AVProWindowsMedia: cannot open " + Filename + ": " + e.Message);
			return;
		}
		MovieHeader header = MovieHeader.Read(data);
		if (header == null) {
			Debug.LogError("AVProWindowsMedia: unsupported movie " + Filename);
			return;
		}
		lock (gate) {
			durationSeconds = header.seconds;
			durationFrames = header.frames;
			pictureWidth = header.width;
			pictureHeight = header.height;
			ready = true;
		}
	}

	public float DurationSeconds { get { lock (gate) return ready ? durationSeconds : 0f; } }
	public uint DurationFrames { get { lock (gate) return ready ? durationFrames : 0u; } }
	public float FrameRate { get { lock (gate) return durationSeconds > 0f ? durationFrames / durationSeconds : 0f; } }

	public float PositionSeconds {
		get { return position; }
		set { position = Mathf.Clamp(value, 0f, DurationSeconds); }
	}
	public uint PositionFrames {
		get { return (uint)Mathf.Min(Mathf.Floor(position * FrameRate), DurationFrames); }
		set { PositionSeconds = FrameRate > 0f ? value / FrameRate : 0f; }
	}

	public void Play() { if (DurationSeconds > 0f) playing = true; }
	public void Pause() { playing = false; }

	/// <summary>Advances the position by the frame's time at the playback rate; wraps when looping, else stops at the end.</summary>
	public void Update(float deltaTime) {
		float duration = DurationSeconds;
		if (duration <= 0f) return;
		// This texture is made only once the header is read and never receives a decoded frame,
		// unlike the plugin, whose player fills its output texture with the video's frames.
		if (OutputTexture == null) OutputTexture = new Texture2D(Math.Max(1, pictureWidth), Math.Max(1, pictureHeight), TextureFormat.RGBA32, false);
		if (!playing) return;
		float next = position + deltaTime * PlaybackRate;
		if (Loop) {
			position = Mathf.Repeat(next, duration);
		} else if (next >= duration) {
			position = duration;
			playing = false;
		} else {
			position = Mathf.Max(0f, next);
		}
	}

	/// <summary>Length, frame count and picture size from an ISO media (MP4/M4V/MOV) or AVI file.</summary>
	class MovieHeader
	{
		public float seconds;
		public uint frames;
		public int width, height;

		public static MovieHeader Read(byte[] d) {
			if (d.Length >= 12 && Ascii(d, 0, 4) == "RIFF" && Ascii(d, 8, 4) == "AVI ") {
				for (int p = 12; p + 64 <= d.Length; p++) {
					if (Ascii(d, p, 4) != "avih") continue;
					uint microSecondsPerFrame = BitConverter.ToUInt32(d, p + 8);
					MovieHeader h = new MovieHeader();
					h.frames = BitConverter.ToUInt32(d, p + 24);
					h.width = BitConverter.ToInt32(d, p + 40);
					h.height = BitConverter.ToInt32(d, p + 44);
					h.seconds = h.frames * microSecondsPerFrame / 1000000f;
					return h;
				}
				return null;
			}
			MovieHeader movie = null;
			ReadBoxes(d, 0, d.Length, ref movie, null);
			return movie;
		}

		class Track { public bool video; public uint timescale; public ulong duration; public uint samples; public int width, height; }

		static void ReadBoxes(byte[] d, int start, int end, ref MovieHeader movie, Track track) {
			for (int p = start; p + 8 <= end; ) {
				long size = BigEndian(d, p, 4);
				string type = Ascii(d, p + 4, 4);
				int header = 8;
				if (size == 1 && p + 16 <= end) { size = BigEndian(d, p + 8, 8); header = 16; }
				else if (size == 0) size = end - p;
				if (size < header || p + size > end) return;
				int body = p + header, stop = (int)(p + size);
				switch (type) {
					case "moov": case "mdia": case "minf": case "stbl":
						ReadBoxes(d, body, stop, ref movie, track);
						break;
					case "trak": {
						Track t = new Track();
						ReadBoxes(d, body, stop, ref movie, t);
						if (t.video && t.timescale > 0) {
							if (movie == null) movie = new MovieHeader();
							movie.seconds = (float)t.duration / t.timescale;
							movie.frames = t.samples;
							movie.width = t.width;
							movie.height = t.height;
						}
						break;
					}
					case "mvhd":
						if (movie == null) {
							bool wide = d[body] == 1;
							uint scale = (uint)BigEndian(d, body + (wide ? 20 : 12), 4);
							ulong length = (ulong)BigEndian(d, body + (wide ? 24 : 16), wide ? 8 : 4);
							if (scale > 0) movie = new MovieHeader { seconds = (float)length / scale };
						}
						break;
					case "tkhd":
						if (track != null) {
							track.width = (int)(BigEndian(d, stop - 8, 4) >> 16);
							track.height = (int)(BigEndian(d, stop - 4, 4) >> 16);
						}
						break;
					case "mdhd":
						if (track != null) {
							bool wide = d[body] == 1;
							track.timescale = (uint)BigEndian(d, body + (wide ? 20 : 12), 4);
							track.duration = (ulong)BigEndian(d, body + (wide ? 24 : 16), wide ? 8 : 4);
						}
						break;
					case "hdlr":
						if (track != null) track.video = Ascii(d, body + 8, 4) == "vide";
						break;
					case "stts":
						if (track != null) {
							uint entries = (uint)BigEndian(d, body + 4, 4);
							for (uint i = 0; i < entries && body + 16 + i * 8 <= stop; i++) track.samples += (uint)BigEndian(d, body + 8 + (int)i * 8, 4);
						}
						break;
				}
				p = stop;
			}
		}

		static string Ascii(byte[] d, int at, int count) {
			return at >= 0 && at + count <= d.Length ? System.Text.Encoding.ASCII.GetString(d, at, count) : string.Empty;
		}
		static long BigEndian(byte[] d, int at, int count) {
			long v = 0;
			for (int i = 0; i < count && at + i < d.Length; i++) v = (v << 8) | d[at + i];
			return v;
		}
	}
}

/// <summary>The movie component: the file to play and how, its player once loaded, and the player's output texture.</summary>
public class AVProWindowsMediaMovie : MonoBehaviour
{
	public enum ColourFormat { RGBA32, YCbCr_HD }

	public string _filename = string.Empty;
	public bool _loop;
	public float _volume = 1f;
	public bool _playOnStart = true;
	public bool _loadOnStart = true;
	public ColourFormat _colourFormat = ColourFormat.YCbCr_HD;

	protected AVProWindowsMedia _moviePlayer;

	public AVProWindowsMedia MovieInstance { get { return _moviePlayer; } }

	public Texture OutputTexture { get { return _moviePlayer != null ? _moviePlayer.OutputTexture : null; } }

	public void SetFile(string folder, string filename) {
		_filename = Path.Combine(folder, filename);
	}

	/// <summary>Opens the file in a new player; false when no file is set.</summary>
	public bool LoadMovie() {
		AVProWindowsMedia player = new AVProWindowsMedia();
		if (!player.StartVideo(_filename)) return false;
		player.Loop = _loop;
		_moviePlayer = player;
		return true;
	}

	void Start() {
		if (_loadOnStart && _moviePlayer == null && LoadMovie() && _playOnStart) _moviePlayer.Play();
	}

	void Update() {
		if (_moviePlayer != null) _moviePlayer.Update(Time.deltaTime);
	}
}

public class AVProMovie : AVProWindowsMediaMovie
{
}
