using UnityEngine;
using Image = Explorer.Document.Content.Image;

namespace Explorer.Document.Interface {
	/// <summary>
	/// Text, image and tooltip of an element, kept in one GUIContent for drawing. The GUIContent's
	/// tooltip is "documentId#elementId#tooltip", which is how InterfaceManager learns which
	/// element the mouse is over. The image comes from the document's image with imageId,
	/// looked up again each Update since images arrive after download; assigning image directly
	/// clears imageId.
	/// </summary>
	public class ElementContent {
		/// <summary>
		/// Shared scratch content for measuring text of elements without their own content.
		/// </summary>
		public static readonly GUIContent temp = new GUIContent();

		/// <summary>
		/// Shared content with nothing in it.
		/// </summary>
		public static readonly GUIContent empty = new GUIContent();

		private Element _owner;
		private GUIContent _content;
		private string _text = string.Empty;
		private string _imageId = string.Empty;
		private string _tooltip = string.Empty;
		private Texture _image;

		public ElementContent(Element owner) {
			_owner = owner;
			_content = new GUIContent();
			Refresh();
		}

		[EcmaScript.ExposedMember]
		public string text {
			get {
				return _text;
			}
			set {
				_text = value;
				Refresh();
			}
		}

		[EcmaScript.ExposedMember]
		public string imageId {
			get {
				return _imageId;
			}
			set {
				_imageId = value;
				ResolveImage();
				Refresh();
			}
		}

		[EcmaScript.ExposedMember]
		public Texture image {
			get {
				return _image;
			}
			set {
				_imageId = string.Empty;
				_image = value;
				Refresh();
			}
		}

		[EcmaScript.ExposedMember]
		public string tooltip {
			get {
				return _tooltip;
			}
			set {
				_tooltip = value;
				Refresh();
			}
		}

		public GUIContent content {
			get {
				return _content;
			}
		}

		public void Update() {
			ResolveImage();
			Refresh();
		}

		private void ResolveImage() {
			if (_imageId == string.Empty) {
				return;
			}

			_image = null;
			Document document = _owner.parentDocument;
			if (document != null) {
				Image found = document.GetImageById(_imageId);
				if (found != null) {
					_image = found.texture;
				}
			}
		}

		private void Refresh() {
			Document document = _owner.parentDocument;
			_content.text = _text;
			_content.image = _image;
			_content.tooltip = (document != null ? document.id : string.Empty) + "#" + _owner.id + "#" + _tooltip;
		}
	}
}
