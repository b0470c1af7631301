// Stand-in for the Unity engine: the screen-space text and texture components (GUIText,
// GUITexture). They hold their values; nothing is drawn.
namespace UnityEngine
{
	public partial class GUIElement : Behaviour
	{
	}

	public partial class GUIText : GUIElement
	{
		private Material _material;

		public string text = string.Empty;
		public Font font;
		public int fontSize;

		/// <summary>The material the text draws with, made on first use.</summary>
		public Material material
		{
			get { if (_material == null) _material = new Material(Shader.Find("GUI/Text Shader")); return _material; }
			set { _material = value; }
		}
	}

	public partial class GUITexture : GUIElement
	{
		public Texture texture;
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		/// <summary>Pixel offsets of the image from its transform's viewport point.</summary>
		public Rect pixelInset;
	}
}
