using Explorer.Objects;

namespace Explorer.Camera
{
	/// <summary>
	/// A camera state that looks at an object.
	/// </summary>
	public interface IHasCameraLookTarget
	{
		SystemObject target { get; }
	}
}
