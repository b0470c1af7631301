using System;
using System.Collections.Generic;
using UnityEngine;
using Common;
using Explorer.Objects;
using EcmaScript;

namespace Explorer.Camera
{
	/// <summary>
	/// What a camera shows.
	/// </summary>
	public class CameraSettings
	{
		[ExposedMember]
		public bool doShowOrbitLines = true;
		/// <summary>
		/// Alpha factor of the orbit lines of unapproachable objects.
		/// </summary>
		[ExposedMember]
		public float disabledAlphaModifier = 0.25f;
		[ExposedMember]
		public bool doShowLabels = true;
		[ExposedMember]
		public bool doShowStars = true;
		[ExposedMember]
		public float starBrightness = 1.0f;
		/// <summary>
		/// The screen height stars are sized for, in pixels; zero or less is a share of the screen
		/// height (-0.5 is half of it).
		/// </summary>
		[ExposedMember]
		public float starSourceHeight = -1.0f;
		[ExposedMember]
		public bool doShowConstellations = false;
		[ExposedMember]
		public bool doShowConstellationLabels = true;
		[ExposedMember]
		public Color constellationLabelColor = new Color(0.6f, 0.7f, 1.0f, 0.8f);
	}

	/// <summary>
	/// A view of the scene: a world position (kilometres, double precision) and an orientation,
	/// given each frame by its camera state or by a transition between two states, then kept out
	/// of bodies by its constraints. The scene is drawn camera-relative: the engine camera stays
	/// at the origin, turned to the orientation, and objects are placed around it from
	/// transformOrigin.
	/// </summary>
	public class Camera : IIdentifiable
	{
		private string _id;
		private GameObject _gameObject;
		private UnityEngine.Camera _unityCamera;
		private Vector3d _position = Vector3d.zero;

		private CameraState _currentState;
		private CameraState _nextState;
		private CameraTransition _transition;

		private WeakSystemObject _followTarget;
		private WeakSystemObject _lookTarget;
		private WeakSystemObject _frameDragObject;
		private WeakSystemObject _objectUnderMouse;

		private List<ICameraConstraint> constraints = new List<ICameraConstraint>();

		[ExposedMember]
		public CameraSettings settings = new CameraSettings();

		[ExposedMember]
		public bool isUsingStereoscopic = false;
		[ExposedMember]
		public bool isUsingAnaglyphic = false;
		/// <summary>
		/// In stereo, whether this is the left eye; the right eye shares state with its partner.
		/// </summary>
		public bool isLeftEye = true;
		public Camera stereoPartner;

		/// <summary>
		/// The user's mouse and keys move this camera's state.
		/// </summary>
		[ExposedMember]
		public bool acceptsUserInput = false;

		public Camera(string id)
		{
			this._id = id;
			this._gameObject = new GameObject("Camera " + id);
			this._unityCamera = this._gameObject.AddComponent<UnityEngine.Camera>();
			this._unityCamera.nearClipPlane = 0.001f;
			this._unityCamera.farClipPlane = (float)(WorldTransform.farDistance * 2.0);
			this._currentState = new ConstantCamera(this);
			CameraManager.Get().Add(this);
		}

		[ExposedMember]
		public string id
		{
			get { return this._id; }
		}

		public UnityEngine.Camera unityCamera
		{
			get { return this._unityCamera; }
		}

		public Transform transform
		{
			get { return this._gameObject.transform; }
		}

		[ExposedMember]
		public Vector3d position
		{
			get { return this._position; }
		}

		/// <summary>
		/// The world point the scene is drawn around this pass.
		/// </summary>
		public Vector3d transformOrigin
		{
			get { return this._position; }
		}

		[ExposedMember]
		public Quaternion orientation
		{
			get { return this.transform.rotation; }
		}

		[ExposedMember]
		public float fieldOfView
		{
			get { return this._unityCamera.fieldOfView; }
			set { this._unityCamera.fieldOfView = value; }
		}

		public Rect pixelViewport
		{
			get { return this._unityCamera.pixelRect; }
		}

		[ExposedMember]
		public CameraState currentState
		{
			get { return this._currentState; }
		}

		[ExposedMember]
		public CameraState nextState
		{
			get { return this._nextState; }
		}

		[ExposedMember]
		public CameraTransition transition
		{
			get { return this._transition; }
		}

		[ExposedMember]
		public bool isTransitioning
		{
			get { return this._transition != null; }
		}

		[ExposedMember]
		public SystemObject followTarget
		{
			get { return this._followTarget; }
			set { this._followTarget = value; }
		}

		[ExposedMember]
		public SystemObject lookTarget
		{
			get { return this._lookTarget; }
			set { this._lookTarget = value; }
		}

		/// <summary>
		/// The object whose motion the view is carried along with when it follows nothing.
		/// </summary>
		[ExposedMember]
		public SystemObject frameDragObject
		{
			get { return this._frameDragObject; }
			set { this._frameDragObject = value; }
		}

		[ExposedMember]
		public SystemObject objectUnderMouse
		{
			get { return this._objectUnderMouse; }
			set { this._objectUnderMouse = value; }
		}

		public void UpdatePositionAndOrientation(Vector3d position, Quaternion orientation)
		{
			this._position = position;
			this.transform.position = Vector3.zero;
			this.transform.rotation = orientation;
		}

		/// <summary>
		/// Switches to the state at once (any transition is dropped).
		/// </summary>
		[ExposedFunction]
		public void SetState(CameraState state)
		{
			CameraState oldState = this._currentState;
			if (this._transition != null)
			{
				CameraState oldNext = this._nextState;
				this._transition = null;
				this._nextState = null;
				if (oldNext != null && oldNext != state)
				{
					oldNext.Dispose();
				}
			}
			this._currentState = state;
			if (oldState != null && oldState != state)
			{
				oldState.Dispose();
			}
			this.TakeTargetsFrom(state);
			state.TryUpdate(true);
			this.UpdatePositionAndOrientation(state.GetPosition(), state.GetOrientation());
		}

		/// <summary>
		/// Moves from the present view to the state over the transition; a transition already
		/// under way is left from where the camera is now.
		/// </summary>
		[ExposedFunction]
		public void TransitionTo(CameraState state, CameraTransitionParameters parameters = null)
		{
			if (this._transition != null)
			{
				CameraState oldStart = this._currentState;
				CameraState oldEnd = this._nextState;
				this._currentState = new DummyCamera(this);
				this._transition = null;
				this._nextState = null;
				oldStart.Dispose();
				if (oldEnd != state)
				{
					oldEnd.Dispose();
				}
			}
			else if (this._currentState == null)
			{
				this._currentState = new DummyCamera(this);
			}
			this._nextState = state;
			this._transition = new CameraTransition(this._currentState, state, parameters ?? new CameraTransitionParameters());
		}

		/// <summary>
		/// A state that orbits target at zoomLevel (in its radii), turned by heading and pitch in
		/// degrees, as the scene's &lt;camera&gt; places this camera.
		/// </summary>
		[ExposedFunction]
		public CameraState CreateOrbitCamera(SystemObject target, double zoomLevel, float heading, float pitch)
		{
			return new OrbitCamera(this, target, zoomLevel, Quaternion.Euler(pitch, heading, 0f));
		}

		/// <summary>
		/// Ends a transition: the next state becomes the current one.
		/// </summary>
		public void SetNextStateImmediately()
		{
			if (this._nextState == null)
			{
				return;
			}
			CameraState oldState = this._currentState;
			this._currentState = this._nextState;
			this._nextState = null;
			this._transition = null;
			if (oldState != null && oldState != this._currentState)
			{
				oldState.Dispose();
			}
			this.TakeTargetsFrom(this._currentState);
		}

		private void TakeTargetsFrom(CameraState state)
		{
			IHasCameraLookTarget looking = state as IHasCameraLookTarget;
			if (looking != null && looking.target != null)
			{
				this.followTarget = looking.target;
				this.lookTarget = looking.target;
			}
		}

		[ExposedFunction]
		public void AddConstraint(ICameraConstraint constraint)
		{
			if (constraint != null && !this.constraints.Contains(constraint))
			{
				this.constraints.Add(constraint);
			}
		}

		[ExposedFunction]
		public void RemoveConstraint(ICameraConstraint constraint)
		{
			this.constraints.Remove(constraint);
		}

		[ExposedFunction]
		public void ClearConstraints()
		{
			this.constraints.Clear();
		}

		/// <summary>
		/// This frame's pose: the transition (or the current state) places the camera, then the
		/// constraints push it out of what it may not enter.
		/// </summary>
		public void UpdateCamera(double dt)
		{
			if (this._transition != null)
			{
				this._currentState.UpdateDuringTransitionFrom();
				this._nextState.UpdateDuringTransitionTo();
				this._transition = this._transition.Update(dt, this);
			}
			else if (this._currentState != null)
			{
				this._currentState.TryUpdate(!this.acceptsUserInput);
				this.UpdatePositionAndOrientation(this._currentState.GetPosition(), this._currentState.GetOrientation());
			}
			this.ApplyConstraints();
		}

		/// <summary>
		/// For each active constraint the pose fails, moves the camera along the constraint's
		/// escape direction by the shortest distance (found by doubling, then halving) that
		/// passes. A constraint whose objects are gone is dropped and reported.
		/// </summary>
		private void ApplyConstraints()
		{
			Quaternion rotation = this.transform.rotation;
			foreach (ICameraConstraint constraint in this.constraints.ToArray())
			{
				if (!constraint.isActive)
				{
					continue;
				}
				try
				{
					if (constraint.Check(this._position, rotation))
					{
						continue;
					}
					Vector3d escape = constraint.escape;
					double escapeLength = escape.magnitude;
					if (escapeLength == 0.0)
					{
						continue;
					}
					Vector3d direction = escape / escapeLength;
					double passing = escapeLength * 1e-3;
					double failing = 0.0;
					int doublings = 0;
					while (!constraint.Check(this._position + direction * passing, rotation))
					{
						if (++doublings > 64)
						{
							break;
						}
						failing = passing;
						passing *= 2.0;
					}
					if (doublings > 64)
					{
						continue;
					}
					for (int i = 0; i < 24; i++)
					{
						double middle = (failing + passing) * 0.5;
						if (constraint.Check(this._position + direction * middle, rotation))
						{
							passing = middle;
						}
						else
						{
							failing = middle;
						}
					}
					this._position = this._position + direction * passing;
				}
				catch (ApplicationException exc)
				{
					Console.Get().Write("Camera '" + this.id + "': " + exc.Message, true);
					this.constraints.Remove(constraint);
				}
			}
		}

		/// <summary>
		/// The nearest object the ray through the viewport point meets as it is drawn: a body's
		/// spheroid (equatorial, polar and equatorial radii, turned with its object), any other
		/// object's sphere of its radius, at its display scale. The hit point is camera-relative in
		/// display units. For a selection, unapproachable and suppressed objects are passed over.
		/// </summary>
		public bool ViewportPick(Vector3 viewportPoint, bool forSelection, out Vector3 hitPoint, out SystemObject hitObject)
		{
			hitPoint = Vector3.zero;
			hitObject = null;

			Ray ray = this._unityCamera.ViewportPointToRay(new Vector3(viewportPoint.x, viewportPoint.y, 0f));
			Vector3d origin = ray.origin;
			Vector3d direction = ((Vector3d)ray.direction).normalized;
			double nearest = double.PositiveInfinity;

			foreach (AbstractObject abstractObject in AbstractObject.all)
			{
				SystemObject systemObject = abstractObject as SystemObject;
				if (systemObject == null || systemObject.isDisposed || !systemObject.doRender || systemObject.objectRadius <= 0f)
				{
					continue;
				}
				if (forSelection && (systemObject.isUnapproachable || systemObject.isSuppressed[this]))
				{
					continue;
				}

				Vector3 displayCenter;
				double realDistance;
				float displayDistance, scaleFactor;
				WorldTransform.Transform(systemObject.worldPosition, this.transformOrigin, out displayCenter, out realDistance, out displayDistance, out scaleFactor);
				BaseSpheroidBody spheroid = systemObject.GetSpheroidBody();
				double equatorial = (spheroid != null ? spheroid.equatorialRadius : systemObject.objectRadius) * (double)scaleFactor;
				double polar = (spheroid != null ? spheroid.polarRadius : systemObject.objectRadius) * (double)scaleFactor;

				// In the body's frame, scaled by its radii, the spheroid is the unit sphere.
				Quaternion toBody = Quaternion.Inverse(systemObject.transform.rotation);
				Vector3d o = (Vector3d)(toBody * (Vector3)(origin - (Vector3d)displayCenter));
				Vector3d d = (Vector3d)(toBody * (Vector3)direction);
				o = new Vector3d(o.x / equatorial, o.y / polar, o.z / equatorial);
				d = new Vector3d(d.x / equatorial, d.y / polar, d.z / equatorial);
				double a = d.sqrMagnitude;
				double b = Vector3d.Dot(o, d);
				double c = o.sqrMagnitude - 1.0;
				double discriminant = b * b - a * c;
				if (discriminant < 0.0)
				{
					continue;
				}
				double root = Math.Sqrt(discriminant);
				double t = (-b - root) / a;
				if (t < 0.0)
				{
					t = (-b + root) / a;
				}
				if (t < 0.0 || t >= nearest)
				{
					continue;
				}
				nearest = t;
				hitObject = systemObject;
				hitPoint = (Vector3)(origin + direction * t);
			}
			return hitObject != null;
		}

		public void Dispose()
		{
			CameraManager.Get().Remove(this);
			if (this._transition != null)
			{
				this._transition.Dispose();
				this._transition = null;
			}
			else if (this._currentState != null)
			{
				this._currentState.Dispose();
			}
			this._currentState = null;
			this._nextState = null;
			if (this._gameObject != null)
			{
				UnityEngine.Object.Destroy(this._gameObject);
				this._gameObject = null;
			}
		}
	}
}
