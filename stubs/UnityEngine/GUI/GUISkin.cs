// Stand-in for the Unity engine: GUISkin, an asset the project loads and keeps; it holds the label
// style (GUI.skin.label, the style of a label drawn without one).
namespace UnityEngine
{
	public partial class GUISkin : Object
	{
		public GUIStyle label = new GUIStyle();
	}
}
