// Stand-in for the Unity engine: GUIUtility (the control holding the mouse).
namespace UnityEngine
{
	public static partial class GUIUtility
	{
		/// <summary>The control that holds the mouse; 0 when none. The stand-in's controls never take it.</summary>
		public static int hotControl;
	}
}
