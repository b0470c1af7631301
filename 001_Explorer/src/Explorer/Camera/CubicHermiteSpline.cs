namespace Explorer.Camera
{
	/// <summary>
	/// The cubic from pointA (t = 0) to pointB (t = 1) with the given end tangents (zero by
	/// default, so the motion starts and ends at rest).
	/// </summary>
	public class CubicHermiteSpline
	{
		public Vector3d pointA = Vector3d.zero;
		public Vector3d pointB = Vector3d.zero;
		public Vector3d tangentA = Vector3d.zero;
		public Vector3d tangentB = Vector3d.zero;

		public Vector3d Interpolate(double t)
		{
			double t2 = t * t;
			double t3 = t2 * t;
			double h00 = 2.0 * t3 - 3.0 * t2 + 1.0;
			double h10 = t3 - 2.0 * t2 + t;
			double h01 = -2.0 * t3 + 3.0 * t2;
			double h11 = t3 - t2;
			return pointA * h00 + tangentA * h10 + pointB * h01 + tangentB * h11;
		}
	}
}
