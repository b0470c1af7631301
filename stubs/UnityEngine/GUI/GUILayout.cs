// Stand-in for the Unity engine: the GUILayout calls the project makes (placed as
// GUILayoutState describes), and the option type they take.
namespace UnityEngine
{
	public sealed partial class GUILayoutOption
	{
	}

	public static partial class GUILayout
	{
		private static GUIStyle _button;
		private static GUIStyle button
		{
			get
			{
				if (_button == null)
				{
					_button = new GUIStyle();
					_button.name = "button";
					_button.padding = new RectOffset(6, 6, 3, 3);
					_button.margin = new RectOffset(4, 4, 4, 4);
					_button.alignment = TextAnchor.MiddleCenter;
				}
				return _button;
			}
		}

		/// <summary>Content inside a window starts below its title bar.</summary>
		private static readonly RectOffset windowPadding = new RectOffset(8, 8, 20, 8);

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
			GUILayoutState.BeginArea(new Vector2(windowPadding.left, windowPadding.top));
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
