namespace Common
{
	/// <summary>
	/// Something a document waits for before it counts as ready.
	/// </summary>
	public interface IReadyable
	{
		bool isReady { get; }
		bool isDisposed { get; }
	}
}
