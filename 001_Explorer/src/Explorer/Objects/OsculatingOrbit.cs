using System;
using Explorer.Animation;

namespace Explorer.Objects
{
	/// <summary>
	/// The two-body conic through a body's present position and velocity relative to the body it
	/// orbits (kilometres, kilometres per second, mass in kilograms). The conic lies in the plane
	/// of periapsisDirection and its perpendicular in the direction of motion; radial vectors are
	/// from the focus.
	/// </summary>
	public class OsculatingOrbit
	{
		/// <summary>
		/// The gravitational constant in km^3 / (kg s^2).
		/// </summary>
		public const double G = 6.674e-20;

		/// <summary>
		/// Eccentricities closer than this to 0 count as circular, to 1 as parabolic.
		/// </summary>
		private const double TOLERANCE = 1e-6;

		/// <summary>
		/// With a Keplerian source, its ellipse is drawn and its eccentricity is kept.
		/// </summary>
		public KeplerianOrbit keplerianOrbit;
		public bool isKeplerian = false;

		public double eccentricity;
		public double semiMajorAxis;
		/// <summary>
		/// The semi-latus rectum, h^2 / mu.
		/// </summary>
		public double semiLatusRectum;
		public double mu;

		public Vector3d periapsisDirection = Vector3d.right;
		/// <summary>
		/// In the orbital plane, a quarter turn from periapsis in the direction of motion.
		/// </summary>
		public Vector3d perpendicularDirection = Vector3d.forward;

		/// <summary>
		/// Where the body is now on an ellipse: its eccentric anomaly (radians).
		/// </summary>
		public double theta;

		private bool _isValid = false;

		public bool isValid { get { return this._isValid; } }
		public bool isCircular { get { return this._isValid && this.eccentricity < TOLERANCE; } }
		public bool isElliptical { get { return this._isValid && this.eccentricity >= TOLERANCE && this.eccentricity < 1.0 - TOLERANCE; } }
		public bool isParabolic { get { return this._isValid && Math.Abs(this.eccentricity - 1.0) <= TOLERANCE; } }
		public bool isHyperbolic { get { return this._isValid && this.eccentricity > 1.0 + TOLERANCE; } }

		/// <summary>
		/// Works out the conic from a relative position and velocity and the mass of the body
		/// orbited. Invalid for a zero position, zero angular momentum or no mass.
		/// </summary>
		public void UpdateFromStateVector(Vector3d position, Vector3d velocity, double parentMass)
		{
			this.mu = G * parentMass;
			double r = position.magnitude;
			Vector3d h = Vector3d.Cross(position, velocity);
			double hMagnitude = h.magnitude;

			this._isValid = r > 0.0 && hMagnitude > 0.0 && this.mu > 0.0;
			if (!this._isValid)
			{
				return;
			}

			Vector3d eccentricityVector = Vector3d.Cross(velocity, h) / this.mu - position / r;
			if (!(this.isKeplerian && this.keplerianOrbit != null))
			{
				this.eccentricity = eccentricityVector.magnitude;
			}

			this.semiLatusRectum = hMagnitude * hMagnitude / this.mu;
			double energy = velocity.sqrMagnitude / 2.0 - this.mu / r;
			this.semiMajorAxis = (energy != 0.0) ? -this.mu / (2.0 * energy) : double.PositiveInfinity;

			Vector3d hHat = h / hMagnitude;
			double e = eccentricityVector.magnitude;
			this.periapsisDirection = (e > TOLERANCE) ? eccentricityVector / e : position / r;
			this.perpendicularDirection = Vector3d.Cross(hHat, this.periapsisDirection).normalized;

			if (this.isKeplerian && this.keplerianOrbit != null)
			{
				this.theta = this.keplerianOrbit.eccentricAnomaly;
			}
			else if (e > TOLERANCE && e < 1.0)
			{
				double cosE = (1.0 - r / this.semiMajorAxis) / e;
				double sinE = Vector3d.Dot(position, velocity) / (e * Math.Sqrt(this.mu * this.semiMajorAxis));
				this.theta = Math.Atan2(sinE, cosE);
			}
			else
			{
				// Circular: the angle from the periapsis direction, which is the present position.
				this.theta = Math.Atan2(Vector3d.Dot(position, this.perpendicularDirection), Vector3d.Dot(position, this.periapsisDirection));
			}

			this._isValid = !double.IsNaN(this.eccentricity) && !double.IsNaN(this.theta);
		}

		/// <summary>
		/// The point of the ellipse at eccentric anomaly angle, from the focus.
		/// </summary>
		public Vector3d EllipticalRadialVectorFromGeometricAngle(double angle)
		{
			double a = this.semiMajorAxis;
			double b = a * Math.Sqrt(Math.Max(0.0, 1.0 - this.eccentricity * this.eccentricity));
			return this.periapsisDirection * (a * (Math.Cos(angle) - this.eccentricity)) + this.perpendicularDirection * (b * Math.Sin(angle));
		}

		/// <summary>
		/// The point of the Keplerian source's ellipse at eccentric anomaly angle, from the focus.
		/// </summary>
		public Vector3d EllipticalRadialVectorFromKeplerianOrbit(KeplerianOrbit orbit, double angle)
		{
			return orbit.CalculatePositionAtAngle(angle);
		}

		/// <summary>
		/// The point of the parabola at angle, the true anomaly plus a half turn (so 0 and a full
		/// turn are the far ends and a half turn is periapsis), from the focus.
		/// </summary>
		public Vector3d ParabolicRadialVectorFromGeometricAngle(double angle)
		{
			return this.ConicRadialVector(1.0, angle);
		}

		/// <summary>
		/// The point of the hyperbola at angle, the true anomaly plus a half turn (the branch runs
		/// between acos(1/e) and a full turn less that), from the focus.
		/// </summary>
		public Vector3d HyperbolicRadialVectorFromGeometricAngle(double angle)
		{
			return this.ConicRadialVector(this.eccentricity, angle);
		}

		private Vector3d ConicRadialVector(double e, double angle)
		{
			double trueAnomaly = angle - Math.PI;
			double r = this.semiLatusRectum / (1.0 + e * Math.Cos(trueAnomaly));
			return (this.periapsisDirection * Math.Cos(trueAnomaly) + this.perpendicularDirection * Math.Sin(trueAnomaly)) * r;
		}
	}
}
