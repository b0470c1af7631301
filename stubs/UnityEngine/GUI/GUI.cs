// Stand-in for the Unity engine: the GUI controls the project calls. Each returns what Unity's
// would for the current event, draws nothing, and is recorded (GUIEvents.lastFrame).
namespace UnityEngine
{
	public static partial class GUI
	{
		public delegate void WindowFunction(int id);

		public static Color color = Color.white;

		public static GUISkin skin = new GUISkin();

		/// <summary>Tooltip of the control under the mouse in the current event; empty when none.</summary>
		public static string tooltip = string.Empty;

		public static void Label(Rect position, GUIContent content)
		{
			GUIEvents.Record("Label", position, content);
		}

		public static void Label(Rect position, GUIContent content, GUIStyle style)
		{
			Label(position, content);
		}

		public static void Label(Rect position, string text)
		{
			Label(position, new GUIContent(text));
		}

		public static void DrawTexture(Rect position, Texture image)
		{
			GUIEvents.Record("Texture", position, new GUIContent(image == null ? string.Empty : image.name));
		}

		public static void BeginGroup(Rect position)
		{
			BeginGroup(position, GUIContent.none);
		}

		public static void BeginGroup(Rect position, GUIStyle style)
		{
			BeginGroup(position, GUIContent.none);
		}

		public static void BeginGroup(Rect position, GUIContent content, GUIStyle style)
		{
			BeginGroup(position, content);
		}

		/// <summary>Controls up to EndGroup take their rects relative to this group's corner.</summary>
		public static void BeginGroup(Rect position, GUIContent content)
		{
			GUIEvents.Record("Group", position, content);
			GUILayoutState.PushOrigin(position);
		}

		public static void EndGroup()
		{
			GUILayoutState.PopOrigin();
		}

		/// <summary>No drag events reach the stand-in, so windows stay where they are.</summary>
		public static void DragWindow()
		{
		}
	}
}
