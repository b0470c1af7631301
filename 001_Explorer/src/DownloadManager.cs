using System;
using System.IO;
using System.Xml.Serialization;
using EcmaScript;
using System.Collections.Generic;
using UnityEngine;
using Explorer;
using Console = Explorer.Console;

// This is the base file of all downloads.
//
// There are roughly three types of download in sequence:  The client
// application requests a url, and we turn that into a possibly different URL based
// on cache settings and blob handlers.  This calculation cannot normally be done
// immediately due to how it asks the cache server, but can occasionally be
// done immediately if the file is already known.  The next steps are to turn
// the possibly different url into the right url to download, and then to actually go
// through with the download.
//
// Thus the types are...  Download, the simplest, just take a url and go with it.
// FetchBlobDownload, take a url, ask the blob manager for what real url to use, then
// go and download it.  BlobDownload, ask the blob manager what cached version of the
// URL there is, then go download the file.

[AddComponentMenu("Streaming/Download Manager Agent")]
public class DownloadManagerAgent : MonoBehaviour
{
	/// <summary>
	/// Touching the singleton here builds the manager and sets its cache directory before the first
	/// Update polls downloads.
	/// </summary>
	void Start ()
	{
		DownloadManager.Get();
	}

	void Update ()
	{
		P.G.Start("CheckDownloads");
		DownloadManager.Get().CheckDownloads();
		P.G.End();
	}

	void OnApplicationQuit ()
	{
		// Closes the cache manager when the player quits, so it is not left open after the last
		// download is checked.
		DownloadManager.Get().cacheManager.Close();
	}
}

[AddComponentMenu ("Streaming/Download Manager Debug")]
public class DownloadManagerDebug : MonoBehaviour
{
	/// <summary>
	/// Slot 0 never expires, so it averages the whole session; the other slots roll over every 30,
	/// 10 and 5 seconds. The overlay only lists slots 1 and up.
	/// </summary>
	public static float[] intervals = { Mathf.Infinity, 30, 10, 5, };
	/// <summary>
	/// The underscore arrays gather the window in progress, and the plain arrays hold the last
	/// finished window that the overlay shows.
	/// </summary>
	public static float[] starts;
	public static float[] _avgs;
	public static float[] _mins;
	public static float[] _maxs;
	public static int[] _frames;
	
	public static float[] avgs;
	public static float[] mins;
	public static float[] maxs;
	public static int[] frames;
	
	public float now;
	public bool isActive = true;

	public KeyCode triggerKey = KeyCode.KeypadPlus;
	
	public void Start()
	{
		starts = new float[intervals.Length];
		_avgs = new float[intervals.Length];
		_mins = new float[intervals.Length];
		_maxs = new float[intervals.Length];
		_frames = new int[intervals.Length];
		
		avgs = new float[intervals.Length];
		mins = new float[intervals.Length];
		maxs = new float[intervals.Length];
		frames = new int[intervals.Length];
	}
	
	/// <summary>
	/// Publishes the finished window and starts a new one. The minimum restarts at float.MaxValue
	/// so the first frame always replaces it.
	/// </summary>
	public static void ResetCounter(int i)
	{
		avgs[i] = _avgs[i];
		mins[i] = _mins[i];
		maxs[i] = _maxs[i];
		frames[i] = _frames[i];
		
		_avgs[i] = 0;
		_mins[i] = float.MaxValue;
		_maxs[i] = 0;
		_frames[i] = 0;
		
		starts[i] = Time.time;
	}
	
	void Update()
	{
		if ( Input.GetKeyDown(triggerKey) )
			isActive = !isActive;

		float delta = Time.deltaTime;
		float now = Time.time;
		
		// Stores the frame delta, not the time, because OnGUI shows 1/now as the current frame
		// rate.
		this.now = delta;
		
		for ( int i = 0; i < starts.Length; i++ )
		{
			// Frames where a window rolls over are not sampled. On the first frame every start is
			// 0, so each finite slot resets before it counts anything.
			if ( now > starts[i] + intervals[i] )
			{
				ResetCounter(i);
				continue;
			}
			
			if ( delta < _mins[i] ) _mins[i] = delta;
			if ( delta > _maxs[i] ) _maxs[i] = delta;
			
			// Running mean in double: old mean times count, plus the new delta, divided by the new
			// count. Example: a mean of 0.02 over 3 frames plus a 0.04 frame gives (0.06 + 0.04) /
			// 4 = 0.025.
			double avg = ((double) _frames[i] * _avgs[i] ) + delta;
			avg /= ++_frames[i];
			
			_avgs[i] = (float) avg;
		}
	}
	
	void OnGUI()
	{
		if ( !isActive ) return;

		DownloadManager M = DownloadManager.Get();
		
		int n = 0;
		
		// Each label sits 15 pixels below the last, counted by n, so the rows stack down the
		// screen.
		GUI.Label(new Rect( 20, 20 + n * 15, 700, 20 ), System.String.Format(
			"Downloaded {0:0,0} bytes over {1:0,0.0} seconds, cached {2:0,0} bytes over {3:0,0.0} seconds.",
			M.GetTotalBytesDownloaded(), M.GetTotalTimeDownloading(), M.GetTotalNotDownloaded(),
			M.GetTotalTimeNotDownloading()) );
		n++;
		
		GUI.Label(new Rect( 20, 20 + n * 15, 700, 20 ), System.String.Format(
			"Average speed per file: {0:0,0.0} bytes per second, {1:0,0.0} from downloads, {2:0,0.0} from cache.",
			M.GetAverageSpeed(), M.GetAverageDownloadSpeed(), M.GetAverageCacheSpeed()) );
		n++;
		
		GUI.Label(new Rect( 20, 20 + n * 15, 700, 20 ), System.String.Format(
			"Running at {0:0.0} frames per second, {1:0.000} delta. {2}", 1 /now, now, starts.Length) );
		n++;

		for ( int i = 1; i < starts.Length; i++ )
		{
			GUI.Label(new Rect( 20, 20 + n * 15, 700, 20 ), System.String.Format(
				"{0} second sample: {1} frames, {2:0.0} frames per second, {3:0.000} min, {4:0.000} max.",
				intervals[i], frames[i], 1 / avgs[i], mins[i], maxs[i]) );
			n++;
		}
		
		GUI.Label(new Rect( 20, 20 + n * 15, 700, 20 ), "Active Downloads (url, progress):" );
		n++;
		
		Download[] active = M.DownloadList;
		
		if ( active != null )
		for ( int i = 0; i < active.Length; i++ )
		{
			string s = active[i].ToString();
			GUI.Label(new Rect( 20, 20 + n * 15, 700, 20 ), s );
			n++;
		}

		string[] queue = M.DownloadQueue;
		// The queue names and priorities come from the same sorted array, so index i in both
		// refers to the same download.
		float[] values = M.DownloadQueuePriorities;

		if ( queue != null )
		{
			GUI.Label(new Rect( 20, 20 + n * 15, 700, 20 ), "Download Queue (url, value) (" + queue.Length + "):");
			n++;
			for ( int i = 0; i < queue.Length; i++ )
			{
				GUI.Label(new Rect( 20, 20 + n * 15, 700, 20 ), "   " + i + ". " + queue[i] + " (" + values[i] + ")");
				n++;
			}
		}

		string[] bqueue = M.WaitingQueue;
		float[] bvalues = M.WaitingQueuePriorities;

		if ( bqueue != null )
		{
			GUI.Label(new Rect( 20, 20 + n * 15, 700, 20 ), "Waiting Blobs (url, value) (" + bqueue.Length + "):");
			n++;
			for ( int i = 0; i < bqueue.Length; i++ )
			{
				GUI.Label(new Rect( 20, 20 + n * 15, 700, 20 ), "   " + i + ". " + bqueue[i] + " (" + bvalues[i] + ")");
				n++;
			}
		}
	}
}

public class DownloadManager
{
	#region Internals...
	/// <summary>
	/// Tracks one required download and reports back through a weak reference, so it does not hold
	/// the manager alive.
	/// </summary>
	private class RequiredDownload
	{
		private System.WeakReference	downloadManager;
		private string					url;
		
		public WWW						www;
		
		public RequiredDownload(DownloadManager manager, string uri)
		{
			downloadManager = new WeakReference(manager);
			url = uri;
		}
		
		/// <summary>
		/// Any failure marks the whole required set as failed. The remaining count is left
		/// unchanged.
		/// </summary>
		public void failed(Download download)
		{
			Console.Get().Write("Failed to fetch required download at '" + url + "', aborting", false);
			(downloadManager.Target as DownloadManager)._requiredFailed = true;
		}
		
		/// <summary>
		/// Keeps the WWW so a later AddDownload for the same URL can be answered from it without
		/// downloading again.
		/// </summary>
		public void success(Download download, WWW www)
		{
			(downloadManager.Target as DownloadManager)._remainingRequired--;
			this.www = www;
		}
	}
	#endregion

	public CacheManager cacheManager = new CacheManager();
	
	private string _cache;

	// Cumulative counters
	private long totalDownloaded = 0;
	private long totalCached = 0;
	/// <summary>
	/// Tiny starting values keep the speed divisions from dividing by zero before any download
	/// finishes.
	/// </summary>
	private float totalDownloadTime = 0.00000000000000000001f; // Prevent division by zero, it's such a small number that the output will be pracically the same
	private float totalCachedTime = 0.00000000000000000001f;
	
	private Dictionary<string, Download> activeDownloads = new Dictionary<string, Download>();
	
	[ExposedMember]
	public int maxDownloads = 12;
	
	private Dictionary<string, Download> normalQueue = new Dictionary<string, Download>();
	private Dictionary<string, BlobDownload> waitingBlobs = new Dictionary<string, BlobDownload>();
	private Dictionary<string, FetchBlobDownload> waitingFetches = new Dictionary<string, FetchBlobDownload>();
	
	private Download[] queue;
	private Download[] waiting;
	
	private Dictionary<string, RequiredDownload> requiredDownloads = new Dictionary<string, RequiredDownload>();
	private BlobIdDownload blodIdFetcher;

	private Dictionary<string, string> blobHandlers = new Dictionary<string, string>();
	private Dictionary<string, string> fetchBlobHandlers = new Dictionary<string, string>();
	
	private int progressDownloaded;

	private int _remainingRequired;
	private bool _requiredFailed;
	
	[ExposedMember]
	public bool detailedLogs;
	
	[ExposedMember]
	public float cacheDelay = 0.05f;
	
	private static DownloadManager instance = null;
	
	/// <summary>
	/// The first call also sets detailedLogs and the cache directory. Later calls just return the
	/// same instance.
	/// </summary>
	public static DownloadManager Get()
	{
		if ( instance == null ) 
		{
			instance = new DownloadManager();
			
			instance.detailedLogs = Explorer.Application.Get().debugPrint;
			
			instance.cache = CacheManager.GetCacheDirectory();
		}
		
		return instance;
	}
	
	[ExposedFunction]
	public void ResetProgress()
	{
		progressDownloaded = 0;
	}
	
	[ExposedFunction]
	public float GetProgress()
	{
		// Progress is finished downloads plus the partial progress of active ones, divided by
		// every known download. Example: 3 finished, 2 active at 0.5 each, and 5 queued gives (3 +
		// 1) / 10 = 0.4.
		float progress = 0;
		
		foreach ( Download d in activeDownloads.Values )
		progress += d.Progress();
		
		int total = progressDownloaded;
		total += activeDownloads.Count;
		total += normalQueue.Count;
		total += waitingBlobs.Count;
		total += waitingFetches.Count;
		
		// With nothing counted, report complete instead of dividing by zero.
		if ( total == 0 ) return 1;
		
		return ( progressDownloaded + progress ) / total;
	}
	
	/// <summary>
	/// The path to the download cache, or null if we don't have one.
	/// </summary>
	public string cache
	{
		get
		{
			return _cache;
		}
		set
		{
			// A null value is ignored and the old cache stays. A path that does not exist, or a
			// cache manager that fails Init, leaves the cache null, which turns off blob handling
			// in AddDownload.
			if ( value == null ) return;
			
			string newCache = value;
			// Forward slashes become the platform separator before the existence check.
			newCache = newCache.Replace('/', Path.DirectorySeparatorChar);
			
			_cache = newCache;
			
			if ( !Directory.Exists(newCache) )
			{
				_cache = null;
			}
			else
			{
				if ( !cacheManager.Init() )
					_cache = null;
			}
		}
	}
	
	/// <summary>
	/// The total number of required downloads, regardless of cache status.
	/// </summary>
	public int totalRequired
	{
		get
		{
			return requiredDownloads.Count;
		}
	}
			
	/// <summary>
	/// The number of required downloads that haven't downloaded yet.
	/// </summary>
	public int remainingRequired
	{
		get
		{
			return _remainingRequired;
		}
	}
	
	public bool requiredFailed
	{
		get
		{
			return _requiredFailed;
		}
	}
	
	#region Sizes of different queues...
	/// <summary>
	/// How many downloads are active.
	/// </summary>
	[ExposedMember]
	public int numOfDownloads
	{
		get
		{
			return activeDownloads.Count;
		}
	}
	
	[ExposedMember]
	public int numInQueue
	{
		get
		{
			return normalQueue.Count + waitingBlobs.Count + waitingFetches.Count;
		}
	}
	
	[ExposedMember]
	public int numInCache
	{
		get
		{
			return 0;
		}
	}
	#endregion

	#region Performance counters...
	/// <summary>
	/// Returns the number of bytes actually downloaded by the client.
	/// </summary>
	[ExposedFunction]
	public long GetTotalBytesDownloaded()
	{
		return totalDownloaded;
	}
	
	/// <summary>
	/// Returns the number of bytes written to the cache without using client bandwidth.
	/// </summary>
	[ExposedFunction]
	public long GetTotalNotDownloaded()
	{
		return totalCached;
	}
	
	/// <summary>
	/// Returns the total amount of time spent downloading.
	/// </summary>
	[ExposedFunction]
	public float GetTotalTimeDownloading()
	{
		return totalDownloadTime;
	}
	
	/// <summary>
	/// Returns the total amount of time spent writing to the cache.
	/// </summary>
	[ExposedFunction]
	public float GetTotalTimeNotDownloading()
	{
		return totalCachedTime;
	}
	
	/// <summary>
	/// Returns the average bytes downloaded per second while downloading.
	/// </summary>
	[ExposedFunction]
	public float GetAverageDownloadSpeed()
	{
		return totalDownloaded / totalDownloadTime;
	}
	
	/// <summary>
	/// Returns the average bytes downloaded per second while writing a cached file.
	/// </summary>
	[ExposedFunction]
	public float GetAverageCacheSpeed()
	{
		return totalCached / totalCachedTime;
	}
	
	/// <summary>
	/// Returns the average number of bytes downloaded/cached per second.
	/// </summary>
	[ExposedFunction]
	public float GetAverageSpeed()
	{
		return ( totalDownloaded + totalCached ) / ( totalDownloadTime + totalCachedTime );
	}
	
	public string[] DownloadQueue
	{
		get
		{
			if ( queue == null || queue.Length < 1 )
				return null;
			
			string[] list = new string[queue.Length];
			
			for ( int i = 0; i < queue.Length; i++ )
			{
		    	// Finds each URL by matching the object in the dictionary, so the cost grows with
		    	// the square of the queue size. This is only used by the overlay.
		    	foreach ( KeyValuePair<string, Download> pair in normalQueue )
          			if ( pair.Value == queue[i] )
               		{
               			list[i] = pair.Key;
                   		break;
					}
			}
			
			return list;
		}
	}

	public float[] DownloadQueuePriorities
	{
		get
		{
			if ( queue == null || queue.Length < 1 )
				return null;
			
			float[] list = new float[queue.Length];
			
			for ( int i = 0; i < queue.Length; i++ )
				list[i] = queue[i].priorityValue;
			
			return list;
		}
	}

	public string[] WaitingQueue
	{
		get
		{
			if ( waiting == null || waiting.Length < 1 )
				return null;
			
			string[] list = new string[waiting.Length];
			
			for ( int i = 0; i < waiting.Length; i++ )
			{
		    	foreach ( KeyValuePair<string, BlobDownload> pair in waitingBlobs )
          			if ( pair.Value == waiting[i] )
               		{
               			list[i] = pair.Key;
                   		break;
					}
			}
			
			return list;
		}
	}

	public float[] WaitingQueuePriorities
	{
		get
		{
			if ( waiting == null || waiting.Length < 1 )
				return null;
			
			float[] list = new float[waiting.Length];
			
			for ( int i = 0; i < waiting.Length; i++ )
				list[i] = waiting[i].priorityValue;
			
			return list;
		}
	}


	public Download[] DownloadList
	{
		get
		{
			if ( activeDownloads.Count < 1 ) return null;
			
			Download[] dl = new Download[activeDownloads.Count];
			
			int j = 0;
			foreach ( Download d in activeDownloads.Values )
				dl[j++] = d;
			
			return dl;
		}
	}
	#endregion
	
	public bool HasAnyBlobHandlers()
	{
		return fetchBlobHandlers.Count != 0 || blobHandlers.Count != 0;
	}
	
	public void AddBlobHandler( string replace, string store )
	{
		if ( replace.StartsWith("blob://") )
		{
			fetchBlobHandlers.Add( replace.Replace("blob://", "http://"), store );
			Console.Get().Write("'" + replace + "' -> '" + store + "' (redirect)", false);
		}
		else
		{
			blobHandlers.Add( replace, store );
			Console.Get().Write("'" + replace + "' -> '" + store + "' (replace)", false);
		}
	}
	
	public void AddNewBlobHandler( string replace, string store )
	{
	}

	/// <summary>
	/// Adds a download to the queue.
	/// </summary>
	/// <param name="url">File URl to download.</param>
	/// <param name="startDelegate">The first parameter is the Download object.</param>
	/// <param name="doneDelegate">First parameter is the Download object, second is the WWW.</param>
	/// <param name="failDelegate">First parameter is the Download object.</param>
	/// <param name="retries">The number of times needing to retry the download if there's an error in the downloaded file.
	/// Most sorts of file system error on the side of the game result in being unable to downlaod the file,
	/// so this is used only for content errors, unusually.</param>
	/// <param name="priority">Priority of this download relative to other downloads, most relevant during startup.</param>
	/// <param name="neverCache">Download directly instead of from a cache service or cached file.</param>
	/// <param name="keepExt">For fetch blob downloads, keep the old extension instead of the new (redirect's) extension.</param>
	/// <param name="customData">Place things in here to use them later.</param>
	public void AddDownload( DownloadQueueLocation location, DownloadPriority priority, string url, DownloadStartDelegate startDelegate, DownloadDoneDelegate doneDelegate, DownloadFailDelegate failDelegate, int retries = 3, bool neverCache = false, bool keepExt = false, Dictionary<string, string> customData = null )
	{
		// There are three types:  Download, which downloads a file from the web.
		// BlobDownload, which downloads a file from the cache, if it's there.
		// FetchBlobDownload, which runs a search to find which file in the cache if it's there.
		
		if ( url.Trim() == string.Empty )
		{
			Console.Get().Write("DownloadManager asked to download empty string URL.", false);
			return;
		}
		
		// Once every required download is done, a later request for a required URL gets the stored
		// WWW straight away and uses up that entry. The manager passes null as the Download.
		if ( requiredDownloads.ContainsKey(url) && remainingRequired < 1 )
		{
			try
			{
				if ( doneDelegate != null ) doneDelegate( null, requiredDownloads[url].www );
			}
			catch (Exception e)
			{
				Console.Get().Write("Failed to download '" + url + "': " + e, false);
				if ( failDelegate != null ) failDelegate( null );
			}
			
			requiredDownloads.Remove(url);
			return;
		}

		#region Determine the download type...
		string blobHandler = null;
		// The last matching prefix in dictionary order wins, not the longest one. Both lookups are
		// skipped when there is no cache or neverCache is set.
		if ( !neverCache && cache != null )
		foreach ( string s in fetchBlobHandlers.Keys )
			if ( url.StartsWith(s) )
		{
			blobHandler = s;
		}
		
		string replaceHandler = null;
		if ( !neverCache && cache != null )
		foreach ( string s in blobHandlers.Keys )
			if ( url.StartsWith(s) )
		{
			replaceHandler = s;
		}
		#endregion

		#region Update priorities if already downloading...
		// A URL already known in any queue is not duplicated. Its priority and retries are
		// overwritten and the new delegates are chained on.
		if ( activeDownloads.ContainsKey(url) )
		{
			if ( detailedLogs )
				Console.Get().Write("'" + url + "' already downloading, adding delegates.", false);
			
			activeDownloads[url].priority = priority;
			activeDownloads[url].triesLeft = retries;
			
			if ( startDelegate != null ) 	activeDownloads[url].startDelegates += startDelegate;
			if ( doneDelegate != null ) 	activeDownloads[url].doneDelegates += doneDelegate;
			if ( failDelegate != null )		activeDownloads[url].failDelegates += failDelegate;
		}
		#endregion
		
		#region Update priorities if already in the normal queue...
		else if ( normalQueue.ContainsKey(url) )
		{
			if ( detailedLogs )
				Console.Get().Write("'" + url + "' already queued, adding delegates.", false);
			
			normalQueue[url].priority = priority;
			normalQueue[url].triesLeft = retries;
			
			if ( startDelegate != null )	normalQueue[url].startDelegates += startDelegate;
			if ( doneDelegate != null )		normalQueue[url].doneDelegates += doneDelegate;
			if ( failDelegate != null )		normalQueue[url].failDelegates += failDelegate;
			
			// Front moves it ahead of the current head of the sorted queue. The head is taken from
			// the last UpdateDownloadQueue, so it may be one frame old.
			if ( location == DownloadQueueLocation.Front )
				normalQueue[url].priorityValue = GetHighestPriorityValue() + 1;
		}
		#endregion
			
		#region Update priorities if it's a waiting blob...
		else if ( waitingBlobs.ContainsKey(url) )
		{
			if ( detailedLogs )
				Console.Get().Write("'" + url + "' already queued, adding delegates.", false);
			
			waitingBlobs[url].priority = priority;
			waitingBlobs[url].triesLeft = retries;
			
			if ( startDelegate != null )	waitingBlobs[url].startDelegates += startDelegate;
			if ( doneDelegate != null )		waitingBlobs[url].doneDelegates += doneDelegate;
			if ( failDelegate != null )		waitingBlobs[url].failDelegates += failDelegate;
			
			if ( location == DownloadQueueLocation.Front )
				waitingBlobs[url].priorityValue = GetHighestPriorityValue() + 1;
		}
		#endregion
			
		#region Update priorities if it's a waiting fetch...
		else if ( waitingFetches.ContainsKey(url) )
		{
			if ( detailedLogs )
				Console.Get().Write("'" + url + "' already queued, adding delegates.", false);
			
			waitingFetches[url].priority = priority;
			waitingFetches[url].triesLeft = retries;
			
			if ( startDelegate != null )	waitingFetches[url].startDelegates += startDelegate;
			if ( doneDelegate != null )		waitingFetches[url].doneDelegates += doneDelegate;
			if ( failDelegate != null )		waitingFetches[url].failDelegates += failDelegate;
			
			if ( location == DownloadQueueLocation.Front )
				waitingFetches[url].priorityValue = GetHighestPriorityValue() + 1;
		}
		#endregion
		
		#region Add a new download...
		else
		{
			Download d;

			#region Create new Download or BlobDownload or FetchBlobDownload
			// Replace handlers are checked before fetch handlers. The handler prefix is removed
			// from the URL before the download is built.
			if ( replaceHandler != null )
				d = new BlobDownload(url.Replace(replaceHandler, string.Empty), replaceHandler, cache,
					blobHandlers[replaceHandler], retries);
				
			else if ( blobHandler != null )
				d = new FetchBlobDownload(url.Replace(blobHandler, string.Empty), blobHandler, cache,
					fetchBlobHandlers[blobHandler], retries, keepExt);
				
			else
				d = new Download(url, url, retries);
			#endregion
			
			if ( customData != null )
			foreach ( KeyValuePair<string, string> p in customData )
				d.SetCustomData(p.Key, p.Value);
			
			d.priority = priority;
			
			// A new download gets plain assignment, because there are no delegates to chain to
			// yet.
			if ( startDelegate != null )	d.startDelegates = startDelegate;
			if ( doneDelegate != null )		d.doneDelegates = doneDelegate;
			if ( failDelegate != null )		d.failDelegates = failDelegate;
			
			#region What queue does it go in...
			if ( location == DownloadQueueLocation.Immediate )
			{
				// Immediate adds 10 instead of 1, so it beats Front entries added about the same
				// time. Blob kinds are marked to skip the normal queue once they resolve.
				d.priorityValue = GetHighestPriorityValue() + 10;
				
				if ( d as FetchBlobDownload != null )
				{
					(d as FetchBlobDownload).immediate = true;
					waitingFetches.Add(url, d as FetchBlobDownload);
				
					if ( detailedLogs )
					{
						Debug.LogWarning("FetchBlobDownload(AddDownload)");
						foreach ( KeyValuePair<string, FetchBlobDownload> entry in waitingFetches )
                		Debug.LogWarning("Entry(AddDownload):" + "\n" + entry.Key);
					}
				}
				else if ( d as BlobDownload != null )
				{
					(d as BlobDownload).immediate = true;
					waitingBlobs.Add(url, d as BlobDownload);
				}
				else
				{
					normalQueue.Add(url, d);
				}
			}
			else
			{
				d.priorityValue = ( location == DownloadQueueLocation.Front ) ? GetHighestPriorityValue() + 1 : 0;
				
				if ( d as FetchBlobDownload != null )
				{
					waitingFetches.Add(url, d as FetchBlobDownload);
				}
				else if ( d as BlobDownload != null )
				{
					waitingBlobs.Add(url, d as BlobDownload);
				}
				else
				{
					normalQueue.Add(url, d);
				}
			}
			#endregion
		}
		#endregion
	}
	
	/// <summary>
	/// Adds a required download and increments the count of required downloads.
	/// 
	/// Required downloads are used to keep the game from starting up when there are unfinished
	/// extremely important downloads, such as data files.  A download is considered required until
	/// it succeeds, at which point it's not required anymore.  If it's required and fails, the
	/// game is still frozen.
	/// </summary>
	/// <param name="url">File URl to download.</param>
	/// <param name="retries">The number of times needing to retry the download if there's an error in the downloaded file.
	/// Most sorts of file system error on the side of the game what it means that we can't download the file,
	/// so this is used only for content errors, unusually.</param>
	public void AddRequiredDownload( string url, int retries = 3, bool neverCache = false )
	{
		// A second request for the same URL is only logged, so the required count matches the
		// dictionary.
		if ( requiredDownloads.ContainsKey(url) )
		{
			Console.Get().Write("Duplicated required download: '" + url + "'", false);
			return;
		}

		RequiredDownload dr = new RequiredDownload(this, url);
		
		requiredDownloads.Add(url, dr);
		// Counted before AddDownload so remainingRequired is above zero, and the required shortcut
		// in AddDownload is not taken for this call.
		_remainingRequired++;

		AddDownload( DownloadQueueLocation.Immediate, DownloadPriority.Urgent, url, null,
			new DownloadDoneDelegate(dr.success), new DownloadFailDelegate(dr.failed),
			retries, neverCache );
	}
	
	private float GetHighestPriorityValue()
	{
		// Depends on queue having been sorted highest first in UpdateDownloadQueue. An empty or
		// unbuilt queue gives 0.
		return ( queue != null && queue.Length > 0 ) ? queue[0].priorityValue : 0;
	}
	
	public bool RemoveFromQueue( string url )
	{
		bool removed = false;
		
		if ( detailedLogs )
		{
			Debug.LogWarning("normalQueue(RemoveFromQueue)");
			foreach ( KeyValuePair<string, Download> entry in normalQueue )
			Debug.LogWarning(entry.Key + ": " + entry.Value.url);
			
			Debug.LogWarning("waitingBlobs(RemoveFromQueue)");
			foreach ( KeyValuePair<string, BlobDownload> entry in waitingBlobs )
			Debug.LogWarning(entry.Key + ": " + entry.Value.url);
			
			Debug.LogWarning("activeDownloads(RemoveFromQueue)");
			foreach ( KeyValuePair<string, Download> entry in activeDownloads )
			Debug.LogWarning("Entry(RemoveFromQueue):" + "\n" + entry.Key + "\n" + url);
		}
		
		// Checks every collection, not just the first match, and returns true if the URL was in
		// any of them.
		if ( activeDownloads.ContainsKey(url) )
		{
			activeDownloads[url].Cancel();
			activeDownloads[url].Dispose();
			activeDownloads.Remove(url);
			removed = true;
		}
		
		if ( normalQueue.ContainsKey(url) )
		{
			normalQueue[url].Cancel();
			normalQueue[url].Dispose();
			normalQueue.Remove(url);
			removed = true;
		}
		
		if ( waitingBlobs.ContainsKey(url) )
		{
			waitingBlobs[url].Cancel();
			waitingBlobs.Remove(url);
			removed = true;
		}
		
		if ( waitingFetches.ContainsKey(url) )
		{
			waitingFetches[url].Cancel();
			waitingFetches.Remove(url);
			removed = true;
		}
		
		return removed;
	}
	
	public bool IsDownloadRequested( string url )
	{
		return IsDownloadInQueue(url) || IsDownloading(url);
	}
	
	public bool IsDownloadInQueue( string url )
	{
		return normalQueue.ContainsKey(url) || waitingBlobs.ContainsKey(url) || waitingFetches.ContainsKey(url);
	}
	
	public bool IsDownloading( string url )
	{
		return activeDownloads.ContainsKey(url);
	}
	
	public float GetDownloadProgress( string url )
	{
		return activeDownloads.ContainsKey(url) ? activeDownloads[url].Progress() : 0;
	}
	
	/// <summary>
	/// Also moves waiting and queued downloads forward before active ones are checked, so downloads
	/// started this frame are checked too.
	/// </summary>
	public void CheckDownloads()
	{
		UpdateDownloadQueue();
		
		// Work with a copy, because active may be modified by each iteration.
		var urls = new List<string>( activeDownloads.Keys );
		
		foreach ( string url in urls )
		{
			bool remove = false;
			
			try
			{
				if ( activeDownloads[url].Check() )
					remove = true;
			}
			catch (DownloadException e)
			{
				Console.Get().Write("Failed to download '" + url + "': " + e.Message, false);
				remove = true;
			}
			
			if ( remove )
			{
				// Only blob downloads served from the cache count toward the cache totals.
				// Everything else counts as downloaded.
				if ( activeDownloads[url] as BlobDownload == null ||
					!(activeDownloads[url] as BlobDownload).fromCache )
				{
					totalDownloadTime += activeDownloads[url].timeTotal;
					totalDownloaded += activeDownloads[url].actualTotal;
				}
				else
				{
					totalCachedTime += activeDownloads[url].timeTotal;
					totalCached += activeDownloads[url].actualTotal;
				}

				activeDownloads.Remove(url);
				
				progressDownloaded++;
			}
		}
	}
	
	private void UpdateDownloadQueue()
	{
		float t = Time.deltaTime;

		// Waiting entries gain priority each second by their accrue rate. Example: High at 0.4 per
		// second for 5 seconds adds 2.0. Lowest never gains.
		foreach ( BlobDownload d in waitingBlobs.Values )
			d.priorityValue += GetAccrueRate(d.priority) * t;

		foreach ( FetchBlobDownload d in waitingFetches.Values )
			d.priorityValue += GetAccrueRate(d.priority) * t;
		
		foreach ( Download d in normalQueue.Values )
			d.priorityValue += GetAccrueRate(d.priority) * t;
		
		// Key snapshots are used because resolved entries are removed from these dictionaries
		// inside the loop.
		var waitingBlobCopy = new List<string>( waitingBlobs.Keys );
		
		foreach ( string s in waitingBlobCopy )
		{
			if ( waitingBlobs[s].CheckMove() )
			{
				// Immediate blobs go straight to active and skip the maxDownloads limit. Other
				// blobs join the normal queue.
				if ( waitingBlobs[s].immediate )
					activeDownloads.Add( s, waitingBlobs[s] );
				else
					normalQueue.Add( s, waitingBlobs[s] );
				
				waitingBlobs.Remove(s);
			}
			else if ( !waitingBlobs[s].blobidAssigned )
			{
				// Unresolved blobs are grouped into one shared lookup request, built from the
				// store of the first blob that needs one.
				if ( blodIdFetcher == null )
					blodIdFetcher = new BlobIdDownload( waitingBlobs[s].store + "get.py", 3 );

				blodIdFetcher.requests.Add(waitingBlobs[s]);
				waitingBlobs[s].blobidAssigned = true;
			}
		}
		
		var waitingFetchCopy = new List<string>( waitingFetches.Keys );
		
		foreach ( string s in waitingFetchCopy )
		{
			if ( waitingFetches[s].CheckMove() )
			{
				if ( waitingFetches[s].immediate )
					activeDownloads.Add( s, waitingFetches[s] );
				else
					normalQueue.Add( s, waitingFetches[s] );
				
				waitingFetches.Remove(s);
			}
		}

		// The grouped lookup goes out only after cacheDelay seconds from its start, so more blobs
		// can join the batch.
		if ( blodIdFetcher != null && Time.realtimeSinceStartup - blodIdFetcher.startTime > cacheDelay )
		{
			string url = blodIdFetcher.url;
			int i = 0;
			
			// The lookup URL may already be active from an earlier batch, so it gets a [n] prefix
			// to keep the dictionary key unique.
			while ( activeDownloads.ContainsKey(url) )
				url = "[" + ++i + "] " + blodIdFetcher.url;
			
			activeDownloads.Add( url, blodIdFetcher );
			
			blodIdFetcher = null;
		}
		
		queue = ArrayUtil<Download>.Create( normalQueue.Count );
		
		int k = 0;
		foreach ( Download d in normalQueue.Values )
			queue[k++] = d;
		
		// Sorted with Download.Comparison; GetHighestPriorityValue and the start loop treat index
		// 0 as the highest.
		System.Array.Sort(queue, Download.Comparison);

		waiting = ArrayUtil<Download>.Create( waitingBlobs.Count );
		
		k = 0;
		foreach ( Download d in waitingBlobs.Values )
			waiting[k++] = d;
		
		System.Array.Sort(waiting, Download.Comparison);

		// Starts queued downloads in priority order until maxDownloads are active. Each loop takes
		// the head out of the queue array, so the loop ends.
		while ( activeDownloads.Count < maxDownloads && queue.Length > 0 )
		{
			Download d = queue[0];

			foreach ( KeyValuePair<string, Download> pair in normalQueue )
				if ( pair.Value == d )
			{
				if ( detailedLogs )
					Console.Get().Write("Moving a queued download to active: '" + pair.Key + "'", false);

				activeDownloads.Add(pair.Key, pair.Value);
				normalQueue.Remove(pair.Key);
				ArrayUtil<Download>.Remove(ref queue, d);
				break;
			}
		}
	}

	private float GetAccrueRate( DownloadPriority priority )
	{
		if ( priority == DownloadPriority.Lowest )		return 0;
		if ( priority == DownloadPriority.Low )			return 0.1f;
		if ( priority == DownloadPriority.Medium )		return 0.25f;
		if ( priority == DownloadPriority.High )		return 0.4f;
		if ( priority == DownloadPriority.Urgent )		return 0.6f;
		
		// Any priority not listed accrues at the Medium rate.
		return 0.25f;
	}

	/// <summary>
	/// Blob downloads report their actual URL; other downloads report the URL that was requested.
	/// Returns null if the WWW belongs to no active download.
	/// </summary>
	public string GetURL( WWW target )
	{
		foreach ( Download d in activeDownloads.Values )
			if ( d.webObject == target )
		{
			BlobDownload bd = d as BlobDownload;
			
			if ( bd != null )
				return bd.actualUrl;
			else
				return d.requestedUrl;
		}
		
		return null;
	}
}
