namespace Explorer.Document.Content
{
	/// <summary>
	/// A track of positions over time, kept by id.
	/// </summary>
	public class SpatialTrack : Content
	{
		public SpatialTrack(string id, Document parentDocument) : base(id, parentDocument)
		{
		}
	}

	/// <summary>
	/// A track of orientations over time, kept by id.
	/// </summary>
	public class OrientationTrack : Content
	{
		public OrientationTrack(string id, Document parentDocument) : base(id, parentDocument)
		{
		}
	}

	/// <summary>
	/// A track of times, kept by id.
	/// </summary>
	public class TimeTrack : Content
	{
		public TimeTrack(string id, Document parentDocument) : base(id, parentDocument)
		{
		}
	}

	/// <summary>
	/// A track of animation keys, kept by id.
	/// </summary>
	public class AnimationTrack : Content
	{
		public AnimationTrack(string id, Document parentDocument) : base(id, parentDocument)
		{
		}
	}
}
