namespace Explorer.Document.Content
{
	/// <summary>
	/// A sequence of a document's scripts, kept by id.
	/// </summary>
	public class ScriptSequence : Content
	{
		public ScriptSequence(string id, Document parentDocument) : base(id, parentDocument)
		{
		}
	}
}
