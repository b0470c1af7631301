using EcmaScript;

namespace Explorer.Document.Content
{
	/// <summary>
	/// Abstraction for document objects.
	/// Each piece of contents include their own Update methods.
	/// </summary>
	public abstract class Content : Component
	{
		/// <summary>
		/// Constructs the base component of the document.
		/// </summary>
		protected Content(string id, Document parentDocument) : base(id, parentDocument)
		{
		}
	}
}
