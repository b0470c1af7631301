using System;
using System.Net;
using Explorer;
using Console = Explorer.Console;

// This class handles the process of determining whether there is a cached version
// of a url, and if so, where that is.

public class FetchBlobDownload : BlobDownload
{
	#region Internals...
	private HttpWebRequest	blobIdRequest;
	private bool			blobIdRequested = false;
	#endregion

	public FetchBlobDownload( string trimmedUrl, string trim, string cache, string store, int tries, bool keepExt )
			: base(trimmedUrl, trim, cache, store, tries, keepExt)
	{
		
	}
	
	public override string ToString ()
	{
		if ( noBlob || blobid != string.Empty ) 
			return base.ToString();
		
		return actualUrl + " (cache check)";
	}

	/// <summary>
	/// A Python script needs to be asked for where we can find the cached version of a download.
	/// The script knows this, and wrote it to HTTP headers.
	/// </summary>
	public override bool CheckMove()
	{
		// The HEAD request is sent only once. Its result arrives on another thread in
		// ResponseCallback.
		if ( !blobIdRequested )
		{
			blobIdRequested = true;

			try
			{
				blobIdRequest = WebRequest.Create(actualUrl) as HttpWebRequest;
				
				blobIdRequest.Method = "HEAD";
				blobIdRequest.UserAgent = "Explorer " + Explorer.Version.version;
				
				blobIdRequest.BeginGetResponse(ResponseCallback, this);
			}
			catch (Exception e)
			{
				Console.Get().Write("Caught exception while trying to fetch blob info for `" + actualUrl + "': " + e, true);
				// If the request cannot be sent, the download is marked as having no blob so it
				// does not wait on a response that will never come.
				blobFailed = true;
				noBlob = true;
			}
		}
				
		// Locked because the response thread writes blobid and the flags under the same lock.
		lock ( this )
		{
			return base.CheckMove();
		}
	}
	
	private static void ResponseCallback(IAsyncResult ar)
	{
		FetchBlobDownload fbd = ar.AsyncState as FetchBlobDownload;
		
		try
		{
			// Closed when done so the connection goes back to the pool.
			using ( HttpWebResponse res = fbd.blobIdRequest.EndGetResponse(ar) as HttpWebResponse )
			if ( res.StatusCode == HttpStatusCode.OK )
			{
				// The cache location comes from the x-amz-meta-blob header. A 200 response without
				// that header means the file is not cached.
				foreach ( string header in res.Headers.AllKeys )
				if ( header.CompareTo("x-amz-meta-blob") == 0 ) // First, handle a blob
				{
					lock ( fbd )
					{
					fbd.blobid = res.Headers["x-amz-meta-blob"];
					}

					return;
				}
				
				lock ( fbd ) // No blob (no file), so don't use the cache because it's not there after all.
				{
				fbd.noBlob = true;
				}
				
				return;
			}
		}
		catch (Exception e)
		{
			// A 404 arrives as a WebException that still holds its response, closed here too.
			if ( e is WebException && ((WebException)e).Response != null ) ((WebException)e).Response.Close();
			Console.Get().Write("Caught exception while fetching blob info for `" + fbd.actualUrl + "': " + e, false);
		}

		// A status other than 200, or any exception, marks the blob as failed with no blob, so
		// CheckMove does not wait on it.
		lock ( fbd ) // Error =/
		{
		fbd.blobFailed = true;
		fbd.noBlob = true; // No blob as a result of the error, so don't use the cache.
		}
	}
}
