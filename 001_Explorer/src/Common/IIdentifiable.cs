namespace Common
{
	/// <summary>
	/// Something a document or library can find by its id.
	/// </summary>
	public interface IIdentifiable
	{
		string id { get; }
	}
}
