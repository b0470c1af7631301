// Stand-in for the Unity engine: GUISkin, an asset the project loads and keeps; it holds nothing.
namespace UnityEngine
{
	public partial class GUISkin : Object
	{
	}
}
