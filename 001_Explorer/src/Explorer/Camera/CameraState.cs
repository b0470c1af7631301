/*
 * Camera states that each supply a position and orientation, and the transition that moves a
 * camera from one state to another. A CameraTransition is built from two states and a
 * CameraTransitionParameters, which picks one of three pairs of interpolation delegates. Its owner
 * calls Update with elapsed time each frame; Update places the moving camera and returns the
 * transition until it completes, then switches the camera to its next state and returns null.
 * Disposing a transition disposes both states. DependentState keeps one value per Camera, and the
 * concrete states hold a fixed pose, look down on another camera, or copy and follow a camera's
 * targets.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Explorer;
using Explorer.Objects;

namespace Explorer.Camera {
	/// <summary>
	/// Base for camera poses. Subclasses that hold references clear them in their own Dispose(bool)
	/// before calling this one, because this method sets disposed and the subclasses check for
	/// !disposed.
	/// </summary>
	public abstract class
	CameraState : IDisposable
	{
		protected Camera parent;
		
		
		public abstract Vector3d GetPosition();
		public abstract Quaternion GetOrientation();
		public abstract void TryUpdate(bool ignoreUser = false);
		protected 
		CameraState( Camera parent)
		{
			this.parent = parent;
		}
		
		public bool disposed = false;
		
		public virtual void Restore() {
		}
		
		/// <summary>
		/// Both transition hooks default to a plain TryUpdate; DummyCamera changes the outgoing
		/// one.
		/// </summary>
		public virtual void UpdateDuringTransitionFrom() {
			TryUpdate();
		}
		public virtual void UpdateDuringTransitionTo() {
			TryUpdate();
		}
		public virtual string Encode() {
			return String.Empty;
		}
		
		public void Dispose() { 
		    Dispose(true); 
			GC.SuppressFinalize(this); 
		} 
		
		protected virtual void Dispose(bool disposing) { 
		    if (!disposed) { 
		       if (disposing) { 
				parent = null;
		       } 
		       disposed = true; 
		    } 
		}

	} // end CameraState

	public class
	CameraTransition {
		/// <summary>
		/// With the default multiplier of 1, the parameter grows by 0.5 per unit of dt, so a
		/// transition takes 2 units of accumulated dt; a multiplier of 2 halves that.
		/// </summary>
		private const double TRANSITION_SPEED = 0.5;
		private double _transitionParameter;
		[EcmaScript.ExposedMember]
		public double transitionParameter {
			get { return _transitionParameter; }
		}
	
		
		private double transitionSpeedMultiplier;
		private int transitionEaseLevel;
		private CameraState startingState;
		private CameraState endingState;
		
		/// <summary>
		/// Each transition keeps its own interpolation, so building a new one leaves those still
		/// running as they are.
		/// </summary>
		public OrientationInterpolationDelegate orientationInterpolationDelegate;
		public PositionInterpolationDelegate positionInterpolationDelegate = null;
		
		
		/// <summary>
		/// Only the great-circle delegates read this object. They read its current worldPosition on
		/// every call, so a moving parent carries the path with it.
		/// </summary>
		private WeakSystemObject _greatCircleInterpolationParent;
		private SystemObject greatCircleInterpolationParent {
			get { return _greatCircleInterpolationParent; }
		}
		/// <summary>
		/// Interpolates around the parent, slerping direction and lerping distance separately, so
		/// the camera arcs instead of cutting straight through. Starting 10 units from the parent
		/// and ending 20 units away, t 0.5 gives a point halfway along the arc, 15 units out.
		/// </summary>
		private void GreatCirclePositionInterpolation(CameraState startingState, CameraState endingState, double t, ref Vector3d position) {
			Vector3d s = startingState.GetPosition() - greatCircleInterpolationParent.worldPosition;
			Vector3d e = endingState.GetPosition() - greatCircleInterpolationParent.worldPosition;
			Vector3d sd = s.normalized;
			double sl = s.magnitude;
			Vector3d ed = e.normalized;
			double el = e.magnitude;
		
			position = Vector3d.Slerp(sd, ed, t) * DoubleUtil.Lerp(sl, el, t); 
			position = position + greatCircleInterpolationParent.worldPosition;
		}
		

		/// <summary>
		/// When both states expose look targets, the camera aims from the already interpolated
		/// position at a point lerped between the two targets, with an up vector lerped between the
		/// states' ups. Otherwise it falls back to slerping the two orientations.
		/// </summary>
		private static void GreatCircleOrientationInterpolation(CameraState startingState, CameraState endingState, double t, Vector3d position, ref Quaternion rotation) {
			if((startingState is IHasCameraLookTarget) && (endingState is IHasCameraLookTarget)) {
				Vector3d lookStart = ((IHasCameraLookTarget)startingState).target.worldPosition;
				Vector3d lookEnd = ((IHasCameraLookTarget)endingState).target.worldPosition;
				Vector3d lookAtPosition = Vector3d.Lerp(lookStart, lookEnd, t);
				
				Vector3 startUp = startingState.GetOrientation() * Vector3.up;
				Vector3 endUp = endingState.GetOrientation() * Vector3.up;
				Vector3 newUpWorld = Vector3.Lerp(startUp, endUp, (float)t);
				Vector3 localDirection = (Vector3)(lookAtPosition - position).normalized;
				rotation = Quaternion.LookRotation(localDirection, newUpWorld);
			} else {
				TraditionalOrientationInterpolation(startingState, endingState, t, position, ref rotation);
			}
		}
		

		/// <summary>
		/// Runs the orientation at twice the rate of the position, so it reaches its end value at t
		/// 0.5.
		/// </summary>
		private static void OutAndInGreatCircleOrientationInterpolation(CameraState startingState, CameraState endingState, double t, Vector3d position, ref Quaternion rotation) {
			GreatCircleOrientationInterpolation(startingState, endingState, t * 2, position, ref rotation);
		}
		
		private void OutAndInGreatCirclePositionInterpolation(CameraState startingState, CameraState endingState, double t, ref Vector3d position) {
			Vector3d s = startingState.GetPosition() - greatCircleInterpolationParent.worldPosition;
			Vector3d e = endingState.GetPosition() - greatCircleInterpolationParent.worldPosition;
			Vector3d sd = s.normalized;
			double sl = s.magnitude;
			Vector3d ed = e.normalized;
			double el = e.magnitude;

			// The path first climbs out to twice the ending distance, then comes straight back in
			// along the ending direction. With start 10 and end 20, o is 40: t 0.25 gives 25 units
			// halfway along the arc, t 0.5 gives 40 along the end direction, t 0.75 gives 30 and t
			// 1 gives 20. At t 0.5 the else branch yields the point the first branch approaches,
			// so there is no jump.
			double o = el * 2;

			if (t < 0.5) {
				position = Vector3d.Slerp(sd, ed, t * 2) * DoubleUtil.Lerp(sl, o, t * 2); 
			} else {
				position = ed * DoubleUtil.Lerp(o, el, (t - 0.5) * 2); 
			} 
			position = position + greatCircleInterpolationParent.worldPosition;
		}
		
		/// <summary>
		/// A fresh spline is built from the two states' current positions on every call, so
		/// endpoints that move are picked up each frame.
		/// </summary>
		private static void TraditionalPositionInterpolation(CameraState startingState, CameraState endingState, double t, ref Vector3d position) {
			var curve = new CubicHermiteSpline();
			curve.pointA = startingState.GetPosition();
			curve.pointB = endingState.GetPosition();
			position = curve.Interpolate(t);
		}
		
		private static void TraditionalOrientationInterpolation(CameraState startingState, CameraState endingState, double t, Vector3d position, ref Quaternion rotation) {
			rotation = Quaternion.Slerp(startingState.GetOrientation(), endingState.GetOrientation(), (float)t);
		}

		
		public delegate void PositionInterpolationDelegate(
			CameraState startingState,
			CameraState endingState,
			double t,
			ref Vector3d position
		);
		public delegate void OrientationInterpolationDelegate(
			CameraState startingState,
			CameraState endingState,
			double t,
			Vector3d position,
			ref Quaternion rotation
		);
		
		/// <summary>
		/// Uses the default parameters: speed multiplier 1, two ease passes and traditional
		/// interpolation.
		/// </summary>
		public CameraTransition( CameraState startingCamera, CameraState endingCamera ) : this( startingCamera, endingCamera, new CameraTransitionParameters()) {
		}
		
		public CameraTransition( CameraState startingCamera, CameraState endingCamera, CameraTransitionParameters parameters ) {
			_transitionParameter = 0.0;
			startingState = startingCamera;
			endingState = endingCamera;
			transitionEaseLevel = parameters.transitionEaseLevel;
			transitionSpeedMultiplier = parameters.transitionSpeedMultiplier;
			// Any other TransitionType leaves the delegates unset.
			switch(parameters.transitionType) {
				case CameraTransitionParameters.TransitionType.Traditional: {
					UseTraditionInterpolation();	
				}
				break;
				case CameraTransitionParameters.TransitionType.GreatCircle: {
					UseGreatCircleInterpolation(parameters.parent);
				}
				break;
				case CameraTransitionParameters.TransitionType.OutAndInGreatCircle: {
					UseOutAndInGreatCircleInterpolation(parameters.parent);
				}
				break;
			}	
		}
		
		public CameraTransition
		Update(
			double dt,
			Camera movingCamera
		)
		{
			// Clamped at 1 so a large dt cannot carry the transition past its end.
			_transitionParameter = Math.Min(_transitionParameter + TRANSITION_SPEED * transitionSpeedMultiplier * dt, 1.0);
			                          
			double t = _transitionParameter;
			// Ease is applied transitionEaseLevel times to the linear parameter, with each result
			// capped at 1; a level of 0 keeps the motion linear.
			for(int i = 0; i < transitionEaseLevel; ++i) {
				t = Math.Min(t.Ease(), 1.00);
			}
			
			Vector3d position = Vector3d.zero;
			Quaternion rotation = Quaternion.identity;
			// Position is computed first because the orientation delegates receive it, and the
			// great-circle ones aim from it.
			positionInterpolationDelegate(startingState, endingState, t, ref position);
			orientationInterpolationDelegate(startingState, endingState, t, position, ref rotation); 	
			
			movingCamera.UpdatePositionAndOrientation(position,rotation);
			
			// Completion is judged on the linear parameter, not the eased t. Returning null tells
			// the caller to drop this transition once the camera has been switched to its next
			// state.
			if( _transitionParameter >= 1.0 )
			{
				movingCamera.SetNextStateImmediately();
				return null;
			}
			else
			{
				return this;
			}
		}
		
		
		[EcmaScript.ExposedFunction]
		public void UseTraditionInterpolation() {
			positionInterpolationDelegate = TraditionalPositionInterpolation;
			orientationInterpolationDelegate = TraditionalOrientationInterpolation;
		}


		[EcmaScript.ExposedFunction]
		public void UseGreatCircleInterpolation(SystemObject parent) {
			// Being exposed to script, this can also swap the interpolation of this one transition
			// after construction.
			positionInterpolationDelegate = GreatCirclePositionInterpolation;
			_greatCircleInterpolationParent = parent;
			orientationInterpolationDelegate = GreatCircleOrientationInterpolation;
		}
		
		[EcmaScript.ExposedFunction]
		public void UseOutAndInGreatCircleInterpolation(SystemObject parent) {
			positionInterpolationDelegate = OutAndInGreatCirclePositionInterpolation;
			_greatCircleInterpolationParent = parent;
			orientationInterpolationDelegate = OutAndInGreatCircleOrientationInterpolation;
		}

		// MARK: Disposal

		public void Dispose() { 
		    Dispose(true); 
			GC.SuppressFinalize(this); 
		} 

		bool disposed = false;
		/// <summary>
		/// Disposes both states it was given, which clears their camera references even if
		/// something else still holds those states.
		/// </summary>
		protected void Dispose(bool disposing) { 
		    if (!disposed) { 
		       if (disposing) { 
				startingState.Dispose();
				endingState.Dispose();
		       } 
		       disposed = true; 
		    } 
		}
	} // end CameraTransition

	
	/// <summary>
	/// Script-visible options for a transition. Parent is only read when the type is one of the two
	/// great-circle kinds.
	/// </summary>
	public class
	CameraTransitionParameters {
		[EcmaScript.ExposedMember]
		public double transitionSpeedMultiplier;
		[EcmaScript.ExposedMember]
		public int transitionEaseLevel;
		public enum
		TransitionType {
			Traditional,
			GreatCircle,
			OutAndInGreatCircle
		}
		[EcmaScript.ExposedMember]
		public TransitionType transitionType;
		/// <summary>
		/// Backing store for parent; the SystemObject property converts to and from it.
		/// </summary>
		public WeakSystemObject _parent;

		public
		CameraTransitionParameters() {
			transitionSpeedMultiplier = 1;		
			transitionEaseLevel = 2;		
			transitionType = TransitionType.Traditional;
		}
		
		[EcmaScript.ExposedMember]
		public SystemObject parent {
			get { return _parent; }
			set { _parent = value; }
		}

		[EcmaScript.ExposedFunction]
		public void
		SetGreatCircleTransitionAround(SystemObject parent)
		{
			this.parent = parent;
			transitionType = TransitionType.GreatCircle;
		}
		
		[EcmaScript.ExposedFunction]
		public void
		SetOutAndInGreatCircleTransitionAround(SystemObject parent)
		{
			this.parent = parent;
			transitionType = TransitionType.OutAndInGreatCircle;
		}

		[EcmaScript.ExposedFunction]
		public static CameraTransitionParameters
        CreateCameraTransitionParameters(
		)
		{
			return new CameraTransitionParameters();
		}

		// MARK: Disposal

		public void Dispose() { 
		    Dispose(true); 
			GC.SuppressFinalize(this); 
		}
		
		bool disposed = false;
		protected void Dispose(bool disposing) { 
		    if (!disposed) { 
		       if (disposing) { 
				parent = null;
		       } 
		       disposed = true; 
		    } 
		}

	} // end CameraTransitionParameters

	
	[System.SerializableAttribute]
    public class 
	ConstantCamera : CameraState {
		[EcmaScript.ExposedMember]
		public Vector3d position;
		[EcmaScript.ExposedMember]
		public Quaternion orientation;
		
		/// <summary>
		/// Captures the parent's position and rotation once. TryUpdate does nothing, so the pose
		/// stays fixed afterwards.
		/// </summary>
		public
		ConstantCamera( Camera parent) :
			base(parent)
		{
			position = parent.position;
			orientation = parent.transform.rotation;
		}
		
		public override Vector3d GetPosition() {
			return position;
		}
		public override Quaternion GetOrientation() {
			return orientation;
		}
		
		public override void TryUpdate(bool ignoreUser = false) {
		}


		public override void UpdateDuringTransitionFrom() {
			TryUpdate();
		}
		public override void UpdateDuringTransitionTo() {
			TryUpdate();
		}
	} // end ConstantCamera
	
	[System.SerializableAttribute]
    public class
	ContextCamera : CameraState {
		private Camera _targetCamera;
		[EcmaScript.ExposedMember]
		public Camera targetCamera {
			get { return _targetCamera; }
		}
		
		private Vector3d position = Vector3d.zero;
		/// <summary>
		/// Points straight down until the first TryUpdate replaces it.
		/// </summary>
		private Quaternion orientation = Quaternion.Euler(90, 0, 0);
		
		public
		ContextCamera( Camera parent, Camera targetCamera) :
			base(parent)
		{
			_targetCamera = targetCamera;
		}
		
		public override Vector3d GetPosition() {
			return position;
		}
		public override Quaternion GetOrientation() {
			return orientation;
		}
		
		// MARK: Disposal
		protected override void Dispose(bool disposing) { 
		    if (!disposed && disposing) { 
				_targetCamera = null;
		    } 
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Places this view straight above another camera, at the same x and z. The height comes
		/// from that camera's distance from the origin and its field of view. The view looks down,
		/// with its top toward the camera's horizontal facing.
		/// </summary>
		public override void TryUpdate(bool ignoreUser) {
			Vector3 cameraDirection = _targetCamera.transform.forward;
			cameraDirection.y = 0;
			
			float fieldOfView = _targetCamera.fieldOfView;
			double distance = _targetCamera.position.magnitude;
			
			position = _targetCamera.position;
			// With a 60° field of view and the target 10 units from the origin: 10 / tan 30° ≈
			// 17.32, and times 1.25 ≈ 21.65.
			position.y = distance / Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f) * 1.25;
			
			orientation = Quaternion.LookRotation(Vector3.down, cameraDirection);
		}
	} // end ContextCamera


	/// <summary>
	/// Holds one value per camera. Cameras listed by CameraManager at construction start with the
	/// default, and any other camera gets the default on first read.
	/// </summary>
	public class
	DependentState<T> {
		private T defaultValue;
		private Dictionary<Camera, T> valueMap;
		
		public
		DependentState( T defaultValue) {
			this.defaultValue = defaultValue;
			valueMap = new Dictionary<Camera, T>();
			foreach(Camera camera in CameraManager.Get().cameraList) {
				valueMap[camera] = this.defaultValue;
			}
		}
		public T this[Camera camera] {
			get { 
				// Reading inserts the default, so after any read HasInitializedForCamera reports
				// true for that camera.
				if(!valueMap.ContainsKey(camera))
				{
					valueMap[camera] = defaultValue;
				}
				return valueMap[camera];
			}
			set {
				valueMap[camera] = value;
			}
		}
		public bool HasInitializedForCamera(Camera camera)
		{
			return valueMap.ContainsKey( camera );
		}
		
		public void Reset(T value) {
			// Loops over a copy of the keys so the dictionary can be written inside the loop. Only
			// cameras already present get the new value, and the stored default is left as it was.
			var cameras = new List<Camera>(valueMap.Keys);
			foreach(Camera c in cameras) {
				valueMap[c] = value;	
			}
		}
	}

	/// <summary>
	/// A camera pose that either stays put or tracks targets. With a follow target it keeps a fixed
	/// offset from it, and with a look target it keeps aiming at it.
	/// </summary>
	[System.SerializableAttribute]
    public class
	DummyCamera : CameraState {
		private Vector3d position;
		private WeakSystemObject _followTarget;
		private Quaternion orientation;
		[EcmaScript.ExposedMember]
		public ZoomController zoomController;
		private WeakSystemObject _lookTarget;
		/// <summary>
		/// Offset from the follow target, fixed when the target is set and reapplied on every
		/// update.
		/// </summary>
		private Vector3d relativePosition = Vector3d.zero;
		private Vector3 upVector = Vector3.up;

		public
		DummyCamera( Camera parent) :
			base(parent)
		{
			Initialize(parent);
		}

		public
		DummyCamera( Camera parent, Camera other) :
			base(parent)
		{
			Initialize(other);
		}
		
		/// <summary>
		/// Has no targets, so this pose never changes.
		/// </summary>
		public
		DummyCamera( Camera parent, Vector3d worldPosition, Quaternion worldOrientation) :
			base(parent)
		{
			position = worldPosition;
			followTarget = null;
			orientation = worldOrientation;
			lookTarget = null;
		}
		
		public
		DummyCamera( Camera parent, Vector3d worldPosition, SystemObject followTarget, Quaternion worldOrientation) :
			base(parent)
		{
			position = worldPosition;
			this.followTarget = followTarget;
			orientation = worldOrientation;
			lookTarget = null;
			if(this.followTarget != null) {
				relativePosition = position - this.followTarget.worldPosition;
			}
		}
		
		public override Vector3d GetPosition() {
			return position;
		}
		private SystemObject followTarget { 
			get { return _followTarget; } 
			set { _followTarget = value; }
		}
		public override Quaternion GetOrientation() {
			return orientation;
		}
		private SystemObject lookTarget { 
			get { return _lookTarget; } 
			set { _lookTarget = value; }
		}

		private void
		Initialize( Camera explorerCamera) {
			position = explorerCamera.position;
			followTarget = explorerCamera.followTarget;
			orientation = explorerCamera.transform.rotation;
			lookTarget = explorerCamera.isTransitioning ? null : explorerCamera.lookTarget;
			upVector = explorerCamera.transform.up;
			if(followTarget == null) {
				followTarget = explorerCamera.frameDragObject;
			}
			if(followTarget != null) {
				relativePosition = position - followTarget.worldPosition;
			}
		}
		
		// MARK: Disposal
		protected override void Dispose(bool disposing) { 
		    if (!disposed && disposing) { 
				followTarget = null;
				lookTarget = null;
		    } 
			base.Dispose(disposing);
		}

		public override void TryUpdate(bool ignoreUser = false) {
			if(followTarget != null) {
				position = followTarget.worldPosition + relativePosition;
			}
			if(lookTarget != null) {
				orientation = Quaternion.LookRotation((Vector3)(lookTarget.worldPosition - position), upVector);
			}
		}
		public override void UpdateDuringTransitionFrom() {
			if(followTarget != null) {
				position = followTarget.worldPosition + relativePosition;
			}
			if(lookTarget != null) {
				// Unlike TryUpdate, this aims from the parent camera's current position rather
				// than from this state's own, so the outgoing look follows where the moving camera
				// is.
				orientation = Quaternion.LookRotation((Vector3)(lookTarget.worldPosition - parent.position), upVector);
			}
		}
		public override void UpdateDuringTransitionTo() {
			TryUpdate();
		}
	}

} // namespace Explorer.Camera
