namespace Explorer.Document.Interface {
	/// <summary>
	/// An element with a size. Element's width, height and size controls forward to it.
	/// </summary>
	public interface IElementSize {
		ElementSize sizeComponent { get; }
	}

	/// <summary>
	/// An element placed by anchors and offset. Element's rect, anchor and offset members forward
	/// to it.
	/// </summary>
	public interface IElementRect {
		ElementRect rectComponent { get; }
	}

	/// <summary>
	/// An element that shows text, an image and a tooltip. Element's text, imageId, image and
	/// tooltip forward to it.
	/// </summary>
	public interface IElementContent {
		ElementContent contentComponent { get; }
	}

	/// <summary>
	/// An element with an on/off state (Element.state forwards to it).
	/// </summary>
	public interface IElementState {
		bool state { get; set; }
	}

	/// <summary>
	/// An element with one of several numbered states (Element.multiState forwards to it).
	/// </summary>
	public interface IElementMultiState {
		int multiState { get; set; }
	}

	/// <summary>
	/// Marks an element that draws with GUILayout, so the document also renders it during the
	/// Layout event; other elements are skipped then.
	/// </summary>
	public interface IUsesGuiLayout {
	}
}
