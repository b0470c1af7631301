// Stand-in for the Unity engine: the GUI event (Event.current) and its types.
namespace UnityEngine
{
	/// <summary>The event kinds the project and the stand-in's controls look at; values as Unity numbers them.</summary>
	public enum EventType
	{
		MouseUp = 1,
		Repaint = 7,
		Layout = 8,
		Used = 12,
	}

	/// <summary>
	/// The event being handled by OnGUI. Set by the player loop through GUIEvents.Begin; null outside
	/// OnGUI, as in Unity.
	/// </summary>
	public partial class Event
	{
		public static Event current { get; set; }

		public EventType type;
		/// <summary>Mouse position in GUI coordinates (origin top left, y down).</summary>
		public Vector2 mousePosition;
		public int button;
		public bool control;

		/// <summary>Marks the event as handled: later controls see type Used.</summary>
		public void Use()
		{
			type = EventType.Used;
		}
	}
}
