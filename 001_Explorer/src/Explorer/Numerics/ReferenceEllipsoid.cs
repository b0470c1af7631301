using System;

namespace Explorer.Numerics
{
	/// <summary>
	/// The oblate spheroid a body's surface is measured on: an equatorial and a polar radius, in
	/// the body's local frame with y towards the north pole.
	/// </summary>
	public class ReferenceEllipsoid
	{
		public double equatorialRadius;
		public double polarRadius;

		public ReferenceEllipsoid(double equatorialRadius, double polarRadius)
		{
			this.equatorialRadius = equatorialRadius;
			this.polarRadius = polarRadius;
		}

		/// <summary>
		/// Planetocentric latitude and longitude (radians, in x and y) and an altitude above the
		/// surface (in z) to the local vector from the centre. Latitude 0, longitude 0 lies on +x,
		/// longitude 90 degrees east on +z, the north pole on +y.
		/// </summary>
		public Vector3d CentricLatLonAltToCentricVector(Vector3d latLonAlt)
		{
			double lat = latLonAlt.x;
			double lon = latLonAlt.y;
			double cosLat = Math.Cos(lat);
			Vector3d direction = new Vector3d(cosLat * Math.Cos(lon), Math.Sin(lat), cosLat * Math.Sin(lon));

			// The surface radius along a centric direction: (cos²/a² + sin²/b²)^-1/2.
			double a = equatorialRadius;
			double b = polarRadius;
			double sinLat = Math.Sin(lat);
			double surfaceRadius = 1.0 / Math.Sqrt((cosLat * cosLat) / (a * a) + (sinLat * sinLat) / (b * b));

			return direction * (surfaceRadius + latLonAlt.z);
		}
	}
}
