using UnityEngine;

// The enums and delegates that go with a download request (see DownloadManager.AddDownload).

/// <summary>
/// Where a new download goes: started ahead of everything, put ahead of the current head of the
/// queue, or left at the back to gain priority while it waits.
/// </summary>
public enum DownloadQueueLocation
{
	Immediate,
	Front,
	Back,
}

/// <summary>
/// How fast a waiting download gains priority (DownloadManager.GetAccrueRate).
/// </summary>
public enum DownloadPriority
{
	Lowest,
	Low,
	Medium,
	High,
	Urgent,
}

/// <summary>
/// Called once, when the download's first try starts.
/// </summary>
public delegate void DownloadStartDelegate( Download download );

/// <summary>
/// Called with the finished WWW. An exception thrown here counts as a bad download and is retried.
/// </summary>
public delegate void DownloadDoneDelegate( Download download, WWW webObject );

/// <summary>
/// Called once, when the last try has failed.
/// </summary>
public delegate void DownloadFailDelegate( Download download );
