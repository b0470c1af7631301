/*
 * Three doubles with component-wise addition, subtraction and scaling, each returning a new value.
 * Lerp builds on them, so t = 2 from (0, 0, 0) to (1, 2, 3) gives (2, 4, 6). ToString uses the
 * invariant culture, so decimals print with a dot.
 */
using System;
using System.Globalization;

namespace Ranger
{
	public struct Double3
	{
		public double x;
		public double y;
		public double z;

		public Double3(double x, double y, double z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		/// <summary>
		/// a + (b - a) * t, not clamped.
		/// </summary>
		public static Double3 Lerp(Double3 a, Double3 b, double t)
		{
			return a + (b - a) * t;
		}

		public static Double3 operator +(Double3 a, Double3 b)
		{
			return new Double3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Double3 operator -(Double3 a, Double3 b)
		{
			return new Double3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Double3 operator *(Double3 a, double d)
		{
			return new Double3(a.x * d, a.y * d, a.z * d);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", x, y, z);
		}
	}
}
