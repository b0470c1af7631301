/*
 * Shows one item of a list data source at a time and cross-fades to the next every interval
 * seconds. UpdateFrameIndex counts the timer down and starts fading fadeAlpha to 0; once it
 * reaches 0, frameIndex advances and the alpha snaps back to 1. Render walks the items and draws
 * the current one at fadeAlpha and the next at one minus fadeAlpha, both through a single shared
 * item container, with the item exposed to scripts as "item". With no source or an empty one, the
 * nothing container is drawn instead.
 */
namespace Explorer.Document.Interface.Custom {
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UI2;
	using Common.Xml;
	using Explorer.Document.Data;
	using Common.Time;
	using Common.Animation;
	using EcmaScript;

	public class Slideshow : FloatingContentElement {

		public ListDataSourceDescription dataSourceDescription;

		/// <summary>
		/// Counts advances without wrapping. Render takes it modulo the item count, so a list that
		/// changes length still yields a valid index.
		/// </summary>
		[EcmaScript.ExposedMember]
		public int frameIndex;

		/// <summary>
		/// Item count from the last Render, recomputed every frame by enumerating the source.
		/// </summary>
		private int itemCount;

		[EcmaScript.ExposedMember]
		public float timer;

		/// <summary>
		/// Weight of the current item: 1 shows it alone, and 0 shows only the next item.
		/// </summary>
		[EcmaScript.ExposedMember]
		public TransitionController<float> fadeAlpha;

		[EcmaScript.ExposedMember]
		public string preItemRenderScriptId = string.Empty;

		[EcmaScript.ExposedMember]
		public float interval = 5.0f;

		protected ElementContainer _itemContainerComponent;

		protected ElementContainer _nothingContainerComponent;

		public Slideshow(string id, Document parentDocument, Element parentElement) : base(id, parentDocument, parentElement) {
			fadeAlpha = new TransitionController<float>(0f, TransitionFunctions.TransitionFloat);

			_itemContainerComponent = new ElementContainer(this);
			_nothingContainerComponent = new ElementContainer(this);
		}

		[EcmaScript.ExposedMember]
		public override object dataSource {
			get {
				return dataSourceDescription;
			}
		}

		public ElementContainer itemContainerComponent {
			get {
				return _itemContainerComponent;
			}
		}

		public ElementContainer nothingContainerComponent {
			get {
				return _nothingContainerComponent;
			}
		}

		public static Slideshow Parse(XmlElement rootElem, Document parentDocument, Element parentElement) {
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);

			Slideshow slideshow = new Slideshow(id, parentDocument, parentElement);
			slideshow.Parse(rootElem);

			if (id != string.Empty) {
				parentDocument.AddToDocument(slideshow);
			}

			return slideshow;
		}

		public override void Parse(XmlElement rootElem) {
			if (rootElem != null) {
				if (rootElem.HasElem("data")) {
					XmlElement dataElem = rootElem.GetFirstElem("data");
					dataSourceDescription = ListDataSourceDescription.Parse(dataElem, (Document)_parentDocument);
				}

				preItemRenderScriptId = Parser.ParseEvent("preItemRender", rootElem, (Document)_parentDocument, string.Empty);

				interval = XmlParser.ParseFloatAttribute("interval", rootElem, interval);

				// The same item container renders every item. Per-item differences come only from
				// the "item" variable and the preItemRender script.
				_itemContainerComponent.Parse(rootElem.GetFirstElem("item"), Parser.ParseFloatingElement);
				_nothingContainerComponent.Parse(rootElem.GetFirstElem("nothing"), Parser.ParseFloatingElement);

				base.Parse(rootElem);
			}
		}

		public override void Update() {
			UpdateFrameIndex();

			base.Update();
		}

		public void UpdateFrameIndex() {
			float dt = DeltaTimeManager.dt;

			timer -= dt;

			// While the console is visible no fade starts and the timer keeps falling below zero,
			// so the fade begins on the first Update after the console hides.
			if (timer <= 0 && !Console.Get().isVisible) {
				timer = interval;
				fadeAlpha.TransitionTo(0, 4);
			}

			// Once the fade-out has finished, the next item becomes current at full weight. The
			// next item was already drawn at weight 1 - 0 = 1, so the switch shows no jump.
			if (fadeAlpha.GetValue() == 0 && !fadeAlpha.isTransitioning) {
				frameIndex++;
				fadeAlpha.Set(1f);
			}

			fadeAlpha.Update();
		}

		public override void Render() {
			if (_isEnabled) {
				SetColor();

				if (style != null)
					GUI.BeginGroup(_rectComponent.rect, _contentComponent.content, style);
				else
					GUI.BeginGroup(_rectComponent.rect, _contentComponent.content);

				bool showNothing = true;
				// The source is enumerated twice per frame, once to count and once to draw. The
				// count and the drawing pass agree only if it yields the same items both times.
				IEnumerable dataSourceItems = dataSourceDescription != null ? dataSourceDescription.GetDataSource() : null;
				if (dataSourceItems != null) {
					UpdateItemCount(dataSourceItems);

					if (itemCount > 0) {
						float alpha = fadeAlpha.GetValue();
						// Trace with 3 items and frameIndex 5: current is 2, and next wraps to 0.
						int currentIndex = frameIndex % itemCount;
						int nextIndex = (frameIndex + 1) % itemCount;

						// With a single item both indices are 0, so it is drawn once at full
						// weight instead of fading into itself.
						if (currentIndex == nextIndex) { // items < 2
							alpha = 1f;
						}

						int itemIndex = -1;
						// Items are drawn in enumeration order. When the next index wraps to 0,
						// the incoming item is drawn before the outgoing one.
						foreach (object obj in dataSourceItems) {
							itemIndex++;
							if (itemIndex == currentIndex) {
								// The weight also passes to the container's children through
								// aggregateAlpha.
								SetColor(alpha);

								// The variable is set before the preItemRender script and the
								// children's update and render, and removed afterwards so the next
								// item's pass does not see it.
								Helper.AddNotSoLocalVariable("item", obj);
								if (preItemRenderScriptId != string.Empty) {
									Helper.ExecuteScriptWithVariable(preItemRenderScriptId, (Document)_parentDocument, "element", this);
								}
								// Children are updated here in Render rather than in Update,
								// because their content depends on which item is bound.
								_itemContainerComponent.UpdateAll();
								_itemContainerComponent.RenderAll();

								Helper.RemoveNotSoLocalVariable("item");

								showNothing = false;
							} else if (itemIndex == nextIndex && alpha != 1f) {
								SetColor(1f - alpha);

								Helper.AddNotSoLocalVariable("item", obj);
								if (preItemRenderScriptId != string.Empty) {
									Helper.ExecuteScriptWithVariable(preItemRenderScriptId, (Document)_parentDocument, "element", this);
								}
								_itemContainerComponent.UpdateAll();
								_itemContainerComponent.RenderAll();

								Helper.RemoveNotSoLocalVariable("item");

								showNothing = false;
							}
						}
					}
				}

				if (showNothing) {
					_nothingContainerComponent.UpdateAll();
					_nothingContainerComponent.RenderAll();
				}

				GUI.EndGroup();
			}
		}

		public void UpdateItemCount(IEnumerable dataSource) {
			itemCount = 0;
			foreach (object obj in dataSource) {
				itemCount++;
			}
		}

		protected override void Dispose(bool disposing) {
			if (!disposed) {
				if (disposing) {
					if (dataSourceDescription != null)
						dataSourceDescription.Dispose();
					fadeAlpha = null;
				}
			}

			base.Dispose(disposing);
		}
	}
}
