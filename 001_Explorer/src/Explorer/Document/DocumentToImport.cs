namespace Explorer.Document
{
	/// <summary>
	/// A document a document imports: its URL, and whether its download was asked for yet.
	/// </summary>
	public class DocumentToImport
	{
		public string url;
		public bool alreadyRequested;

		public DocumentToImport(string url)
		{
			this.url = url;
			alreadyRequested = false;
		}
	}
}
