using System;
using System.Collections.Generic;
using UnityEngine;
using Explorer;
using Console = Explorer.Console;

// The simplest download: one URL fetched with a WWW.
//
// DownloadManager calls Check() every frame while the download is active.  The first call starts
// the WWW, later calls wait for it.  A try that ends with an error, or whose done delegates throw
// (a bad file), is tried again while tries are left; then the fail delegates are called and Check
// throws a DownloadException.  Done or fail delegates are called once the download has ended.

public class Download
{
	/// <summary>
	/// The URL the WWW fetches, and the URL that was asked for.
	/// </summary>
	public string					url;
	public string					requestedUrl;
	
	public DownloadPriority			priority = DownloadPriority.Medium;
	/// <summary>
	/// Sort key of the queue, highest first.
	/// </summary>
	public float					priorityValue;
	public int						triesLeft;
	
	/// <summary>
	/// Seconds the finished try took and the bytes it brought, added to the manager's counters.
	/// </summary>
	public float					timeTotal;
	public long						actualTotal;
	
	public WWW						webObject;
	
	public DownloadStartDelegate	startDelegates;
	public DownloadDoneDelegate		doneDelegates;
	public DownloadFailDelegate		failDelegates;
	
	#region Internals...
	private Dictionary<string, string>	customData;
	private float						tryStart;
	private bool						started;
	private bool						ended;
	#endregion
	
	public Download( string url, string requestedUrl, int tries )
	{
		this.url = url;
		this.requestedUrl = requestedUrl;
		triesLeft = tries;
	}
	
	/// <summary>
	/// Sorts the highest priorityValue first.
	/// </summary>
	public static int Comparison( Download a, Download b )
	{
		return b.priorityValue.CompareTo(a.priorityValue);
	}
	
	/// <summary>
	/// Keeps a value with the download for the code that queued it.
	/// </summary>
	public void SetCustomData( string key, string value )
	{
		if ( customData == null )
			customData = new Dictionary<string, string>();
		
		customData[key] = value;
	}
	
	public float Progress()
	{
		if ( ended ) return 1;
		
		return webObject != null ? webObject.progress : 0;
	}
	
	/// <summary>
	/// Returns true once the download has ended; throws a DownloadException when it ends out of tries.
	/// </summary>
	public bool Check()
	{
		if ( ended ) return true;
		
		if ( webObject == null )
		{
			Begin();
			return false;
		}
		
		if ( !webObject.isDone ) return false;
		
		timeTotal = Time.realtimeSinceStartup - tryStart;
		
		string error = webObject.error;
		
		if ( string.IsNullOrEmpty(error) )
		{
			try
			{
				actualTotal = webObject.bytes.Length;
				Done();
				ended = true;
				return true;
			}
			catch (Exception e)
			{
				Console.Get().Write("Bad download from '" + url + "': " + e, true);
				error = e.Message;
			}
		}
		
		webObject.Dispose();
		webObject = null;
		
		// The next Check starts the next try.
		if ( --triesLeft > 0 )
			return false;
		
		ended = true;
		Fail();
		throw new DownloadException(error);
	}
	
	/// <summary>
	/// Ends the download without calling its done or fail delegates.
	/// </summary>
	public void Cancel()
	{
		ended = true;
	}
	
	public void Dispose()
	{
		if ( webObject != null )
			webObject.Dispose();
		
		webObject = null;
	}
	
	public override string ToString()
	{
		return String.Format("{0} ({1:0}%)", url, Progress() * 100);
	}
	
	/// <summary>
	/// Starts a try.
	/// </summary>
	protected virtual void Begin()
	{
		tryStart = Time.realtimeSinceStartup;
		
		if ( !started )
		{
			started = true;
			
			if ( startDelegates != null ) startDelegates(this);
		}
		
		webObject = new WWW(url);
	}
	
	protected virtual void Done()
	{
		if ( doneDelegates != null ) doneDelegates(this, webObject);
	}
	
	protected virtual void Fail()
	{
		if ( failDelegates != null ) failDelegates(this);
	}
}
