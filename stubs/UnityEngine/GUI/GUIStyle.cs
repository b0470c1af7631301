// Stand-in for the Unity engine: GUIStyle and its states and enums. Sizes follow a plain rule:
// every character is half the font size wide and a line is 1.25 font sizes high (size 0 = 12).
using System;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	/// <summary>
	/// CalcSize and CalcHeight measure text without any font: the font field, alignment, clipping,
	/// contentOffset and stretch settings play no part in these sizes, unlike Unity, which measures
	/// the glyphs of the style's font.
	/// </summary>
	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8,
	}

	public enum ImagePosition
	{
		ImageLeft = 0,
		ImageAbove = 1,
		ImageOnly = 2,
		TextOnly = 3,
	}

	public enum TextClipping
	{
		Overflow = 0,
		Clip = 1,
	}

	public partial class GUIStyleState
	{
		public Texture2D background;
		public Color textColor = Color.black;
	}

	public partial class GUIStyle
	{
		private static GUIStyle _none;
		public static GUIStyle none { get { if (_none == null) { _none = new GUIStyle(); _none.name = "none"; } return _none; } }

		public string name = string.Empty;

		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState hover = new GUIStyleState();
		public GUIStyleState active = new GUIStyleState();
		public GUIStyleState focused = new GUIStyleState();
		public GUIStyleState onNormal = new GUIStyleState();
		public GUIStyleState onHover = new GUIStyleState();
		public GUIStyleState onActive = new GUIStyleState();
		public GUIStyleState onFocused = new GUIStyleState();

		public RectOffset border = new RectOffset();
		public RectOffset overflow = new RectOffset();
		public RectOffset margin = new RectOffset();
		public RectOffset padding = new RectOffset();

		public Font font;
		public int fontSize;
		public bool richText;
		public TextAnchor alignment = TextAnchor.UpperLeft;
		public ImagePosition imagePosition = ImagePosition.ImageLeft;
		public bool wordWrap;
		public TextClipping clipping = TextClipping.Overflow;
		public Vector2 contentOffset;
		public float fixedWidth;
		public float fixedHeight;
		public bool stretchWidth = true;
		public bool stretchHeight;

		private float charWidth { get { return (fontSize > 0 ? fontSize : 12) * 0.5f; } }
		private float lineHeight { get { return (fontSize > 0 ? fontSize : 12) * 1.25f; } }

		private static readonly Regex richTag = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>");

		private string[] Lines(GUIContent content)
		{
			string text = content == null || content.text == null ? string.Empty : content.text;
			if (richText)
				text = richTag.Replace(text, string.Empty);
			return text.Split('\n');
		}

		private bool ShowsText(GUIContent content)
		{
			return imagePosition != ImagePosition.ImageOnly && content != null && !string.IsNullOrEmpty(content.text);
		}

		private bool ShowsImage(GUIContent content)
		{
			return imagePosition != ImagePosition.TextOnly && content != null && content.image != null;
		}

		/// <summary>Size of the content unwrapped, plus padding; fixedWidth/fixedHeight win when set.</summary>
		public Vector2 CalcSize(GUIContent content)
		{
			float w = 0, h = 0;
			if (ShowsText(content))
			{
				string[] lines = Lines(content);
				int longest = 0;
				foreach (string line in lines)
					longest = Math.Max(longest, line.Length);
				w = longest * charWidth;
				h = lines.Length * lineHeight;
			}
			if (ShowsImage(content))
				AddImage(content.image, ref w, ref h);
			Vector2 size = new Vector2(w + padding.horizontal, h + padding.vertical);
			if (fixedWidth > 0) size.x = fixedWidth;
			if (fixedHeight > 0) size.y = fixedHeight;
			return size;
		}

		/// <summary>Height of the content at the given width (lines wrap at words when wordWrap is on).</summary>
		public float CalcHeight(GUIContent content, float width)
		{
			if (fixedHeight > 0)
				return fixedHeight;
			float w = 0, h = 0;
			if (ShowsText(content))
			{
				float textWidth = width - padding.horizontal;
				if (ShowsImage(content) && imagePosition == ImagePosition.ImageLeft)
					textWidth -= content.image.width;
				int perLine = Math.Max(1, (int)(textWidth / charWidth));
				int count = 0;
				foreach (string line in Lines(content))
					count += wordWrap ? WrappedLineCount(line, perLine) : 1;
				h = count * lineHeight;
			}
			if (ShowsImage(content))
				AddImage(content.image, ref w, ref h);
			return h + padding.vertical;
		}

		private void AddImage(Texture image, ref float w, ref float h)
		{
			if (imagePosition == ImagePosition.ImageAbove)
			{
				w = Math.Max(w, image.width);
				h += image.height;
			}
			else
			{
				w += image.width;
				h = Math.Max(h, image.height);
			}
		}

		private static int WrappedLineCount(string line, int perLine)
		{
			int lines = 1, used = 0;
			foreach (string word in line.Split(' '))
			{
				int need = used == 0 ? word.Length : used + 1 + word.Length;
				if (need <= perLine || used == 0)
				{
					used = need;
					while (used > perLine) { lines++; used -= perLine; }
				}
				else
				{
					lines++;
					used = word.Length;
					while (used > perLine) { lines++; used -= perLine; }
				}
			}
			return lines;
		}
	}
}
