using System;
using System.IO;
using UnityEngine;

// A download whose URL falls under a blob handler.
//
// The blob store keeps files by blob id.  The download waits (CheckMove) until it knows the blob
// that holds its file, or that there is none: a BlobIdDownload asks the store's get.py for a
// batch of them, a FetchBlobDownload asks the URL itself with a HEAD request.  Once it starts,
// a blob already in the cache directory is read from there; any other blob is fetched from the
// store and written to the cache.  Without a blob the URL itself is fetched.

public class BlobDownload : Download
{
	/// <summary>
	/// Goes straight to the active downloads once it can move, past maxDownloads.
	/// </summary>
	public bool		immediate;
	/// <summary>
	/// Handed to a BlobIdDownload already.
	/// </summary>
	public bool		blobidAssigned;
	public bool		fromCache;
	/// <summary>
	/// The store has no blob for the URL (or could not be asked), so the URL itself is fetched.
	/// </summary>
	public bool		noBlob;
	public bool		blobFailed;
	public string	blobid = string.Empty;
	
	public string	store;
	/// <summary>
	/// The URL as it was asked for, handler prefix and all.
	/// </summary>
	public string	actualUrl;
	
	#region Internals...
	/// <summary>
	/// The part of the URL after the handler prefix: the name of the file in the store.
	/// </summary>
	internal string	trimmedUrl;
	private string	cache;
	private bool	keepExt;
	private string	cacheFile;
	#endregion
	
	public BlobDownload( string trimmedUrl, string trim, string cache, string store, int tries )
		: this(trimmedUrl, trim, cache, store, tries, false)
	{
	}
	
	/// <param name="keepExt">Name the cached file with the URL's extension instead of the blob's.</param>
	public BlobDownload( string trimmedUrl, string trim, string cache, string store, int tries, bool keepExt )
		: base(trim + trimmedUrl, trim + trimmedUrl, tries)
	{
		this.trimmedUrl = trimmedUrl;
		this.cache = cache;
		this.store = store;
		this.keepExt = keepExt;
		
		actualUrl = trim + trimmedUrl;
	}
	
	/// <summary>
	/// True once the blob id, or that there is no blob, is known.
	/// </summary>
	public virtual bool CheckMove()
	{
		return noBlob || blobid != string.Empty;
	}
	
	protected override void Begin()
	{
		if ( noBlob )
		{
			url = actualUrl;
		}
		else
		{
			string name = keepExt ? Path.ChangeExtension(blobid, Path.GetExtension(trimmedUrl)) : blobid;
			
			cacheFile = Path.Combine(cache, name);
			fromCache = File.Exists(cacheFile);
			url = fromCache ? "file://" + cacheFile : store + blobid;
		}
		
		base.Begin();
	}
	
	protected override void Done()
	{
		if ( !noBlob && !fromCache )
			File.WriteAllBytes(cacheFile, webObject.bytes);
		
		base.Done();
	}
}
