// Stand-in for the Unity engine: textures, fonts, text assets and Resources.Load. Textures hold their
// pixels; nothing is drawn.
using System;
using System.IO;
using StbImageSharp;

namespace UnityEngine
{
	/// <summary>
	/// Textures keep their pixels in memory. Apply, UnloadAsset and the constructor's format and
	/// mipmap arguments do nothing here, whereas in Unity Apply uploads pixel changes to the GPU
	/// and UnloadAsset frees the asset.
	/// </summary>
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12 }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum FilterMode { Bilinear = 1 }

	public partial class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public TextureWrapMode wrapMode { get; set; }
		public FilterMode filterMode { get; set; }
	}

	public partial class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
			this.width = width; this.height = height;
			pixels = new Color[Math.Max(0, width * height)];
		}

		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
		public Color GetPixel(int x, int y) {
			if (width == 0 || height == 0) return Color.clear;
			// Out-of-range coordinates are always clamped here, whatever wrapMode is set to; Unity
			// repeats them when the wrap mode is Repeat.
			x = Mathf.Clamp(x, 0, width - 1); y = Mathf.Clamp(y, 0, height - 1);
			return pixels[y * width + x];
		}
		public void Apply() { }
		public bool Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; return true; }

		/// <summary>Decodes PNG or JPEG data into the texture, which takes the image's size. Bottom row first, as Unity keeps it.</summary>
		public bool LoadImage(byte[] data) {
			ImageResult image;
			try { image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			width = image.Width; height = image.Height;
			pixels = new Color[width * height];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++) {
					int i = ((height - 1 - y) * width + x) * 4;
					pixels[y * width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
				}
			return true;
		}
	}

	public partial class RenderTexture : Texture { }

	public partial class Font : Object { }

	public partial class TextAsset : Object
	{
		public TextAsset(byte[] bytes) { this.bytes = bytes; }
		public byte[] bytes { get; private set; }
	}

	/// <summary>
	/// Loads from the project's Resources folder (001_Explorer/Resources, found from the working or the
	/// program's folder upward): images as Texture2D, fonts as Font, anything else as TextAsset.
	/// </summary>
	public static partial class Resources
	{
		static string rootFolder;
		static string root {
			get {
				if (rootFolder == null) rootFolder = FindRoot(Directory.GetCurrentDirectory()) ?? FindRoot(AppContext.BaseDirectory);
				return rootFolder;
			}
		}
		static string FindRoot(string from) {
			for (DirectoryInfo d = new DirectoryInfo(from); d != null; d = d.Parent) {
				string candidate = Path.Combine(d.FullName, "001_Explorer", "Resources");
				if (Directory.Exists(candidate)) return candidate;
			}
			return null;
		}

		public static Object Load(string path) {
			if (root == null) return null;
			string dir = Path.Combine(root, Path.GetDirectoryName(path) ?? "");
			if (!Directory.Exists(dir)) return null;
			foreach (string file in Directory.GetFiles(dir, Path.GetFileName(path) + ".*")) {
				string ext = Path.GetExtension(file).ToLowerInvariant();
				byte[] data = File.ReadAllBytes(file);
				Object result;
				if (ext == ".png" || ext == ".jpg" || ext == ".jpeg") {
					Texture2D t = new Texture2D(2, 2);
					t.LoadImage(data);
					result = t;
				} else if (ext == ".ttf" || ext == ".otf" || ext == ".fontsettings") {
					result = new Font();
				} else {
					result = new TextAsset(data);
				}
				result.name = Path.GetFileName(path);
				return result;
			}
			return null;
		}
		public static void UnloadAsset(Object asset) { }
		public static AsyncOperation UnloadUnusedAssets() { GC.Collect(); return new AsyncOperation(); }
	}

	public partial class AsyncOperation : YieldInstruction { }
}
