using Common.Animation;

namespace Explorer.Document.Interface {
	/// <summary>
	/// Width and height of an element, each held by a transition controller so scripts can
	/// animate them. Setting width or height jumps to the value; Update advances transitions.
	/// </summary>
	public class ElementSize {
		protected TransitionController<float> _widthControl;
		protected TransitionController<float> _heightControl;

		public ElementSize() {
			_widthControl = new TransitionController<float>(0f, TransitionFunctions.TransitionFloat);
			_heightControl = new TransitionController<float>(0f, TransitionFunctions.TransitionFloat);
		}

		[EcmaScript.ExposedMember]
		public float width {
			get {
				return _widthControl.GetValue();
			}
			set {
				_widthControl.Set(value);
			}
		}

		[EcmaScript.ExposedMember]
		public float height {
			get {
				return _heightControl.GetValue();
			}
			set {
				_heightControl.Set(value);
			}
		}

		[EcmaScript.ExposedMember]
		public TransitionController<float> widthControl {
			get {
				return _widthControl;
			}
		}

		[EcmaScript.ExposedMember]
		public TransitionController<float> heightControl {
			get {
				return _heightControl;
			}
		}

		[EcmaScript.ExposedMember]
		public virtual bool isTransitioning {
			get {
				return _widthControl.isTransitioning || _heightControl.isTransitioning;
			}
		}

		public virtual void Update() {
			_widthControl.Update();
			_heightControl.Update();
		}
	}
}
