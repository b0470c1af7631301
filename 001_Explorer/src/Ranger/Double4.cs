using System;
using System.Globalization;

namespace Ranger
{
	/// <summary>
	/// Four doubles; as a quaternion, x, y and z are the vector part and w the scalar part.
	/// </summary>
	public struct Double4
	{
		public double x;
		public double y;
		public double z;
		public double w;

		public Double4(double x, double y, double z, double w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public Quaternion ToQuaternion()
		{
			return new Quaternion(x, y, z, w);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2}, {3})", x, y, z, w);
		}
	}
}
