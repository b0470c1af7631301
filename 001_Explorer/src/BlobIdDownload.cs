using System;
using System.Collections.Generic;
using UnityEngine;

// One batch request to the blob store's get.py for the BlobDownloads waiting on their blob id.
//
// The query names each file by its path under the handler prefix, as f=<path>&f=<path>...  The
// reply is text with one line per name, in the same order: the blob id, or an empty line when
// the store has no blob for it.  If the request fails, every download in the batch goes on
// without a blob.

public class BlobIdDownload : Download
{
	public List<BlobDownload>	requests = new List<BlobDownload>();
	/// <summary>
	/// When the batch was opened; the manager sends it cacheDelay seconds later.
	/// </summary>
	public float				startTime;
	
	public BlobIdDownload( string url, int tries )
		: base(url, url, tries)
	{
		startTime = Time.realtimeSinceStartup;
	}
	
	protected override void Begin()
	{
		string[] names = new string[requests.Count];
		
		for ( int i = 0; i < requests.Count; i++ )
			names[i] = "f=" + Uri.EscapeDataString(requests[i].trimmedUrl);
		
		url = requestedUrl + "?" + String.Join("&", names);
		
		base.Begin();
	}
	
	protected override void Done()
	{
		string[] lines = webObject.text.Split('\n');
		
		for ( int i = 0; i < requests.Count; i++ )
		{
			string id = i < lines.Length ? lines[i].Trim() : string.Empty;
			
			if ( id == string.Empty )
				requests[i].noBlob = true;
			else
				requests[i].blobid = id;
		}
		
		base.Done();
	}
	
	protected override void Fail()
	{
		foreach ( BlobDownload d in requests )
		{
			d.blobFailed = true;
			d.noBlob = true;
		}
		
		base.Fail();
	}
}
