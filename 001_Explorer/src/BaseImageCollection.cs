/*
 * Keeps a static, name-keyed registry of BaseImageLayer objects and sends playback commands (fade,
 * play, pause, seek, rate, fps, loop, load) to the VideoBase each layer exposes. Build creates the
 * host GameObject; its Awake stores the singleton that Get returns, and Build then attaches the
 * OSC components. On Start the instance fills a list of DDS frame folders. The space key, or a
 * NextVideo call, then steps through that list, loads the chosen folder into the layer named by
 * layerNameDDS and fades it in.
 */
using UnityEngine;

using System.Collections.Generic;
using Common.Xml;



class BaseImageCollection : MonoBehaviour
{
	
	/// <summary>
	/// Folder paths gathered in Start; NextVideo picks from them by position.
	/// </summary>
	public List<string> autoPlayListDDS = new List<string>();
	/// <summary>
	/// Current position in autoPlayListDDS; NextVideo moves it by its offset.
	/// </summary>
	int index = 0;
	public const string layerNameDDS = "specialVideoElement";
	/// <summary>
	/// Set by Awake; Get returns null until a BaseImageCollection component has woken.
	/// </summary>
	static BaseImageCollection singleton;
	

	public static List<string> errors = new List<string>();
	/// <summary>
	/// Static, so every caller shares one registry that outlives any single component; keys are
	/// layer names, with one layer per name.
	/// </summary>
	static Dictionary<string, BaseImageLayer> videoLayers = new Dictionary<string, BaseImageLayer>();
	
	
	
	public static GameObject Build()
	{
		// On an active GameObject, AddComponent runs Awake at once, so the singleton is already
		// set when Build returns.
		GameObject go = new GameObject("@@BaseImageCollection");
		go.AddComponent<BaseImageCollection>();
		
		
		if (Explorer.Application.Get().debugPrint)
		{
			L.Log("VideoFeatureSupport.FeatureList = " + VideoFeatureSupport.FeatureList);
		}
		
		
		go.AddComponent<Osc>();
		OSCReceiver osc = go.AddComponent<OSCReceiver>();
		// With networking off, the OSCReceiver stays but is marked offline, and no UDP or web
		// server component is added.
		if (Explorer.SettingsManager.useOSCNetworking)
		{
		osc.online = true;
		
			go.AddComponent<UDPPacketIO>();
			go.AddComponent<OSCWebServer>();
		}
		else
		{
			osc.online = false;
		}
		return go;
	}
	public static bool ContainsLayer(string s)
	{
		return videoLayers.ContainsKey(s);
	}
	/// <summary>
	/// Throws KeyNotFoundException for an unknown name; callers should check ContainsLayer first.
	/// </summary>
	[EcmaScript.ExposedFunction]
	public static BaseImageLayer GetLayer(string s)
	{
		return videoLayers[s];	
	}

	/// <summary>
	/// Returns null both for an unknown name and for a layer whose video chain is not connected.
	/// </summary>
	public static VideoBase GetVideoBase(string s)
	{
		if (videoLayers.ContainsKey(s))
		{
			return videoLayers[s].vb;	
		}
		else
		{
			return null;
		}
	}
	public static void SetLayer(string s, BaseImageLayer vl)
	{
			// A duplicate name replaces the earlier layer; the warning is the only sign of it.
			if ( ContainsLayer(s) ) 
			{
				L.LogWarning("Warning, overwriting BaseImageLayer layer.  Make sure BaseImageLayer names are unique" + s);
			}
			videoLayers[s] = vl;	
	}
	public static void RemoveLayer(string s)
	{
			// Dictionary lookups throw on a null key, so null and empty names are ignored here.
			if (s == null || s == string.Empty) return;
			
			if (ContainsLayer(s))
			{
				videoLayers.Remove (s);
			}
	}
	
	public static int nLayers
	{
		get
		{
		return videoLayers.Count;	
		}
	}
	
	void Awake ()
	{
		singleton = this;
	}
	public static BaseImageCollection Get ()
	{
		return singleton;
	}
	
	public static void FadeTo(string name, float opacity, float duration)
	{
		// The same guard opens each command below: an unknown name logs a warning and returns
		// without touching any video.
		if (videoLayers == null || !videoLayers.ContainsKey(name))
		{
			L.LogWarning ("Video Layer " + name + " not found ");
			return;
		}
		BaseImageLayer l = videoLayers[name];
		
		FadeHelper fadeHelper = l.f;
		
		// Each layer gets one FadeHelper, created on the CoroutineManager's GameObject and cached
		// in the layer's f field for later fades.
		if (null == fadeHelper)
		{
			l.f = fadeHelper = CoroutineManager.Get().gameObject.AddComponent<FadeHelper>();
			fadeHelper.moviePlayer = l.baseImage;
		}

		// Stopping earlier coroutines first makes a new fade replace one in progress instead of
		// running beside it.
		fadeHelper.StopAllCoroutines();
		fadeHelper.StartCoroutine(fadeHelper.SlowFadeCoroutine(name, opacity, duration));
		
	}
	
	public static void Stop(string name)
	{
		if (videoLayers == null || !videoLayers.ContainsKey(name))
		{
			L.LogWarning ("Video Layer " + name + " not found ");
			return;
		}
		VideoBase vb = videoLayers[name].vb;
		if (vb != null)
		{
			// Stop only pauses, so the playback position is kept.
			vb.Pause();
		}
	}
	public static void Load(string name, string filename, System.Action onComplete, System.Action onCanceled)
	{
		if (videoLayers == null || !videoLayers.ContainsKey(name))
		{
			L.LogWarning ("Video Layer " + name + " not found ");
			// An unknown layer still calls onCanceled, so a caller waiting on the callbacks hears
			// back.
			if (onCanceled != null) onCanceled();
			return;
		}
		VideoBase vb = videoLayers[name].vb;
		if (vb != null)
		{
			// A filename of three characters or fewer loads nothing: the current video resumes and
			// onComplete fires at once. Example: "" or "a.b" only resume play.
			if (filename.Length > 3)
			{
				vb.filename = filename;
				// The stop-and-load coroutine runs on the CoroutineManager, receives both
				// callbacks and ends in the Playing state.
				CoroutineManager.Get().StartCoroutine(vb.CoroutineStopAndLoad(VideoBase.State.Playing, onComplete, onCanceled));
			}
			else
			{
				vb.Play();
				if (onComplete != null) onComplete();
			}
		}
		else
		{
			if (onCanceled != null) onCanceled();
			Debug.LogWarning("TODO: try loading as image");
		}
	}
	public static void Play(string name)
	{
		if (videoLayers == null || !videoLayers.ContainsKey(name))
		{
			L.LogWarning ("Video Layer " + name + " not found ");
			return;
		}
		VideoBase vb = videoLayers[name].vb;
		if (vb != null)
		{
			vb.Play();
		}
		else
		{
			L.LogWarning("video layer " + name + " found, but videoBase not connected");
		}
	}
	
	
	public static void Seek(string name, float t)
	{
		if (videoLayers == null || !videoLayers.ContainsKey(name))
		{
			L.LogWarning ("Video Layer " + name + " not found ");
			return;
		}
		VideoBase vb = videoLayers[name].vb;
		if (vb != null)
		{
			vb.Seek(t);
		}
	}
	public static void SetRate(string name, float t)
	{
		if (videoLayers == null || !videoLayers.ContainsKey(name))
		{
			L.LogWarning ("Video Layer " + name + " not found ");
			return;
		}
		VideoBase vb = videoLayers[name].vb;
		if (vb != null)
		{
			vb.SetRate(t);
		}
	}
	
	public static void SetFPS(string name, float t)
	{
		if (videoLayers == null || !videoLayers.ContainsKey(name))
		{
			L.LogWarning ("Video Layer " + name + " not found ");
			return;
		}
		VideoBase vb = videoLayers[name].vb;
		if (vb != null)
		{
			vb.SetFPS(t);
		}
	}

	
	public static void SetVideoAsLoading(string name)
	{
		if (videoLayers == null || !videoLayers.ContainsKey(name))
		{
			L.LogWarning ("Video Layer " + name + " not found ");
			return;
		}
		BaseImageLayer il = videoLayers[name];
		// The texture is marked as loading only while both downloadingVideo and newVideo are set
		// on the layer.
		if (il.downloadingVideo && il.newVideo)
		{
			VideoBase vb = il.vb;
			if (vb != null)
			{
				vb.TextureMarkAsLoading();
			}
		}
	}
	
	public static void SetVideoAsFailed(string name)
	{
		if (videoLayers == null || !videoLayers.ContainsKey(name))
		{
			L.LogWarning ("Video Layer " + name + " not found ");
			return;
		}
		VideoBase vb = videoLayers[name].vb;
		if (vb != null)
		{
			vb.TextureMarkAsFailed();
		}
	}
	
	public static void SetIsLooping(string name, bool isLooping)
	{
		if (videoLayers == null || !videoLayers.ContainsKey(name))
		{
			L.LogWarning ("Video Layer " + name + " not found ");
			return;
		}
		VideoBase vb = videoLayers[name].vb;
		if (vb != null)
		{
			vb.loop = isLooping;
		}
	}



	void Start ()
	{
		string playlistFolder = "$EARTHAUTOPLAYLIST";
		
		
		playlistFolder =DirectoryExtensions.SanitizeDirectoryNameTURL( Explorer.Application.Get().ProcessUrl(playlistFolder) );
		// If the processed path still contains the token, a fixed local folder is used instead.
		if (playlistFolder.Contains("$EARTHAUTOPLAYLIST")) playlistFolder = "file:///E:/Mitebex/EarthAutoPlayListDDS";
		
		autoPlayListDDS.AddRange(DirectoryExtensions.SanitizeAndFindSubDirectoriesWitFilesOfType(playlistFolder, "*.dds"));
		
	}
	
	void Update()
	{
		// Space advances the DDS layer by one playlist entry.
		if (Input.GetKeyDown(KeyCode.Space)) NextVideo(layerNameDDS, 1);	
	}

	public static void NextVideo(string layerName, int offset)
	{
		if (videoLayers == null || !videoLayers.ContainsKey(layerName))
		{
			L.LogWarning("Video Layer " + layerName + " not found ");
			return;
		}
		// Works through the singleton, so it needs Awake to have run first; with an empty playlist
		// it does nothing.
		if (Get().autoPlayListDDS.Count>0)
		{
			Get().index = Get().index + offset;
			Get().index = MathExtensions.Negmod(Get().index, Get().autoPlayListDDS.Count);
			// The load is started with no callbacks, then the layer fades to full opacity over one
			// second.
			Load(layerName, Get().autoPlayListDDS[Get().index], null, null);
			FadeTo(layerName, 1.0f, 1.0f);
		}
	}
	public static void AutoFPS(string layerName)
	{
		// An unknown name throws in the lookup below and ends in the catch, where it is logged as
		// a warning.
		try 
		{
			BaseImageLayer l = videoLayers[layerName];
			if (l == null) 
			{
				L.LogWarning("AutoFPS(): Layer not found " +  layerName);
				return;
			}
			VideoBase vb = videoLayers[layerName].vb;
			if (vb != null)
			{
				// The exact-type test skips subclasses of VideoDDS.
				if (vb.GetType() == typeof( VideoDDS) )
				{
					VideoDDS vd = vb as VideoDDS;
					// The frame count sets the rate: under 4 frames gives 0.5 fps, under 10 gives
					// 1, under 30 gives 2, and otherwise 5. Example: 12 frames play at 2 fps, so
					// the clip lasts 6 seconds.
					if (vd.ddsFrames.Length < 4)
					{
						Debug.Log("< 4 frames");
						vd._fps = 0.5f;	
					}
					else if (vd.ddsFrames.Length < 10 )
					{
						Debug.Log("< 10 frames");
						vd._fps = 1.0f;	
					}
					else if (vd.ddsFrames.Length < 30 )
					{
						Debug.Log("< 30 frames");
						vd._fps = 2.0f;	
					}
					else
					{
						Debug.Log ("Full frames");
						vd._fps = 5.0f;	
					}

				}
			}
			
		} catch (System.Exception e) { L.LogWarning("Caught exception in AutoFPS( " + layerName + " ): " + e.Message); }
		
	}

}
