using UnityEngine;
using Common.Animation;

namespace Explorer.Document.Interface {
	/// <summary>
	/// Places an element inside its parent. anchorLocation is a point of the parent and
	/// anchorPosition a point of the element, both as fractions of the width and height (0,0 top
	/// left, 1,1 bottom right); the element's anchorPosition sits on the parent's anchorLocation,
	/// moved by offset pixels. Example: anchorLocation (1,1), anchorPosition (1,1), offset (-10,-10)
	/// puts the element in the parent's bottom right corner with a 10 pixel margin.
	/// The rect is computed in Update, from the parent's size at that moment (the screen for root
	/// elements), and is relative to the parent's origin.
	/// </summary>
	public class ElementRect : ElementSize {
		private Element _owner;
		private Rect _rect;

		public ElementRect(Element owner) {
			_owner = owner;
			_rect = new Rect(0, 0, 0, 0);
		}

		[EcmaScript.ExposedMember]
		public TransitionController<Vector2> anchorPositionControl { get; } = new TransitionController<Vector2>(Vector2.zero, TransitionFunctions.TransitionVector2);
		[EcmaScript.ExposedMember]
		public TransitionController<Vector2> anchorLocationControl { get; } = new TransitionController<Vector2>(Vector2.zero, TransitionFunctions.TransitionVector2);
		[EcmaScript.ExposedMember]
		public TransitionController<Vector2> offsetControl { get; } = new TransitionController<Vector2>(Vector2.zero, TransitionFunctions.TransitionVector2);

		[EcmaScript.ExposedMember]
		public Vector2 anchorPosition { get { return anchorPositionControl.GetValue(); } set { anchorPositionControl.Set(value); } }
		[EcmaScript.ExposedMember]
		public Vector2 anchorLocation { get { return anchorLocationControl.GetValue(); } set { anchorLocationControl.Set(value); } }
		[EcmaScript.ExposedMember]
		public Vector2 offset { get { return offsetControl.GetValue(); } set { offsetControl.Set(value); } }

		/// <summary>
		/// Setting the rect takes its size, and the offset that puts it at that position with
		/// the current anchors and parent size.
		/// </summary>
		[EcmaScript.ExposedMember]
		public Rect rect {
			get {
				return _rect;
			}
			set {
				width = value.width;
				height = value.height;
				offset = new Vector2(value.x, value.y) - AnchoredPosition(value.width, value.height);
				_rect = value;
			}
		}

		/// <summary>
		/// Top left corner of the rect in the parent's coordinates; children are drawn relative
		/// to it.
		/// </summary>
		[EcmaScript.ExposedMember]
		public Vector2 rectOrigin {
			get {
				return new Vector2(_rect.x, _rect.y);
			}
		}

		[EcmaScript.ExposedMember]
		public override bool isTransitioning {
			get {
				return base.isTransitioning
					|| anchorPositionControl.isTransitioning
					|| anchorLocationControl.isTransitioning
					|| offsetControl.isTransitioning;
			}
		}

		public override void Update() {
			base.Update();
			anchorPositionControl.Update();
			anchorLocationControl.Update();
			offsetControl.Update();

			float w = width;
			float h = height;
			Vector2 position = AnchoredPosition(w, h) + offset;
			_rect = new Rect(position.x, position.y, w, h);
		}

		/// <summary>
		/// Where the top left corner goes, without the offset, for an element of this size.
		/// </summary>
		private Vector2 AnchoredPosition(float w, float h) {
			Element parent = _owner.parent;
			if (parent == null) {
				parent = ScreenElement.Get();
			}

			Vector2 location = anchorLocation;
			Vector2 position = anchorPosition;
			return new Vector2(parent.width * location.x - w * position.x, parent.height * location.y - h * position.y);
		}
	}
}
