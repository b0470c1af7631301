// Stand-in for the Unity engine: how OnGUI is driven. The player loop asks for each frame's
// events, opens each one with Begin, calls every behaviour's OnGUI, and closes it with End.
// The host reads what the frame drew and presses controls by their text.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public static partial class GUIEvents
	{
		/// <summary>One control drawn during a frame's Repaint: its kind, screen rect and text.</summary>
		public struct DrawnControl
		{
			public string kind;
			public Rect rect;
			public string text;

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "{0} \"{1}\" at ({2}, {3}, {4}, {5})",
					kind, text, rect.x, rect.y, rect.width, rect.height);
			}
		}

		private static readonly List<string> pendingPresses = new List<string>();
		private static readonly Queue<string> framePresses = new Queue<string>();
		private static string activePress;
		private static EventType openedType;

		private static List<DrawnControl> recording = new List<DrawnControl>();
		private static List<DrawnControl> drawn = new List<DrawnControl>();

		/// <summary>What the last finished frame drew, in drawing order.</summary>
		public static IReadOnlyList<DrawnControl> lastFrame { get { return drawn; } }

		/// <summary>
		/// Presses the control with this text: during the next frame's input event the first
		/// button with that text returns true (once), as a mouse-up on it would in Unity. A press
		/// that meets no such button is lost, like a click on empty space.
		/// </summary>
		public static void Press(string text)
		{
			pendingPresses.Add(text);
		}

		/// <summary>The events of this frame, in order: Layout, one MouseUp per press, Repaint.</summary>
		public static List<EventType> PendingFrameEvents()
		{
			List<EventType> events = new List<EventType>();
			events.Add(EventType.Layout);
			framePresses.Clear();
			foreach (string text in pendingPresses)
			{
				framePresses.Enqueue(text);
				events.Add(EventType.MouseUp);
			}
			pendingPresses.Clear();
			events.Add(EventType.Repaint);
			return events;
		}

		/// <summary>Makes an event of this type Event.current, for the OnGUI calls that follow.</summary>
		public static void Begin(EventType type)
		{
			openedType = type;
			Event evt = new Event();
			evt.type = type;
			evt.mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
			activePress = null;
			if (type == EventType.MouseUp && framePresses.Count > 0)
			{
				activePress = framePresses.Dequeue();
				evt.button = 0;
				foreach (DrawnControl control in drawn)
				{
					if (control.kind == "Button" && control.text == activePress)
					{
						evt.mousePosition = control.rect.center;
						break;
					}
				}
			}
			if (type == EventType.Repaint)
				recording = new List<DrawnControl>();
			GUI.tooltip = string.Empty;
			GUILayoutState.Reset();
			Event.current = evt;
		}

		/// <summary>Closes the event opened by Begin; after a Repaint its drawing becomes lastFrame.</summary>
		public static void End()
		{
			if (openedType == EventType.Repaint)
				drawn = recording;
			activePress = null;
			Event.current = null;
		}

		/// <summary>True, once, when the current event presses the control with this text.</summary>
		internal static bool TakePress(string text)
		{
			Event evt = Event.current;
			if (evt == null || evt.type != EventType.MouseUp || activePress == null || activePress != text)
				return false;
			activePress = null;
			evt.Use();
			return true;
		}

		/// <summary>Records a control during Repaint and sets the tooltip of the one under the mouse.</summary>
		internal static void Record(string kind, Rect localRect, GUIContent content)
		{
			Event evt = Event.current;
			if (evt == null)
				return;
			Rect rect = localRect;
			Vector2 origin = GUILayoutState.origin;
			rect.x += origin.x;
			rect.y += origin.y;
			if (content != null && !string.IsNullOrEmpty(content.tooltip) && rect.Contains(evt.mousePosition))
				GUI.tooltip = content.tooltip;
			if (evt.type != EventType.Repaint)
				return;
			DrawnControl control = new DrawnControl();
			control.kind = kind;
			control.rect = rect;
			control.text = content == null ? string.Empty : (content.text ?? string.Empty);
			recording.Add(control);
		}
	}
}
