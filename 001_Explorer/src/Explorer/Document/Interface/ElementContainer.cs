using System.Collections.Generic;
using Common.Xml;

namespace Explorer.Document.Interface {
	/// <summary>
	/// Builds an element from markup, as a child of parentElement (Parser.ParseFloatingElement).
	/// </summary>
	public delegate Element ParseElementFunction(XmlElement rootElem, Document parentDocument, Element parentElement);

	/// <summary>
	/// The child elements of an element, in markup order. The owner updates and renders them
	/// when it chooses, and disposes of them with itself.
	/// </summary>
	public class ElementContainer {
		private Element _owner;
		private List<Element> _elements;

		public ElementContainer(Element owner) {
			_owner = owner;
			_elements = new List<Element>();
		}

		/// <summary>
		/// Builds one child for each child element of rootElem; a null rootElem adds nothing, and
		/// a child the function cannot build (null) is skipped.
		/// </summary>
		public void Parse(XmlElement rootElem, ParseElementFunction parseFn) {
			if (rootElem == null) {
				return;
			}

			foreach (XmlElement childElem in rootElem.children) {
				Element element = parseFn(childElem, _owner.parentDocument, _owner);
				if (element != null) {
					_elements.Add(element);
				}
			}
		}

		public void UpdateAll() {
			for (int i = 0; i < _elements.Count; i++) {
				_elements[i].TrappedUpdate();
			}
		}

		public void RenderAll() {
			for (int i = 0; i < _elements.Count; i++) {
				_elements[i].Render();
			}
		}

		public void Dispose() {
			for (int i = 0; i < _elements.Count; i++) {
				_elements[i].Dispose();
			}
			_elements.Clear();
		}
	}
}
