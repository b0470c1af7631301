namespace Ranger
{
	/// <summary>
	/// Rotation helpers in the manner of the SPICE toolkit.
	/// </summary>
	public static class cspice
	{
		/// <summary>
		/// The rotation matrix of a unit quaternion given as (x, y, z, w), w the scalar part. For a
		/// quaternion (sin(a/2) * axis, cos(a/2)) the matrix turns a column vector by the angle a
		/// about the axis, counter-clockwise looking down the axis.
		/// </summary>
		public static void q2m_rn(Double4 q, out Matrix3x3 m)
		{
			double x = q.x, y = q.y, z = q.z, w = q.w;
			m = new Matrix3x3();
			m[0, 0] = 1 - 2 * (y * y + z * z);
			m[0, 1] = 2 * (x * y - w * z);
			m[0, 2] = 2 * (x * z + w * y);
			m[1, 0] = 2 * (x * y + w * z);
			m[1, 1] = 1 - 2 * (x * x + z * z);
			m[1, 2] = 2 * (y * z - w * x);
			m[2, 0] = 2 * (x * z - w * y);
			m[2, 1] = 2 * (y * z + w * x);
			m[2, 2] = 1 - 2 * (x * x + y * y);
		}
	}
}
