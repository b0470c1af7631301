/*
 * Aims its parent at a target object while letting it turn about one axis only, given in the
 * grandparent's space. The child's own forward and axis-aligned vectors set alignRotation, which
 * is recomputed whenever either changes. LateUpdate looks the target up by id until it is found.
 * It then builds a rotation whose forward is the target direction flattened onto the plane
 * perpendicular to the axis and whose up is the axis. Finally, it applies alignRotation so the
 * child's chosen vectors take those roles.
 */
namespace Explorer.Animation
{
	using System;

	using UnityEngine;

	using Explorer.Objects;
	using Common.Xml;

	using EcmaScript;

	public class OneDegreeFreedomLook : AnimationSource
	{
		#region Variables
		private WeakSystemObject _lookTarget;

		[ExposedMember]
		public Quaternion nonPointingRotation = Quaternion.identity;

		private string lookTargetId = string.Empty;

		//Rotation axis, in the parent's space
		private Vector3 _axisVector = Vector3.up;
		//Z axis for child
		private Vector3 _forwardVector = Vector3.forward;
		//Y axis for child
		private Vector3 _axisAlignedVector = Vector3.up;

		//Maps the child's forward and axis-aligned vectors onto the pointing rotation
		private Quaternion alignRotation = Quaternion.identity;
		#endregion

		public OneDegreeFreedomLook(SystemObject parentBody, string lookTargetName) : base(parentBody)
		{
			this.lookTargetId = lookTargetName;

			// With the defaults, forward (0,0,1) and up (0,1,0), LookRotation gives identity, so
			// alignRotation is identity and the child's own z and y axes are the ones aimed.
			this.alignRotation = Quaternion.Inverse(Quaternion.LookRotation(this._forwardVector, this._axisAlignedVector));
		}

		[ExposedMember]
		public SystemObject lookTarget { get { return this._lookTarget; } }
		
		[ExposedMember]
		public Vector3 axisVector
		{
			get
			{
				return this._axisVector;
			}
			set
			{
				this._axisVector = value;
			}
		}

		[ExposedMember]
		public Vector3 forwardVector
		{
			get
			{
				return this._forwardVector;
			}
			set
			{
				this._forwardVector = value;

				this.alignRotation = Quaternion.Inverse(Quaternion.LookRotation(this._forwardVector, this._axisAlignedVector));
			}
		}

		[ExposedMember]
		public Vector3 axisAlignedVector
		{
			get
			{
				return this._axisAlignedVector;
			}
			set
			{
				this._axisAlignedVector = value;

				// Parse sets this after forwardVector, so the final alignRotation uses both parsed
				// values.
				this.alignRotation = Quaternion.Inverse(Quaternion.LookRotation(this._forwardVector, this._axisAlignedVector));
			}
		}

		public static OneDegreeFreedomLook Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			string lookTargetId = XmlParser.ParseStringAttribute("target", rootElem, string.Empty);

			// With no parent or no target id, nothing is created and null is returned.
			if(parentSystemObject != null && lookTargetId != string.Empty)
			{
				OneDegreeFreedomLook source = new OneDegreeFreedomLook(parentSystemObject, lookTargetId);
				source.Parse(rootElem);
				return source;
			}

			return null;
		}

		#region Animationsource implementation
		public override void Parse(XmlElement rootElem)
		{
			if(rootElem != null)
			{
				this.axisVector = XmlParser.ParseVector3Attribute("axisVector", rootElem, this.axisVector);
				this.forwardVector = XmlParser.ParseVector3Attribute("forwardVector", rootElem, this.forwardVector);
				this.axisAlignedVector = XmlParser.ParseVector3Attribute("axisAlignedVector", rootElem, this.axisAlignedVector);

				base.Parse(rootElem);
			}
		}

		public override void Update()
		{
			if(parent == null) throw new System.ApplicationException("Animation source lost parent!");
		}

		public override void LateUpdate()
		{
			if (this.lookTarget == null)
			{
				_lookTarget = Explorer.Application.Get().GetObjectById(lookTargetId);
			}

			if(this.lookTarget != null)
			{
				Vector3 toTargetVector = (Vector3)(this.lookTarget.worldPosition - this.parent.worldPosition);

				// A zero target direction, which occurs when the target sits exactly at the
				// parent's position, leaves the rotation untouched.
				if(toTargetVector.sqrMagnitude != 0)
				{
					// Taking the axis through the grandparent's transform keeps it independent of
					// the parent's own rotation, which is replaced below on every frame.
					Vector3 axisVector = this.parent.parent.transform.TransformDirection(this._axisVector);

					//project onto the plane perpendicular to the axis
					Vector3 toTargetVectorProjection = toTargetVector - Vector3.Project(toTargetVector, axisVector);

					//Rotate about the axis only, to aim at the target
					this.parent.transform.rotation = Quaternion.LookRotation(toTargetVectorProjection, axisVector);

					//Apply rotation to align the child's own forward and axis-aligned vectors
					this.parent.transform.rotation *= alignRotation;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				if(disposing)
				{
					this._lookTarget = null;
				}
			}

			base.Dispose(disposing);
		}
		#endregion
	}
}
