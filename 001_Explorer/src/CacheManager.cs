using System;
using System.IO;
using Explorer;
using Console = Explorer.Console;

// Looks after the download cache: the directory (DownloadManager.cache) where BlobDownload keeps
// each blob it fetched, named by its blob id.

public class CacheManager
{
	/// <summary>
	/// The cache the manager starts with: none.  The host names one with SetCache; until then blob
	/// handlers are off.
	/// </summary>
	public static string GetCacheDirectory()
	{
		return null;
	}
	
	/// <summary>
	/// Checks that files can be written to the cache directory; false turns the cache off.
	/// </summary>
	public bool Init()
	{
		string probe = Path.Combine(DownloadManager.Get().cache, "cache.probe");
		
		try
		{
			File.WriteAllText(probe, string.Empty);
			File.Delete(probe);
			return true;
		}
		catch (Exception e)
		{
			Console.Get().Write("Cannot use the cache at '" + DownloadManager.Get().cache + "': " + e.Message, true);
			return false;
		}
	}
	
	/// <summary>
	/// Each blob is written whole when it arrives, so nothing is left open to close.
	/// </summary>
	public void Close()
	{
	}
}
