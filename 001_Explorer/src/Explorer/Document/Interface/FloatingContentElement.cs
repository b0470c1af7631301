using UnityEngine;
using Common.Xml;

namespace Explorer.Document.Interface {
	/// <summary>
	/// An element placed freely inside its parent by anchors and offset (ElementRect, which also
	/// holds its size), showing text, an image and a tooltip (ElementContent). On its own it
	/// draws its content in its rect; subclasses draw more.
	/// Markup attributes: anchorLocation, anchorPosition, offset ("x,y"), width, height, text,
	/// image (an image id), tooltip, plus those Element reads.
	/// </summary>
	public class FloatingContentElement : Element, IElementSize, IElementRect, IElementContent {
		protected ElementRect _rectComponent;
		protected ElementContent _contentComponent;

		public FloatingContentElement(string id, Document parentDocument, Element parent) : base(id, parentDocument, parent) {
			_rectComponent = new ElementRect(this);
			_contentComponent = new ElementContent(this);
		}

		public ElementSize sizeComponent {
			get {
				return _rectComponent;
			}
		}

		public ElementRect rectComponent {
			get {
				return _rectComponent;
			}
		}

		public ElementContent contentComponent {
			get {
				return _contentComponent;
			}
		}

		public override void Parse(XmlElement rootElem) {
			if (rootElem != null) {
				_rectComponent.anchorLocation = XmlParser.ParseVector2Attribute("anchorLocation", rootElem, _rectComponent.anchorLocation);
				_rectComponent.anchorPosition = XmlParser.ParseVector2Attribute("anchorPosition", rootElem, _rectComponent.anchorPosition);
				_rectComponent.offset = XmlParser.ParseVector2Attribute("offset", rootElem, _rectComponent.offset);
				_rectComponent.width = XmlParser.ParseFloatAttribute("width", rootElem, _rectComponent.width);
				_rectComponent.height = XmlParser.ParseFloatAttribute("height", rootElem, _rectComponent.height);

				_contentComponent.text = XmlParser.ParseStringAttribute("text", rootElem, _contentComponent.text);
				_contentComponent.tooltip = XmlParser.ParseStringAttribute("tooltip", rootElem, _contentComponent.tooltip);
				if (rootElem.HasAttr("image")) {
					_contentComponent.imageId = rootElem.GetAttr("image");
				}
			}

			base.Parse(rootElem);
		}

		/// <summary>
		/// After the element's scripts have run, the rect is laid out again (from the parent's
		/// current size) and the image looked up again, so this frame draws what the scripts set.
		/// </summary>
		public override void Update() {
			base.Update();

			_rectComponent.Update();
			_contentComponent.Update();
		}

		public override void Render() {
			if (_isEnabled) {
				SetColor();

				if (style != null)
					GUI.Label(_rectComponent.rect, _contentComponent.content, style);
				else
					GUI.Label(_rectComponent.rect, _contentComponent.content);
			}
		}

		protected override void Dispose(bool disposing) {
			if (!disposed) {
				if (disposing) {
					_rectComponent = null;
					_contentComponent = null;
				}
			}

			base.Dispose(disposing);
		}
	}
}
