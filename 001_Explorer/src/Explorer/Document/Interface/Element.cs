/*
 * Base class for document interface elements. It holds what they all share: enabled state with
 * enable and disable script hooks, a one-time start script, a periodic update script, a style
 * looked up by id, and an animated color. Its size, rect, content, state and multi-state
 * properties forward to component objects when the concrete class implements IElementSize,
 * IElementRect, IElementContent, IElementState or IElementMultiState, and throw
 * ComponentNotImplementedException otherwise; subclasses may override them. Parse reads the shared
 * attributes, and Update runs the scripts and advances the color. SetColor sets GUI.color and
 * passes an accumulated alpha down to children through their parent reference.
 */
namespace Explorer.Document.Interface {
	using System;
	using UnityEngine;
	using Component = Explorer.Document.Component;
	using Application = Explorer.Application;
	using EcmaScript;
	using Common.Xml;
	using Common.Animation;

    /// <summary>
    /// Thrown by Element's forwarding properties when the element lacks the component a property
    /// needs. A script that reads, for example, width on an element without a size component fails
    /// with a readable message.
    /// </summary>
    public class ComponentNotImplementedException : Exception {
        public ComponentNotImplementedException(string message) : base(message) { }
    }

    public abstract class Element : Component {
		/// <summary>
		/// Reference to the parent element. SetColor reads the parent's aggregateAlpha through it.
		/// </summary>
		protected WeakDocumentComponent _parent;

        [EcmaScript.ExposedMember]
        public bool alwaysShow = false;

        [EcmaScript.ExposedMember]
		public int displayScreenIndex = 0;
        /// <summary>
        ///  Whether it is enabled.
        /// </summary>
        public bool _isEnabled = true;

		/// <summary>
		/// Update runs the update script only on application frames divisible by this value. Parse
		/// forces it to at least 1.
		/// </summary>
		[EcmaScript.ExposedMember]
		public int updateRate = 1;

		[EcmaScript.ExposedMember]
		public string updateScriptId = string.Empty;

		[EcmaScript.ExposedMember]
		public string enableScriptId = string.Empty;

		[EcmaScript.ExposedMember]
		public string disableScriptId = string.Empty;
		/// <summary>
		/// Private so that assignments go through onStartScriptId, which also clears the
		/// already-run flag.
		/// </summary>
		private string _onStartScriptId = string.Empty;
        [EcmaScript.ExposedMember]
        public string styleId = string.Empty;
        /// <summary>
        /// Set after the start script's first chance to run, whether or not a script id exists.
        /// </summary>
        private bool _onStartScriptAlreadyRun = false;
        /// <summary>
        /// Resolved from styleId during each enabled Update, and null until a style with that id is
        /// found.
        /// </summary>
        protected GUIStyle style;
		/// <summary>
		/// Drives the color animation. Color writes go here, and _color only follows it in Update.
		/// </summary>
		protected TransitionController<Color> _colorControl;
		/// <summary>
		/// Copy of the controller's value taken in Update. This is what color returns and what
		/// SetColor draws with.
		/// </summary>
		protected Color _color;
		/// <summary>
		/// Alpha reached by this element in its last SetColor call, including every ancestor's
		/// factor. Children read it as their starting factor.
		/// </summary>
		protected float aggregateAlpha;

        protected Element(string id, Document parentDocument, Element parent) : base(id, parentDocument) {
			_parent = parent;
			// Elements start white, which leaves drawing colors untinted under GUI.color.
			_colorControl = new TransitionController<Color>(Color.white, TransitionFunctions.TransitionColor);
			_color = _colorControl.GetValue();
        }

        	[EcmaScript.ExposedMember]
		public Element parent {
			get {
				return (Element)(Component)_parent;
			}
		}

		/// <summary>
		/// Replaces the parent reference with no other bookkeeping. The new parent's alpha applies
		/// from the next SetColor.
		/// </summary>
		public void SetParentInternally(Element parent) {
			_parent = parent;
		}

		[EcmaScript.ExposedMember]
		public bool isEnabled {
			get {
				return _isEnabled;
			}
			set {
				// Scripts run only on a real change, so assigning the current value again does
				// nothing.
				if (value != _isEnabled) {
					_isEnabled = value;

					if (_isEnabled) {
						// The matching script runs with this element bound to the script variable
						// "element".
						Helper.ExecuteScriptWithVariable(enableScriptId, (Document)_parentDocument, "element", this);
					} else {
						Helper.ExecuteScriptWithVariable(disableScriptId, (Document)_parentDocument, "element", this);
					}
				}
			}
		}

		[EcmaScript.ExposedMember]
		public string onStartScriptId {
			get {
				return _onStartScriptId;
			}
			set {
				// Assigning any id, even the same one, clears the flag, so the start script runs
				// again on the next enabled Update.
				_onStartScriptId = value;
				_onStartScriptAlreadyRun = false;
			}
		}

		[EcmaScript.ExposedMember]
		public bool onStartScriptAlreadyRun {
			get {
				return _onStartScriptAlreadyRun;
			}
		}

		[EcmaScript.ExposedMember]
		public Color color {
			get {
				return _color;
			}
			set {
				// The new color reaches the color getter and drawing only after the next Update
				// copies it from the controller.
				_colorControl.Set(value);
			}
		}

		[EcmaScript.ExposedMember]
		public TransitionController<Color> colorControl {
			get {
				return _colorControl;
			}
		}

        [EcmaScript.ExposedMember]
        public virtual float width {
            get {
                // Each forwarding property below follows the same pattern: use the component when
                // this object implements the matching interface, and throw otherwise. Overrides
                // such as a derived class's height replace this behaviour entirely.
                if (this is IElementSize) {
                    return (this as IElementSize).sizeComponent.width;
                } else {
                    throw new ComponentNotImplementedException("Cannot get width because interface element does not implement it.");
                }
            }
            set {
                if (this is IElementSize) {
                    (this as IElementSize).sizeComponent.width = value;
                } else {
                    throw new ComponentNotImplementedException("Cannot set width because interface element does not implement it.");
                }
            }
        }

        [EcmaScript.ExposedMember]
        public virtual float height {
            get {
                if (this is IElementSize) {
                    return (this as IElementSize).sizeComponent.height;
                } else {
                    throw new ComponentNotImplementedException("Cannot get height because interface element does not implement it.");
                }
            }
            set {
                if (this is IElementSize) {
                    (this as IElementSize).sizeComponent.height = value;
                } else {
                    throw new ComponentNotImplementedException("Cannot set height because interface element does not implement it.");
                }
            }
        }

        [EcmaScript.ExposedMember]
        public virtual TransitionController<float> widthControl {
            get {
                if (this is IElementSize) {
                    return (this as IElementSize).sizeComponent.widthControl;
                } else {
                    throw new ComponentNotImplementedException("Cannot get width control because interface element does not implement it.");
                }
            }
        }

        [EcmaScript.ExposedMember]
        public virtual TransitionController<float> heightControl {
            get {
				if (this is IElementSize) {
					return (this as IElementSize).sizeComponent.heightControl;
				} else {
					throw new ComponentNotImplementedException("Cannot get height control because interface element does not implement it.");
				}
			}
        }

        [EcmaScript.ExposedMember]
        public virtual bool isSizeTransitioning {
            get {
                if (this is IElementSize) {
                    return (this as IElementSize).sizeComponent.isTransitioning;
                } else {
                    throw new ComponentNotImplementedException("Cannot get size transitioning state because interface element does not implement it.");
                }
            }
        }

        [EcmaScript.ExposedMember]
        public virtual Vector2 anchorPosition {
            get {
                if (this is IElementRect) {
                    return (this as IElementRect).rectComponent.anchorPosition;
                } else {
                    throw new ComponentNotImplementedException("Cannot get anchor position because interface element does not implement it.");
                }
            }
            set {
                if (this is IElementRect) {
                    (this as IElementRect).rectComponent.anchorPosition = value;
                } else {
                    throw new ComponentNotImplementedException("Cannot set anchor position because interface element does not implement it.");
                }
            }
        }

        [EcmaScript.ExposedMember]
        public virtual Vector2 anchorLocation {
            get {
                if (this is IElementRect) {
                    return (this as IElementRect).rectComponent.anchorLocation;
                } else {
                    throw new ComponentNotImplementedException("Cannot get anchor location because interface element does not implement it.");
                }
            }
            set {
                if (this is IElementRect) {
                    (this as IElementRect).rectComponent.anchorLocation = value;
                } else {
                    throw new ComponentNotImplementedException("Cannot set anchor location because interface element does not implement it.");
                }
            }
        }

        [EcmaScript.ExposedMember]
        public virtual Vector2 offset {
            get {
                if (this is IElementRect) {
                    return (this as IElementRect).rectComponent.offset;
                } else {
                    throw new ComponentNotImplementedException("Cannot get offset because interface element does not implement it.");
                }
            }
            set {
                if (this is IElementRect) {
                    (this as IElementRect).rectComponent.offset = value;
                } else {
                    throw new ComponentNotImplementedException("Cannot set offset because interface element does not implement it.");
                }
            }
        }

		[EcmaScript.ExposedMember]
		public virtual Vector2 rectOrigin {
			get {
				if (this is IElementRect) {
					return (this as IElementRect).rectComponent.rectOrigin;
				}
				else {
					throw new ComponentNotImplementedException("Cannot get rectangle origin because interface element does not implement it.");
				}
			}
		}

        [EcmaScript.ExposedMember]
        public virtual Rect rect {
            get {
                if (this is IElementRect) {
                    return (this as IElementRect).rectComponent.rect;
                } else {
                    throw new ComponentNotImplementedException("Cannot get rectangle because interface element does not implement it.");
                }
            }
            set {
                if (this is IElementRect) {
                    (this as IElementRect).rectComponent.rect = value;
                } else {
                    throw new ComponentNotImplementedException("Cannot set rectangle because interface element does not implement it.");
                }
            }
        }

        [EcmaScript.ExposedMember]
        public virtual TransitionController<Vector2> anchorPositionControl {
            get {
                if (this is IElementRect) {
                    return (this as IElementRect).rectComponent.anchorPositionControl;
                } else {
                    throw new ComponentNotImplementedException("Cannot get anchor position control because interface element does not implement it.");
                }
            }
        }

        [EcmaScript.ExposedMember]
        public virtual TransitionController<Vector2> anchorLocationControl {
            get {
                if (this is IElementRect) {
                    return (this as IElementRect).rectComponent.anchorLocationControl;
                } else {
                    throw new ComponentNotImplementedException("Cannot get anchor location control because interface element does not implement it.");
                }
            }
        }

        [EcmaScript.ExposedMember]
        public virtual TransitionController<Vector2> offsetControl {
            get {
                if (this is IElementRect) {
                    return (this as IElementRect).rectComponent.offsetControl;
                } else {
                    throw new ComponentNotImplementedException("Cannot get offset control because interface element does not implement it.");
                }
            }
        }

        [EcmaScript.ExposedMember]
        public virtual bool isRectTransitioning {
            get {
                if (this is IElementRect) {
                    return (this as IElementRect).rectComponent.isTransitioning;
                } else {
                    throw new ComponentNotImplementedException("Cannot get rectangle transitioning state because interface element does not implement it.");
                }
            }
        }

        [EcmaScript.ExposedMember]
        public virtual string text {
            get {
                if (this is IElementContent) {
                    return (this as IElementContent).contentComponent.text;
                } else {
                    throw new ComponentNotImplementedException("Cannot get text because interface element does not implement it.");
                }
            }
            set {
                if (this is IElementContent) {
                    (this as IElementContent).contentComponent.text = value;
                } else {
                    throw new ComponentNotImplementedException("Cannot set text because interface element does not implement it.");
                }
            }
        }

        [EcmaScript.ExposedMember]
        public virtual string imageId {
            get {
                if (this is IElementContent) {
                    return (this as IElementContent).contentComponent.imageId;
                } else {
                    throw new ComponentNotImplementedException("Cannot get image ID because interface element does not implement it.");
                }
            }
            set {
                if (this is IElementContent) {
                    (this as IElementContent).contentComponent.imageId = value;
                } else {
                    throw new ComponentNotImplementedException("Cannot set image ID because interface element does not implement it.");
                }
            }
        }

        [EcmaScript.ExposedMember]
        public virtual Texture image {
            get {
                if (this is IElementContent) {
                    return (this as IElementContent).contentComponent.image;
                } else {
                    throw new ComponentNotImplementedException("Cannot get image because interface element does not implement it.");
                }
            }
            set {
                if (this is IElementContent) {
                    (this as IElementContent).contentComponent.image = value;
                } else {
                    throw new ComponentNotImplementedException("Cannot set image because interface element does not implement it.");
                }
            }
        }

        [EcmaScript.ExposedMember]
        public virtual string tooltip {
            get {
                if (this is IElementContent) {
                    return (this as IElementContent).contentComponent.tooltip;
                } else {
                    throw new ComponentNotImplementedException("Cannot get tooltip because interface element does not implement it.");
                }
            }
            set {
                if (this is IElementContent) {
                    (this as IElementContent).contentComponent.tooltip = value;
                } else {
                    throw new ComponentNotImplementedException("Cannot set tooltip because interface element does not implement it.");
                }
            }
        }

        [EcmaScript.ExposedMember]
        public virtual bool state {
            get {
                if (this is IElementState) {
                    return (this as IElementState).state;
                } else {
                    throw new ComponentNotImplementedException("Cannot get state because interface element does not implement it.");
                }
            }
            set {
                if (this is IElementState) {
                    (this as IElementState).state = value;
                } else {
                    throw new ComponentNotImplementedException("Cannot set state because interface element does not implement it.");
                }
            }
        }

        [EcmaScript.ExposedMember]
        public virtual int multiState {
            get {
                if (this is IElementMultiState) {
                    return (this as IElementMultiState).multiState;
                } else {
                    throw new ComponentNotImplementedException("Cannot get multi-state because interface element does not implement it.");
                }
            }
            set {
                if (this is IElementMultiState) {
                    (this as IElementMultiState).multiState = value;
                } else {
                    throw new ComponentNotImplementedException("Cannot set multi-state because interface element does not implement it.");
                }
            }
        }


		[EcmaScript.ExposedMember]
		public virtual object dataSource {
			get {
				// Elements without a data source always throw here; list-based elements override
				// this property.
				throw new ComponentNotImplementedException("Cannot get data source because interface element does not implement it.");
			}
		}

		[EcmaScript.ExposedFunction]
		public ElementContent GetContentComponent() {
			// Unlike the properties above, these getters return null instead of throwing when the
			// component is missing.
			if(this is IElementContent) {
				return (this as IElementContent).contentComponent;
			}
			return null;
		}

		[EcmaScript.ExposedFunction]
		public ElementRect GetRectComponent() {
			if (this is IElementRect) {
				return (this as IElementRect).rectComponent;
			}
			return null;
		}

		[EcmaScript.ExposedFunction]
		public ElementSize GetSizeComponent() {
			if (this is IElementSize) {
				return (this as IElementSize).sizeComponent;
			}
			return null;
		}

        public virtual void Parse(XmlElement rootElem) {
			if (rootElem != null) {
				// Writes the field directly, so parsing the initial state does not run the enable
				// or disable script.
				_isEnabled = XmlParser.ParseBoolAttribute("enabled", rootElem, _isEnabled);
				alwaysShow = XmlParser.ParseBoolAttribute("alwaysShow", rootElem, alwaysShow);
                displayScreenIndex = XmlParser.ParseIntAttribute("displayScreenIndex", rootElem, displayScreenIndex);
				updateRate = XmlParser.ParseIntAttribute("updateRate", rootElem, updateRate);
                // Resetting avoids a zero divisor in the frame modulo in Update, which would throw
                // for integers. Negative values are reset as well.
                if (updateRate <= 0) {
					Debug.Log("Update rate for " + id + " must be > 0. Resetting to 1!");
					updateRate = 1;
				}
                // Each event keeps its current id when the attribute is absent, so defaults set
                // before Parse survive.
                updateScriptId = Parser.ParseEvent("onUpdate", rootElem, parentDocument, updateScriptId);
				enableScriptId = Parser.ParseEvent("onEnable", rootElem, parentDocument, enableScriptId);
				disableScriptId = Parser.ParseEvent("onDisable", rootElem, parentDocument, disableScriptId);
				// Goes through the property, which clears the already-run flag.
				onStartScriptId = Parser.ParseEvent("onStart", rootElem, parentDocument, onStartScriptId);

                styleId = XmlParser.ParseStringAttribute("style", rootElem, styleId);

				// Uses the current color as the default and writes through the controller, so
				// _color holds the parsed value only after the first Update.
				color = XmlParser.ParseColorAttribute("color", rootElem, color);
			}
        }

        public override void Update() {
			if (_isEnabled) {
				// The start script runs on the first Update in which the element is enabled,
				// before that frame's update script.
				if (_onStartScriptAlreadyRun == false) {
					if (_onStartScriptId != string.Empty) {
						Helper.ExecuteScriptWithVariable(_onStartScriptId, (Document)_parentDocument, "element", this);
					}
					_onStartScriptAlreadyRun = true;
				}

				// Example with updateRate 3: the script runs on frames 0, 3, 6 and so on, skipping
				// the two frames in between.
				if (updateScriptId != string.Empty && Application.Get().GetApplicationFrame() % updateRate == 0) {
					Helper.ExecuteScriptWithVariable(updateScriptId, (Document)_parentDocument, "element", this);
				}

				// Looked up on every enabled Update, so a changed styleId takes effect the next
				// frame. An unknown id keeps the previous style.
				Style styleCache = parentDocument.GetStyleById(styleId);
				if (styleCache != null) {
					style = styleCache.guiStyle;
				}
			}

			// The color keeps animating even while the element is disabled.
			_colorControl.Update();
			_color = _colorControl.GetValue();
        }

        public virtual void Render() {
			// The base only applies the color. The subclasses shown override Render and call
			// SetColor themselves.
			SetColor();
        }

		protected void SetColor() {
			SetColor(1f);
		}

		protected void SetColor(float modifier) {
			float totalModifier = 1f;
			// A root element starts from a factor of 1. A child starts from its parent's
			// aggregateAlpha as it stood at the parent's last SetColor, so a parent has to set its
			// color before its children render.
			if (_parent != null) {
				totalModifier = parent.aggregateAlpha;
			}

			totalModifier *= modifier;

			// Multiplying a Color by a float scales all four channels, so a factor below 1 darkens
			// the color as well as fading it.
			GUI.color = _color * totalModifier;

			// Trace: a parent aggregate of 0.5, a modifier of 1 and an own alpha of 0.8 give a GUI
			// alpha of 0.8 × 0.5 = 0.4, and children receive an aggregate of 0.4.
			aggregateAlpha = totalModifier * _color.a;
		}

        protected override void Dispose(bool disposing) {
			if (!disposed) {
				// The style reference is dropped on either dispose path; the parent and color
				// controller are dropped only when disposing.
				style = null;
				if (disposing) {
					_parent = null;
					_colorControl = null;
				}
			}

            base.Dispose(disposing);
        }
    }
}
