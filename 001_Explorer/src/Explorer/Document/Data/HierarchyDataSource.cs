namespace Explorer.Document.Data
{
	/// <summary>
	/// A tree-shaped data source of a document, kept by id.
	/// </summary>
	public class HierarchyDataSource : Content.Content
	{
		public HierarchyDataSource(string id, Document parentDocument) : base(id, parentDocument)
		{
		}
	}
}
