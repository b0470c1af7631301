using System;

/// <summary>
/// Thrown by Download.Check when a download has run out of tries; the message says why the last
/// try failed.
/// </summary>
public class DownloadException : Exception
{
	public DownloadException( string message ) : base(message)
	{
	}
}
