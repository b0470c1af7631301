using System;

namespace Ranger
{
	/// <summary>
	/// A rotation quaternion of doubles; w is the scalar part.
	/// </summary>
	public struct Quaternion
	{
		public double x;
		public double y;
		public double z;
		public double w;

		public Quaternion(double x, double y, double z, double w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public Double4 ToDouble4()
		{
			return new Double4(x, y, z, w);
		}

		/// <summary>
		/// Spherical blend from a (t = 0) to b (t = 1) along the shorter arc, at constant angular
		/// speed. Nearly equal rotations blend linearly and are renormalised.
		/// </summary>
		public static Quaternion SlerpWillPerone(Quaternion a, Quaternion b, double t)
		{
			double cos = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
			if (cos < 0)
			{
				// q and -q are the same rotation; flipping b takes the shorter way round.
				cos = -cos;
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			}

			double wa, wb;
			if (cos > 0.9995)
			{
				wa = 1 - t;
				wb = t;
			}
			else
			{
				double angle = Math.Acos(cos);
				double sin = Math.Sin(angle);
				wa = Math.Sin((1 - t) * angle) / sin;
				wb = Math.Sin(t * angle) / sin;
			}

			Quaternion q = new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w);
			double length = Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
		}
	}
}
