using System;
using UnityEngine;
using Explorer.Objects;
using EcmaScript;

namespace Explorer.Camera
{
	/// <summary>
	/// The view direction an orbiting camera looks along: a heading (degrees about up) and a
	/// pitch (degrees, kept short of the poles).
	/// </summary>
	public class FreeLook
	{
		[ExposedMember]
		public float heading;
		[ExposedMember]
		public float pitch;

		public FreeLook(Quaternion orientation)
		{
			Vector3 euler = orientation.eulerAngles;
			this.heading = euler.y;
			this.pitch = (euler.x > 180f) ? euler.x - 360f : euler.x;
			this.pitch = Mathf.Clamp(this.pitch, -89f, 89f);
		}

		[ExposedFunction]
		public void Rotate(float headingDegrees, float pitchDegrees)
		{
			this.heading = Mathf.Repeat(this.heading + headingDegrees, 360f);
			this.pitch = Mathf.Clamp(this.pitch + pitchDegrees, -89f, 89f);
		}

		public Quaternion GetOrientation()
		{
			return Quaternion.Euler(this.pitch, this.heading, 0f);
		}
	}

	/// <summary>
	/// Circles a target: looks at it along the free-look direction from zoomController.zoomLevel
	/// target radii away. The main camera's user turns it by dragging with the left button and
	/// zooms it with the wheel.
	/// </summary>
	public class OrbitCamera : CameraState, IHasCameraLookTarget
	{
		private WeakSystemObject _target;

		[ExposedMember]
		public ZoomController zoomController;
		[ExposedMember]
		public FreeLook freeLook;

		/// <summary>
		/// Degrees turned per unit of mouse movement (times the input's look speed).
		/// </summary>
		[ExposedMember]
		public float degreesPerMouseUnit = 0.25f;

		private Vector3d position = Vector3d.zero;
		private Quaternion orientation = Quaternion.identity;

		public OrbitCamera(Camera parent, SystemObject target, double zoomLevel, Quaternion orientation)
			: base(parent)
		{
			this._target = target;
			this.zoomController = new ZoomController(zoomLevel);
			this.freeLook = new FreeLook(orientation);
			this.Place();
		}

		/// <summary>
		/// Starts from where the camera is: its direction from the target and its distance.
		/// </summary>
		public OrbitCamera(Camera parent, SystemObject target)
			: this(parent, target, DistanceInRadii(parent, target), Quaternion.LookRotation((Vector3)(target.worldPosition - parent.position).normalized))
		{
		}

		private static double DistanceInRadii(Camera camera, SystemObject target)
		{
			double radius = target.objectRadius > 0f ? target.objectRadius : 1.0;
			return (camera.position - target.worldPosition).magnitude / radius;
		}

		[ExposedMember]
		public SystemObject target
		{
			get { return this._target; }
		}

		public override Vector3d GetPosition()
		{
			return this.position;
		}

		public override Quaternion GetOrientation()
		{
			return this.orientation;
		}

		public override void TryUpdate(bool ignoreUser = false)
		{
			if (this.target == null)
			{
				return;
			}

			if (!ignoreUser)
			{
				InputManager input = InputManager.Get();
				if (input.mouseButtonHeld[0] && GUIUtility.hotControl == 0)
				{
					float turn = this.degreesPerMouseUnit * input.lookSpeedMultiplier;
					this.freeLook.Rotate(input.mouseMovement.x * turn, -input.mouseMovement.y * turn);
				}
				if (input.zoomSpeed != 0f)
				{
					this.zoomController.Zoom(input.zoomSpeed * input.scrollSpeedMultiplier);
				}
			}
			this.zoomController.Update(Time.deltaTime);
			this.Place();
		}

		private void Place()
		{
			SystemObject target = this.target;
			if (target == null)
			{
				return;
			}
			this.orientation = this.freeLook.GetOrientation();
			Vector3d back = (Vector3d)(this.orientation * Vector3.back);
			this.position = target.worldPosition + back * (this.zoomController.zoomLevel * target.objectRadius);
		}

		protected override void Dispose(bool disposing)
		{
			if (!this.disposed && disposing)
			{
				this._target = null;
			}
			base.Dispose(disposing);
		}
	}
}
