/*
 * Scrolls a label sideways inside its rect when the text is wider than the rect, and otherwise
 * holds it at the left edge. Update measures the text, asks LoopMarquee or PingPongMarquee for a
 * velocity and moves rectOffset by velocity times frame time. Render draws the label at rectOffset
 * inside a clipping group. In loop mode a second copy trails the first so the text wraps around,
 * and otherwise the text bounces between its two ends, pausing for pauseLength at each wrap or
 * turn.
 */
namespace Explorer.Document.Interface.Custom {
	using UnityEngine;
	using UI2;
	using Common.Time;
	using Common.Xml;

	public class Marquee : FloatingContentElement {

		[EcmaScript.ExposedMember]
		public float speed = 10.0f;

		[EcmaScript.ExposedMember]
		public bool isLoop;

		/// <summary>
		/// Text size measured in the last Update. Its height also serves as the gap between the two
		/// copies in loop mode.
		/// </summary>
		private Vector2 labelSize = Vector2.zero;

		/// <summary>
		/// Travel direction for ping-pong mode: -1 moves left, 1 moves right.
		/// </summary>
		private float direction = -1.0f;
		/// <summary>
		/// Label position and size relative to the element's rect; only x changes while scrolling.
		/// </summary>
		private Rect rectOffset;

		[EcmaScript.ExposedMember]
		public float pauseLength = 1; // Seconds

		private float velocity;
		private float pauseTimer;

		public Marquee(string id, Document parentDocument, Element parent) : base(id, parentDocument, parent) {
			rectOffset = new Rect(0, 0, 0, 0);
		}

		public static Marquee Parse(XmlElement rootElem, Document parentDocument, Element parentElement) {
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);

			Marquee marquee = new Marquee(id, parentDocument, parentElement);
			marquee.Parse(rootElem);

			if(id != string.Empty) {
				parentDocument.AddToDocument(marquee);
			}

			return marquee;
		}

		public override void Parse(XmlElement rootElem) {
			if (rootElem != null) {
				if (rootElem.HasAttr("speed")) {
					speed = XmlParser.ParseFloatAttribute("speed", rootElem, speed);
				}

				if (rootElem.HasAttr("loop")) {
					isLoop = XmlParser.ParseBoolAttribute("loop", rootElem, isLoop);
				}

				if (rootElem.HasAttr("pauseLength")) {
					pauseLength = XmlParser.ParseFloatAttribute("pauseLength", rootElem, pauseLength);
				}

				base.Parse(rootElem);
			}
		}

		public override void Update() {
			float dt = DeltaTimeManager.dt;
			base.Update();

			if (_isEnabled) {
				// Measures with the element's style when one is set, and otherwise with the skin's
				// default label style.
				labelSize = (style ?? GUI.skin.label).CalcSize(_contentComponent.content);
				if (labelSize.x > _rectComponent.width) {

					if (isLoop) {
						velocity = LoopMarquee();
					} else {
						velocity = PingPongMarquee();
					}
					 
					rectOffset.x += velocity * dt;
				} else {
					// Text that fits resets the offset and refills the pause timer. If the text
					// later overflows, scrolling starts from the left after a full pause.
					pauseTimer = pauseLength;
					rectOffset.x = 0;
				}

				rectOffset.width = labelSize.x;
				rectOffset.height = _rectComponent.rect.height;
			}
		}

		float LoopMarquee() {
			float dt = DeltaTimeManager.dt;

			// Trace with a label 300 by 20: the text wraps once x reaches -320. At that point the
			// trailing copy, drawn at x + 320, sits at 0, so resetting x to 0 shows the same
			// picture.
			if (rectOffset.x <= -(labelSize.x + labelSize.y)) {
				rectOffset.x = 0;
				pauseTimer = pauseLength;
			}

			// Movement waits until the pause timer runs out, and the timer counts down by frame
			// time meanwhile.
			if (pauseTimer <= 0) {
				return -1.0f * speed;
			} else {
				pauseTimer -= dt;
				return 0;
			}
		}

		float PingPongMarquee() {
			float dt = DeltaTimeManager.dt;

			if (pauseTimer <= 0) {
				// Trace with a 300-wide label in a 200-wide rect: the left limit is -300 + 200 =
				// -100. Reaching an end flips the direction and refills the pause, but this call
				// already returns the new velocity, so the pause begins on the next frame.
				if (rectOffset.x <= -labelSize.x + _rectComponent.width) {
					direction = 1.0f;
					pauseTimer = pauseLength;
				} else if (rectOffset.x >= 0) {
					direction = -1.0f;
					pauseTimer = pauseLength;
				}

				return speed * direction;
			} else {
				pauseTimer -= dt;
				return 0;
			}
		}

		public override void Render() {
			if (_isEnabled) {
				SetColor();

				GUI.BeginGroup(_rectComponent.rect, GUIStyle.none);

				if (style != null)
					GUI.Label(rectOffset, _contentComponent.content, style);
				else
					GUI.Label(rectOffset, _contentComponent.content);

				if (labelSize.x > _rectComponent.width && isLoop) {
					// The shift for the trailing copy is undone right after drawing, because
					// Update keeps accumulating onto rectOffset.x.
					rectOffset.x = rectOffset.x + labelSize.x + labelSize.y;

					if (style != null)
						GUI.Label(rectOffset, _contentComponent.content, style);
					else
						GUI.Label(rectOffset, _contentComponent.content);

					rectOffset.x = rectOffset.x - (labelSize.x + labelSize.y);
				}

				GUI.EndGroup();
			}
		}
	}
}
