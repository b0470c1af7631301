namespace Explorer.Animation
{
	using System;
	using Explorer.Objects;

	using Common.Xml;
	using Common.Time;

	using EcmaScript;

	/// <summary>
	/// Places the parent on an ellipse around its focus from Keplerian elements; positions are
	/// relative to the focus, in the parent's local space.
	/// </summary>
	public class KeplerianOrbit : AnimationSource
	{
		#region Variables
		[ExposedMember]
		public double period;
		[ExposedMember]
		public double trueAnomaly;
		[ExposedMember]
		public double eccentricAnomaly;
		[ExposedMember]
		public double semiMajorAxis;
		[ExposedMember]
		public double semiMinorAxis;
		[ExposedMember]
		public double apoapsisDistance;
		[ExposedMember]
		public double periapsisDistance;
		[ExposedMember]
		public double inclination;
		[ExposedMember]
		public double rightAscension;
		[ExposedMember]
		public double eccentricity;
		[ExposedMember]
		public double argumentOfPeriapsis;
		[ExposedMember]
		public double meanMotion;
		[ExposedMember]
		public double meanAnomalyOffset;
		[ExposedMember]
		public double timeReference;

		[ExposedMember]
		public Vector3d periapsisDirection;
		/// <summary>
		/// Seconds added to the clock for objects whose id contains "Compare", so they trail or
		/// lead the same orbit.
		/// </summary>
		public double compareOffsetTime;
		[ExposedMember]
		public Vector3d semiLatusRectumDirection;

		[ExposedMember]
		public bool updateKeplerianOrbit = true;

		public Vector3d shortest = Vector3d.zero;
		public Vector3d longest = Vector3d.zero;

		public int direction;

		public Vector3d prevPos = Vector3d.zero;
		public Vector3d nextPos = Vector3d.zero;
		#endregion

		public KeplerianOrbit(SystemObject parentBody, double time, double semiMajorAxis, double apoapsisDistance, double periapsisDistance, double inclination, double rightAscension, double eccentricity, double argumentOfPeriapsis, double meanAnomalyOffset, double meanMotion, double period, double compareOffsetTime) : base(parentBody)
		{
			this.meanMotion = meanMotion;
			this.meanAnomalyOffset = meanAnomalyOffset;
			this.timeReference = time;
			this.period = period;

			this.apoapsisDistance = apoapsisDistance;
			this.periapsisDistance = periapsisDistance;
			this.inclination = inclination;
			this.rightAscension = rightAscension;
			this.eccentricity = eccentricity;
			this.argumentOfPeriapsis = argumentOfPeriapsis;
			this.semiMajorAxis = semiMajorAxis;


			this.compareOffsetTime = compareOffsetTime;

			// Objects whose id contains "Compare" get no orbit directions here; they are built on
			// the first Update instead.
			if(parent.id.Contains("Compare") == false)
			{
				GenerateOrbit();
			}

		}

		//Builds the orbit's periapsis and semi-latus rectum directions from the Keplerian elements
		public void GenerateOrbit()
		{
			double i = inclination;                      // inclination
			// The quarter-turn offset rotates the node angle into the world's axis convention
			// before it is used.
			double node = rightAscension + Math.PI / 2;    // longitude of the ascending node, offset by a quarter turn
			double periapsisArgument = argumentOfPeriapsis;  // angle from ascending node to periapsis

			// b = a * sqrt(1 - e^2); for a = 10 and e = 0.6 this gives 8. Only meaningful for e
			// below 1.
			semiMinorAxis = semiMajorAxis * Math.Sqrt(1d - (eccentricity * eccentricity));

			Vector3d vernalEquinox = Vector3d.right;
			Vector3d yworld = Vector3d.up;

			Vector3d hHat = Vector3d.Cross(vernalEquinox, yworld).normalized;

			Vector3d r2 = (vernalEquinox * Math.Cos(node) + hHat * Math.Sin(node)).normalized;
			Vector3d r2Bottom = Vector3d.Cross(r2, yworld).normalized;

			Vector3d rHat = (r2Bottom * Math.Cos(i) + yworld * Math.Sin(i)).normalized;

			Vector3d HHat = Vector3d.Cross(rHat, r2).normalized;	// orbital plane normal
			// The negative rHat term sets the sense of the periapsis angle within the orbital
			// plane.
			periapsisDirection = (r2 * Math.Cos(periapsisArgument) + -rHat * Math.Sin(periapsisArgument)).normalized;					// direction toward periapsis from the focus

			semiLatusRectumDirection = Vector3d.Cross(periapsisDirection, HHat).normalized;
		}

		public static KeplerianOrbit Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			// Epoch is read as a Julian date and converted to J2000 seconds so it matches the
			// clock in Update.
			double time = TimeUtil.JulianDateToJ2000(XmlParser.ParseDoubleAttribute("tJD", rootElem, 0d));
			double eccentricity = XmlParser.ParseDoubleAttribute("e", rootElem, 0d);
			// AU are converted to kilometers; 1 AU is 1.49598e8 km.
			double a = XmlParser.ParseDoubleAttribute("aAU", rootElem, 0d) * 1.49598e+08;//semi-major axis
			double Q = XmlParser.ParseDoubleAttribute("QAU", rootElem, 0d) * 1.49598e+08;//apoapsis distance
			double q = XmlParser.ParseDoubleAttribute("qAU", rootElem, 0d) * 1.49598e+08;//periapsis distance
			double i = XmlParser.ParseDoubleAttribute("iDeg", rootElem, 0d) * Math.PI / 180d;//inclination
			double rightAscension = XmlParser.ParseDoubleAttribute("nodeDeg", rootElem, 0d) * Math.PI / 180d;//node deg
			double argumentOfPeriapsis = XmlParser.ParseDoubleAttribute("periDeg", rootElem, 0d) * Math.PI / 180d;//argument of periapsis
			double meanAnomalyOffset = XmlParser.ParseDoubleAttribute("MOffsetDeg", rootElem, 0d) * Math.PI / 180d;//mean anomaly offset
			// Degrees per day become radians per second: 1 deg/day is about 2.02e-7 rad/s.
			double meanMotion = XmlParser.ParseDoubleAttribute("nDegDay", rootElem, 0d) * Math.PI / 180d / 86400d;//mean motion
			// Period defaults to 10 days, stored in seconds.
			double period = XmlParser.ParseDoubleAttribute("period", rootElem, 10d) * 86400d;
			double compareOffsetTime = XmlParser.ParseDoubleAttribute("compareOffsetTime", rootElem, 0d);

			if(parentSystemObject != null)
			{
				KeplerianOrbit KO = new KeplerianOrbit(parentSystemObject, time, a, Q, q, i, rightAscension, eccentricity, argumentOfPeriapsis, meanAnomalyOffset, meanMotion, period, compareOffsetTime);
				KO.Parse(rootElem);
				return KO;
			}

			return null;
		}

		#region AnimationSource implementation
		public override void Parse(XmlElement rootElem)
		{
			if(rootElem != null)
			{
				base.Parse(rootElem);
			}
		}

		public override void Update()
		{
			if(updateKeplerianOrbit == false) return;

			if(parent == null) throw new ApplicationException("Animation source lost parent!");

			double time = TimeManager.Get().time;
			// Directions are rebuilt every frame so script changes to the exposed elements take
			// effect.
			GenerateOrbit();

			// Neighbouring positions are taken before the compare offset is added, so they follow
			// the unshifted clock.
			prevPos = CalculatePositionAtTime(time - 1d);
			nextPos = CalculatePositionAtTime(time + 1d);

			if(parent.id.Contains("Compare"))
			{
				time += compareOffsetTime;
			}

			// Velocity is the one-second displacement, not a derivative; the later position comes
			// first, so the anomaly fields are left at the current time.
			parent.localVelocity = CalculatePositionAtTime(time + 1d);
			parent.localPosition = CalculatePositionAtTime(time);
			parent.localVelocity -= parent.localPosition;
		}

		[ExposedFunction]
		public double CalculateCompareOffsetTime(double distnace)
		{
			double estimatedTime = 0d;
			double currentTime = TimeManager.Get().time;

			// Steps forward in one-second increments until the chord to the current position
			// reaches the given distance, for at most one turn of the mean anomaly; a distance
			// larger than the orbit's widest chord returns about one period. Zero or negative
			// returns 0.
			if(distnace > 0d)
			{
				while((CalculatePositionAtTime(currentTime) - CalculatePositionAtTime(currentTime + estimatedTime)).magnitude < distnace && meanMotion * estimatedTime * 60d < 2d * Math.PI)
				{
					estimatedTime += 1d;
				}
			}

			return estimatedTime;
		}

		public override void LateUpdate()
		{
			//no rotation animation
		}
		#endregion

		#region Orbit Calculations
		[ExposedFunction]
		public Vector3d CalculatePositionAtTime(double time, bool timeFrame = false)
		{
			double finalTime = time;

			if(timeFrame == false)
			{
				finalTime -= timeReference;
			}

			// Elapsed time is multiplied by 60 before it reaches the mean motion, which scales the
			// orbital speed.
			finalTime *= 60d;

			double meanAnomaly = meanMotion * finalTime + meanAnomalyOffset;
			// The mean anomaly is the Newton starting guess; the loop stops once a step is under
			// 1e-5 rad. Convergence slows as e approaches 1.
			eccentricAnomaly = meanAnomaly;

			double ecc_delta = 10000000d;
			while(Math.Abs(ecc_delta) > 0.00001d)
			{
				//Newton-Raphson algorithm for solving eccentric anomaly E as a function of t
				//Orbital Mechanics for Engineering Students by Howard D. Curtis
				//Solving equation Eqn 3.9, x_i+1 = x_i - f(x)/f'(x)
				//f(x) is E - e*sin(E) - M
				//f'(x) is 1 - e*cos(E)
				//M is derived from (mean motion * time)

				double f = eccentricAnomaly - eccentricity * Math.Sin(eccentricAnomaly) - meanAnomaly;
				double df = 1d - eccentricity * Math.Cos(eccentricAnomaly);
				ecc_delta = -(f / df);
				eccentricAnomaly = eccentricAnomaly + ecc_delta;
			}

			//true anomaly from eccentric anomaly
			double trueAnomalyCosRaised = (Math.Cos(eccentricAnomaly) - eccentricity) / (1d - eccentricity * Math.Cos(eccentricAnomaly));
			double trueAnomalySinRaised = Math.Sqrt(1d - eccentricity * eccentricity) * Math.Sin(eccentricAnomaly) / (1d - eccentricity * Math.Cos(eccentricAnomaly));
			// Atan2 keeps the quadrant, so the anomaly covers the full circle.
			trueAnomaly = Math.Atan2(trueAnomalySinRaised, trueAnomalyCosRaised);

			//offset from the ellipse center to the focus, then position on the ellipse
			Vector3d pos = periapsisDirection * (-semiMajorAxis * eccentricity) + periapsisDirection * semiMajorAxis * Math.Cos(eccentricAnomaly) +
							semiLatusRectumDirection * semiMinorAxis * Math.Sin(eccentricAnomaly);					// position of object relative to the focus

			return pos;
		}

		/// <summary>
		/// Takes an eccentric anomaly, not a true anomaly, and ignores time.
		/// </summary>
		public Vector3d CalculatePositionAtAngle(double angle)
		{
			//offset from the ellipse center to the focus, then position on the ellipse
			Vector3d pos = periapsisDirection * (-semiMajorAxis * eccentricity) + periapsisDirection * semiMajorAxis * Math.Cos(angle) +
							semiLatusRectumDirection * semiMinorAxis * Math.Sin(angle);					// position of object relative to the focus

			return pos;
		}
		#endregion
	}
}
