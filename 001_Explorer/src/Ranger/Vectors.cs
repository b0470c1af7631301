using System.Globalization;

namespace Ranger
{
	/// <summary>
	/// Two doubles, as the meta database stores double-precision 2D values.
	/// </summary>
	public struct Vector2
	{
		public double x;
		public double y;

		public Vector2(double x, double y)
		{
			this.x = x;
			this.y = y;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0}, {1})", x, y);
		}
	}

	/// <summary>
	/// Three doubles, a position in the precise world.
	/// </summary>
	public struct Vector3
	{
		public double x;
		public double y;
		public double z;

		public Vector3(double x, double y, double z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		/// <summary>
		/// Drops w, as when a matrix column holds a translation.
		/// </summary>
		public static explicit operator Vector3(Double4 v)
		{
			return new Vector3(v.x, v.y, v.z);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", x, y, z);
		}
	}

	/// <summary>
	/// A rotation as four doubles (x, y, z, w), w the scalar part, as the meta database stores it.
	/// </summary>
	public struct RotationQuaternion
	{
		public double x;
		public double y;
		public double z;
		public double w;

		public RotationQuaternion(double x, double y, double z, double w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2}, {3})", x, y, z, w);
		}
	}
}
