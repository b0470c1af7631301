namespace Common
{
	/// <summary>
	/// Reports how far the downloads behind an object have got; downloadProgress runs from 0 to 1.
	/// </summary>
	public interface IDownloadProgress
	{
		bool isDownloadDone { get; }
		float downloadProgress { get; }
	}
}
