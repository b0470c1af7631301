/*
 * Moves its parent around a circle of the given radius, centred on the parent's local origin, in a
 * plane chosen at random at construction. The position depends only on simulation time and
 * rotationPeriod, so it repeats once every period.
 */
namespace Explorer.Animation
{
	using System;

	using UnityEngine;

	using Explorer.Objects;
	using Common.Xml;

	using EcmaScript;

	public class OrbitAroundParent : AnimationSource
	{
		#region Variables
		// Seconds per full rotation
		[ExposedMember]
		public float rotationPeriod;
		[ExposedMember]
		public float rotationSpeed
		{
			// A period of 5 gives a speed of 72. Setting the speed to zero stores an infinite
			// period, which freezes the body at v2 times radius.
			get { return 360f / rotationPeriod; }
			set
			{
				if(value != 0f)
				{
					rotationPeriod = 360f / value;
				}
				else
				{
					rotationPeriod = float.PositiveInfinity;
				}
			}
		}
		[ExposedMember]
		public float rotation;

		// Control plane for random orbit start point
		private Vector3d v1 = Vector3d.up;
		private Vector3d v2 = Vector3d.forward;

		// Orbit radius
		[ExposedMember]
		public float radius = 0.005f;
		#endregion

		public OrbitAroundParent(SystemObject parentBody) : base(parentBody)
		{
			rotationPeriod = 5f;

			this.v1 = (Vector3d)UnityEngine.Random.onUnitSphere;
			this.v2 = (Vector3d)UnityEngine.Random.onUnitSphere;
			// v2 becomes a unit vector perpendicular to v1, so the path is a circle.
			this.v2 = Vector3d.Cross(this.v1, this.v2).normalized;
		}

		public static OrbitAroundParent Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			if(parentSystemObject != null)
			{
				OrbitAroundParent OrAr = new OrbitAroundParent(parentSystemObject);
				OrAr.Parse(rootElem);
				return OrAr;
			}
			
			return null;
		}

		#region Animationsource implementation
		public override void Parse(XmlElement rootElem)
		{
			if(rootElem != null)
			{
				rotationSpeed = XmlParser.ParseFloatAttribute("rotationSpeed", rootElem, this.rotationSpeed);
				// rotationPeriod is read after rotationSpeed, so when both attributes are present
				// the period wins.
				rotationPeriod = XmlParser.ParseFloatAttribute("rotationPeriod", rootElem, this.rotationPeriod);
				radius = XmlParser.ParseFloatAttribute("radius", rootElem, this.radius);

				base.Parse(rootElem);
			}
		}

		public override void Update()
		{
			if(parent == null) throw new System.ApplicationException("Animation source lost parent!");
		}

		public override void LateUpdate()
		{
			double timeRotation = TimeManager.Get().time / rotationPeriod;
			// Only the fractional turn is kept: at time 12 with period 5, timeRotation is 2.4 and
			// rotation is 0.8π.
			rotation = 2f * Mathf.PI * (float)(timeRotation - Math.Floor(timeRotation));

			float sine = Mathf.Sin(rotation);
			float cosine = Mathf.Cos(rotation);

			parent.localPosition = (this.v1 * sine + this.v2 * cosine) * this.radius;
		}
		#endregion
	}
}
