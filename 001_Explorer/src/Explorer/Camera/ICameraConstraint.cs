using UnityEngine;

namespace Explorer.Camera
{
	/// <summary>
	/// A rule a camera's pose must pass; a camera that fails is pushed out along escape.
	/// </summary>
	public interface ICameraConstraint
	{
		bool isActive { get; }

		/// <summary>
		/// True when the pose is allowed.
		/// </summary>
		bool Check(Vector3d position, Quaternion orientation);

		/// <summary>
		/// The direction to leave in, as found by the last failing check.
		/// </summary>
		Vector3d escape { get; }
	}
}
