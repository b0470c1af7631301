/*
 * Turns its parent about a single body-fixed axis each frame, by an amount that depends on where a
 * target object lies. Parse needs a target id and reads the two body-fixed vectors. LateUpdate
 * looks the target up by id until it is found. It then takes the signed angle between two
 * projections of the direction to the target and applies that angle as a rotation about the axis.
 */
namespace Explorer.Animation
{
	using System;

	using UnityEngine;

	using Explorer.Objects;
	using Common.Xml;

	using EcmaScript;

	public class OneDegreeAlignPlane : AnimationSource
	{
		#region Variables
		/// <summary>
		/// Filled lazily in LateUpdate from lookTargetId and cleared on Dispose.
		/// </summary>
		private WeakSystemObject _lookTarget;

		private string lookTargetId = string.Empty;

		[ExposedMember]
		public UnityEngine.Vector3 rotationAxisVector = UnityEngine.Vector3.forward;
		[ExposedMember]
		public UnityEngine.Vector3 planeNormalVector = UnityEngine.Vector3.right;
		#endregion

		public OneDegreeAlignPlane(SystemObject parentBody, string lookTargetName) : base(parentBody)
		{
			this.lookTargetId = lookTargetName;
		}

		[ExposedMember]
		public SystemObject lookTarget { get { return this._lookTarget; } }

		public static OneDegreeAlignPlane Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			string lookTargetId = XmlParser.ParseStringAttribute("target", rootElem, string.Empty);

			// With no parent or no target id, no source is created and null is returned.
			if(parentSystemObject != null && lookTargetId != string.Empty)
			{
				OneDegreeAlignPlane source = new OneDegreeAlignPlane(parentSystemObject, lookTargetId);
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
				rotationAxisVector = XmlParser.ParseVector3Attribute("rotationAxisVector", rootElem, rotationAxisVector);
				planeNormalVector = XmlParser.ParseVector3Attribute("planeNormalVector", rootElem, planeNormalVector);

				base.Parse(rootElem);
			}
		}

		public override void Update()
		{
			if(parent == null) throw new System.ApplicationException("Animation source lost parent!");
		}

		public override void LateUpdate()
		{
			if (lookTarget == null)
			{
				_lookTarget = Explorer.Application.Get().GetObjectById(lookTargetId);
			}

			if(lookTarget != null)
			{
				// Both vectors are kept in the parent's local space and are converted to world
				// space here using the parent's current rotation.
				Vector3 rotationAxisVector = parent.transform.TransformDirection(this.rotationAxisVector);
				Vector3 planeNormal = parent.transform.TransformDirection(this.planeNormalVector);
				Vector3 toTargetVector = (Vector3)(lookTarget.worldPosition - parent.worldPosition);

				//project onto the plane defined by the plane normal
				Vector3 plane1ProjectionVector = toTargetVector - Vector3.Project(toTargetVector, planeNormal);
				//project onto the plane perpendicular to the rotation axis
				Vector3 plane2ProjectionVector = toTargetVector - Vector3.Project(toTargetVector, rotationAxisVector);
				// plane1 also loses its component along the axis, so both this and plane2 lie in
				// the plane perpendicular to the axis, and the angle between them is a pure turn
				// about it.
				Vector3 bothPlaneProjectionVector = plane1ProjectionVector - Vector3.Project(plane1ProjectionVector, rotationAxisVector);

				// Vector3.Angle is unsigned, from 0 to 180 degrees; it takes the sign of the turn
				// that brings the plane-normal projection onto the target's about the axis.
				float delta = Vector3.Angle(plane2ProjectionVector, bothPlaneProjectionVector) * Mathf.Sign(Vector3.Dot(Vector3.Cross(bothPlaneProjectionVector, plane2ProjectionVector), rotationAxisVector));

				// The local axis is used because the quaternion is multiplied on the right of the
				// current rotation and so acts in the parent's own frame. The turn builds on
				// whatever rotation the parent already has.
				Quaternion deltaRotation = Quaternion.AngleAxis(delta, this.rotationAxisVector);

				parent.transform.rotation *= deltaRotation;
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
