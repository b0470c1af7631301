namespace Explorer.Camera
{
	public static class DoubleUtil
	{
		/// <summary>
		/// a at t = 0, b at t = 1, and on along the line outside that range.
		/// </summary>
		public static double Lerp(double a, double b, double t)
		{
			return a + (b - a) * t;
		}

		/// <summary>
		/// Smoothstep: eases in and out over 0..1 (0 and 1 stay put, 0.5 stays 0.5).
		/// </summary>
		public static double Ease(this double t)
		{
			return t * t * (3.0 - 2.0 * t);
		}
	}
}
