// Stand-in for the Unity engine: the font members the interface uses (glyph metrics and the
// texture-rebuild callback). No glyphs are rasterized; a glyph's box follows the same plain rule
// as GUIStyle's sizes: half the font size wide, letters rise 0.625 font sizes above the baseline
// and g, j, p, q, y drop 0.25 font sizes below it.
namespace UnityEngine
{
	/// <summary>One glyph's box; vert is in pixels with y up from the baseline and a negative height, as in Unity.</summary>
	public partial struct CharacterInfo
	{
		public Rect vert;
	}

	public partial class Font
	{
		public delegate void FontTextureRebuildCallback();

		/// <summary>Unity calls it when the font texture is rebuilt; the stand-in has no texture, so never.</summary>
		public FontTextureRebuildCallback textureRebuildCallback;

		/// <summary>Nothing to rasterize: every character is always available.</summary>
		public void RequestCharactersInTexture(string characters, int size)
		{
		}

		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
		{
			float s = size > 0 ? size : 12;
			float top = s * 0.625f;
			float bottom = "gjpqy".IndexOf(ch) >= 0 ? -s * 0.25f : 0f;
			info = new CharacterInfo { vert = new Rect(0f, top, s * 0.5f, bottom - top) };
			return true;
		}
	}
}
