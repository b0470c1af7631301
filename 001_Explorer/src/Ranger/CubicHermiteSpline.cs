namespace Ranger
{
	public static class CubicHermiteSpline
	{
		/// <summary>
		/// The cubic through p0 (t = 0) and p1 (t = 1) with tangents m0 and m1 at those ends,
		/// tangents given per unit of t.
		/// </summary>
		public static Double3 StaticInterpolate(Double3 p0, Double3 m0, Double3 p1, Double3 m1, double t)
		{
			double t2 = t * t;
			double t3 = t2 * t;
			double h00 = 2 * t3 - 3 * t2 + 1;
			double h10 = t3 - 2 * t2 + t;
			double h01 = -2 * t3 + 3 * t2;
			double h11 = t3 - t2;
			return p0 * h00 + m0 * h10 + p1 * h01 + m1 * h11;
		}
	}
}
