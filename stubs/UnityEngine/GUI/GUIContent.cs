// Stand-in for the Unity engine: GUIContent, the text, image and tooltip a control shows.
namespace UnityEngine
{
	public partial class GUIContent
	{
		public string text = string.Empty;
		public Texture image;
		public string tooltip = string.Empty;

		internal static GUIContent none { get { return new GUIContent(); } }

		public GUIContent() { }
		public GUIContent(string text)
		{
			this.text = text;
		}
	}
}
