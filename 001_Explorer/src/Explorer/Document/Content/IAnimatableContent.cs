namespace Explorer.Document.Content
{
	/// <summary>
	/// Content a DatasetAnimation shows as one of its frames: applied to show it, removed to hide
	/// it.
	/// </summary>
	public interface IAnimatableContent
	{
		bool isReady { get; }
		void Apply();
		void Remove();
		/// <summary>
		/// Moves the frame's loading along while it is not shown.
		/// </summary>
		void ForceBackgroundDownload();
	}
}
