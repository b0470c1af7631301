namespace Explorer.Document.Content
{
	/// <summary>
	/// A mesh dataset of a document, kept by id.
	/// </summary>
	public class MeshDataset : Content
	{
		public MeshDataset(string id, Document parentDocument) : base(id, parentDocument)
		{
		}
	}
}
