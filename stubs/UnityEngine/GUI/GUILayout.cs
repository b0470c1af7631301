// Stand-in for the Unity engine: the GUILayout calls the project makes (placed as
// GUILayoutState describes), and the option type they take.
namespace UnityEngine
{
	public sealed partial class GUILayoutOption
	{
	}

	public static partial class GUILayout
	{
		/// <summary>A button's size and spacing: its text plus padding, apart by its margin.</summary>
		private static readonly GUIStyle button = new GUIStyle { padding = new RectOffset(6, 6, 3, 3), margin = new RectOffset(4, 4, 4, 4) };

		/// <summary>Content inside a window starts below its title bar.</summary>
		private static readonly Vector2 windowContent = new Vector2(8, 20);

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			GUIContent content = new GUIContent(text);
			Rect rect = GUILayoutState.Place(button.CalcSize(content), button.margin);
			GUIEvents.Record("Button", rect, content);
			return GUIEvents.TakePress(text);
		}

		public static void BeginHorizontal(params GUILayoutOption[] options)
		{
			GUILayoutState.BeginGroup(true);
		}

		public static void EndHorizontal()
		{
			GUILayoutState.EndGroup();
		}

		public static void FlexibleSpace()
		{
		}

		/// <summary>Calls the window function with its controls inside the window; returns the rect unchanged.</summary>
		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
		{
			GUIEvents.Record("Window", screenRect, new GUIContent(text));
			GUILayoutState.PushOrigin(screenRect);
			GUILayoutState.BeginArea(windowContent);
			try
			{
				func(id);
			}
			finally
			{
				GUILayoutState.EndArea();
				GUILayoutState.PopOrigin();
			}
			return screenRect;
		}
	}
}
