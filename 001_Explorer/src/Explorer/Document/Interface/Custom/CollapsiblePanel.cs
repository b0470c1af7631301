/*
 * A UI element that stacks a title strip above an expanded section and a permanent section, and
 * animates the body height between collapsed and expanded as `state` changes. Update drives a
 * float transition controller toward either permanentSectionHeight or permanent plus expanded
 * height. It then updates each child container while the overridden height property reports that
 * section's height. Render lays the sections out from the top as title, expanded and permanent
 * inside nested GUI groups, pushing a matching InterfaceManager offset for each. The title is
 * never animated and is added on top of the body height.
 */
namespace Explorer.Document.Interface.Custom {
	using UnityEngine;
	using Common.Xml;
	using Common.Animation;

	public class CollapsiblePanel : FloatingContentElement {
		/// <summary>
		/// Whether the panel is expanded. Update reads it to choose the target height, so setting
		/// it takes effect on the next Update rather than at once.
		/// </summary>
		protected bool _state;
		/// <summary>
		/// Animated body height, without the title. It starts at 0, so a new panel grows to its
		/// collapsed height during its first transition.
		/// </summary>
		protected TransitionController<float> _panelHeightController;
		protected ElementContainer _permanentElements;
		protected ElementContainer _expandedElements;
		protected ElementContainer _titleElements;

		/// <summary>
		/// Scratch value returned by the height override. Update overwrites it before each
		/// container update and leaves the full panel height in it at the end.
		/// </summary>
		private float temporaryHeight;

		[EcmaScript.ExposedMember]
		public float transitionTime = 0.25f;

		[EcmaScript.ExposedMember]
		public float expandedSectionHeight = 100;

		[EcmaScript.ExposedMember]
		public float permanentSectionHeight = 100;

		[EcmaScript.ExposedMember]
		public float titleHeight = 20;

		public CollapsiblePanel(string id, Document parentDocument, Element parentElement) : base(id, parentDocument, parentElement) {
			_panelHeightController = new TransitionController<float>(0, TransitionFunctions.TransitionFloat);
			_panelHeightController.easeLevel = 1;

			_permanentElements = new ElementContainer(this);
			_expandedElements = new ElementContainer(this);
			_titleElements = new ElementContainer(this);
		}

		[EcmaScript.ExposedMember]
		public override bool state {
			get {
				return _state;
			}
			set {
				_state = value;
			}
		}

		[EcmaScript.ExposedMember]
		public float panelHeight {
			get {
				return _panelHeightController.GetValue();
			}
		}

		[EcmaScript.ExposedFunction]
		public void ResetPanelHeight() {
			// Writes the value with Set rather than TransitionTo, so the body takes the collapsed
			// height without an animation. While state is false, Update then finds nothing to do.
			_panelHeightController.Set(permanentSectionHeight);
		}

		public ElementContainer permanentElements { get { return _permanentElements; } }
		public ElementContainer expandedElements { get { return _expandedElements; } }
		public ElementContainer titleElements { get { return _titleElements; } }

		[EcmaScript.ExposedMember]
		public override float height {
			get {
				// Returns whatever Update stored last. Code that reads height during a container's
				// UpdateAll sees that section's height, and after Update it is title plus body
				// height.
				return temporaryHeight;
			}
		}

		[EcmaScript.ExposedMember]
		public override TransitionController<float> heightControl {
			get {
				// A fresh controller at 0 is built on every read, so nothing done through it
				// reaches the panel. The panel height follows only state and the section heights.
				return new TransitionController<float>(0, TransitionFunctions.TransitionFloat);
			}
		}

		public static CollapsiblePanel Parse(XmlElement rootElem, Document parentDocument, Element parentElement) {
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);

			CollapsiblePanel collapsiblePanel = new CollapsiblePanel(id, parentDocument, parentElement);
			collapsiblePanel.Parse(rootElem);

			// Only panels with an id are registered on the document; anonymous ones are just
			// returned to the caller.
			if (id != string.Empty) {
				parentDocument.AddToDocument(collapsiblePanel);
			}

			return collapsiblePanel;
		}

		public override void Parse(XmlElement rootElem) {
			if (rootElem != null) {
				_state = XmlParser.ParseBoolAttribute("state", rootElem, _state);

				if (rootElem.HasElem("permanentElements")) {
					XmlElement permanentElem = rootElem.GetFirstElem("permanentElements");
					// Each section's height comes from a height attribute on its own child
					// element, and the current field value is kept when the attribute is absent.
					permanentSectionHeight = XmlParser.ParseFloatAttribute("height", permanentElem, permanentSectionHeight);
					_permanentElements.Parse(permanentElem, Parser.ParseFloatingElement);
				}

				if (rootElem.HasElem("expandedElements")) {
					XmlElement expandedElem = rootElem.GetFirstElem("expandedElements");
					expandedSectionHeight = XmlParser.ParseFloatAttribute("height", expandedElem, expandedSectionHeight);
					_expandedElements.Parse(expandedElem, Parser.ParseFloatingElement);
				}

				if (rootElem.HasElem("titleElements")) {
					XmlElement titleElem = rootElem.GetFirstElem("titleElements");
					titleHeight = XmlParser.ParseFloatAttribute("height", titleElem, titleHeight);
					_titleElements.Parse(titleElem, Parser.ParseFloatingElement);
				}

				base.Parse(rootElem);
			}
		}

		public override void Update() {
			if (_state) {
				if (panelHeight != (expandedSectionHeight + permanentSectionHeight)) {
					// A new transition starts only once the running one has finished. If state
					// flips mid-animation, the current move completes before the panel heads to
					// the new target.
					if (!_panelHeightController.isTransitioning) {
						// The rate is the reciprocal of transitionTime, so the default of 0.25
						// gives a rate of 4.
						_panelHeightController.TransitionTo(expandedSectionHeight + permanentSectionHeight, 1 / transitionTime);
					}
				}
			} else {
				if (panelHeight != permanentSectionHeight) {
					if (!_panelHeightController.isTransitioning) {
						_panelHeightController.TransitionTo(permanentSectionHeight, 1 / transitionTime);
					}
				}
			}
			_panelHeightController.Update();

			// Trace with permanent 100, expanded 100 and the body mid-animation at 150: the
			// expanded section gets max(150 - 100, 0) = 50, the permanent section gets 150 - 50 =
			// 100, and the title gets 20. The rect becomes 150 + 20 = 170. While the body is below
			// 100, the expanded share is 0 and the permanent section gets the whole body.
			temporaryHeight = Mathf.Max(panelHeight - permanentSectionHeight, 0);
			_expandedElements.UpdateAll();

			temporaryHeight = panelHeight - temporaryHeight;
			_permanentElements.UpdateAll();

			temporaryHeight = titleHeight;
			_titleElements.UpdateAll();

			temporaryHeight = panelHeight + titleHeight;

			// The outer GUI group in Render uses this rect, so it spans all three sections.
			_rectComponent.height = temporaryHeight;
			base.Update();
		}

		public override void Render() {
			if (_isEnabled) {
				SetColor();

				if (style != null) 
					GUI.BeginGroup(_rectComponent.rect, _contentComponent.content, style);
				else
					GUI.BeginGroup(_rectComponent.rect, _contentComponent.content);

				InterfaceManager.Get().PushOffset(_rectComponent.rectOrigin);

				// Same split as in Update. The expanded group is skipped entirely while the body
				// is no taller than the permanent section.
				float expandedRegionHeight = Mathf.Max(panelHeight - permanentSectionHeight, 0);
				if (expandedRegionHeight > 0) {
					// GUI groups clip to their rect, so the expanded children are revealed from
					// the top as the body grows.
					GUI.BeginGroup(new Rect(0, titleHeight, width, expandedRegionHeight));

					// Each PushOffset mirrors its group's position and is popped before that group
					// ends, which keeps InterfaceManager's offset stack in step with GUI's group
					// stack.
					InterfaceManager.Get().PushOffset(new Vector2(0, titleHeight));

					_expandedElements.RenderAll();

					InterfaceManager.Get().PopOffset();

					GUI.EndGroup();
				}

				float permanentRegionHeight = panelHeight - expandedRegionHeight;
				if (permanentRegionHeight > 0) {
					GUI.BeginGroup(new Rect(0, titleHeight + expandedRegionHeight, width, permanentRegionHeight));

					InterfaceManager.Get().PushOffset(new Vector2(0, titleHeight + expandedRegionHeight));

					_permanentElements.RenderAll();

					InterfaceManager.Get().PopOffset();

					GUI.EndGroup();
				}

				// The title group always sits at the top with its fixed height, whatever the
				// animation state.
				GUI.BeginGroup(new Rect(0, 0, width, titleHeight));

				InterfaceManager.Get().PushOffset(new Vector2(0, 0));

				_titleElements.RenderAll();

				InterfaceManager.Get().PopOffset();

				GUI.EndGroup();

				InterfaceManager.Get().PopOffset();
				GUI.EndGroup();
			}
		}

		protected override void Dispose(bool disposing) {
			if (!disposed) {
				// When disposing is false, only the base disposal runs and the containers are left
				// untouched.
				if (disposing) {
					_panelHeightController = null;
					_permanentElements.Dispose();
					_expandedElements.Dispose();
					_titleElements.Dispose();
				}
			}

			base.Dispose(disposing);
		}
	}
}
