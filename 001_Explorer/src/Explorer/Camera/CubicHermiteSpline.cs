using Ranger;

namespace Explorer.Camera
{
	/// <summary>
	/// The cubic from pointA (t = 0) to pointB (t = 1) with zero end tangents, so the motion
	/// starts and ends at rest.
	/// </summary>
	public class CubicHermiteSpline
	{
		public Vector3d pointA = Vector3d.zero;
		public Vector3d pointB = Vector3d.zero;

		public Vector3d Interpolate(double t)
		{
			Double3 rest = new Double3(0, 0, 0);
			Double3 p = Ranger.CubicHermiteSpline.StaticInterpolate(new Double3(pointA.x, pointA.y, pointA.z), rest, new Double3(pointB.x, pointB.y, pointB.z), rest, t);
			return new Vector3d(p.x, p.y, p.z);
		}
	}
}
