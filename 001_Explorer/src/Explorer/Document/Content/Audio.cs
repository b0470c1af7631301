namespace Explorer.Document.Content
{
	/// <summary>
	/// A sound of a document, kept by id.
	/// </summary>
	public class Audio : Content
	{
		public Audio(string id, Document parentDocument) : base(id, parentDocument)
		{
		}
	}
}
