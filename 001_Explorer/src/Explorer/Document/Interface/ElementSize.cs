using Common.Animation;

namespace Explorer.Document.Interface {
	/// <summary>
	/// Width and height of an element, each held by a transition controller so scripts can
	/// animate them. Setting width or height jumps to the value; Update advances transitions.
	/// </summary>
	public class ElementSize {
		[EcmaScript.ExposedMember]
		public TransitionController<float> widthControl { get; } = new TransitionController<float>(0f, TransitionFunctions.TransitionFloat);
		[EcmaScript.ExposedMember]
		public TransitionController<float> heightControl { get; } = new TransitionController<float>(0f, TransitionFunctions.TransitionFloat);

		[EcmaScript.ExposedMember]
		public float width { get { return widthControl.GetValue(); } set { widthControl.Set(value); } }
		[EcmaScript.ExposedMember]
		public float height { get { return heightControl.GetValue(); } set { heightControl.Set(value); } }

		[EcmaScript.ExposedMember]
		public virtual bool isTransitioning {
			get {
				return widthControl.isTransitioning || heightControl.isTransitioning;
			}
		}

		public virtual void Update() {
			widthControl.Update();
			heightControl.Update();
		}
	}
}
