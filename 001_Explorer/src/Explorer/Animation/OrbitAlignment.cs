/*
 * Points its parent along its local velocity each frame, with up along the cross product of local
 * position and velocity, which is normal to the plane of motion. KeplerianOrbit's Update is one
 * source that sets both values.
 */
namespace Explorer.Animation
{
	using System;

	using UnityEngine;

	using Common.Xml;
	using Common.Time;
	using Explorer.Objects;

	using EcmaScript;

	public class OrbitAlignment : AnimationSource
	{
		#region Variables
		#endregion

		public OrbitAlignment(SystemObject parentBody) : base(parentBody)
		{
		}

		public static OrbitAlignment Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			if(parentSystemObject != null)
			{
				OrbitAlignment OrAl = new OrbitAlignment(parentSystemObject);
				OrAl.Parse(rootElem);
				return OrAl;
			}

			return null;
		}

		#region Animationsource implementation
		public override void Update()
		{
			if(parent == null) throw new ApplicationException("Animation source lost parent!");
		}

		public override void LateUpdate()
		{
			// A missing grandparent, zero velocity or zero position falls back to identity.
			// LookRotation needs a nonzero forward, and a zero position would make the up vector
			// vanish.
			if(parent.parent != null && parent.localVelocity != Vector3d.zero && parent.localPosition != Vector3d.zero)
			{
				parent.transform.rotation = Quaternion.LookRotation((Vector3)parent.localVelocity, Vector3.Cross((Vector3)parent.localPosition, (Vector3)parent.localVelocity));
			}
			else
			{
				parent.transform.rotation = Quaternion.identity;
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				if(disposing)
				{
				}
			}
			
			base.Dispose(disposing);
		}
		#endregion
	}
}
