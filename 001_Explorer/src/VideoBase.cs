/*
 * Holds the playback state, settings and load flow shared by video players, and leaves the real
 * player to subclasses. A load goes through CoroutineStopAndLoad, which cancels the previous load
 * and runs the subclass's CoroutineLoad. That coroutine reports back through OnLoadStart,
 * OnLoadSuccess or OnLoadFail, which set loadingState and reapply the loop and rate settings.
 * Until a video texture exists, texture returns a preloaded still image fetched with WWW, or a
 * transparent texture. Filenames pass through a static replace function and have backslashes
 * turned into forward slashes. ApplyNewTexture copies the current texture to every material on the
 * connected renderers.
 */
using UnityEngine;

using Explorer.Document.Content;

using System.Collections;
using System.Collections.Generic;

using System;
using Common.Xml;
using Explorer;
using EcmaScript;
using CoroutineExtensions;

[Serializable]
public abstract class VideoBase {
	public delegate string ReplaceFilenameFunction(string input);

	public static ReplaceFilenameFunction replaceFilenameFunction = null;

	[ExposedMember]
	public virtual float volume {
		get {
			return _volume;
		}
		set {
			_volume = value;
		}
	}
	
	private Texture2D loadingTexture;
	private bool loadingTextureValid = false;
	private CoroutineExtensions.Coroutine<int> currentLoadPreloadTextureCoroutine = null;

	protected void ApplyState(State nextPlayState) {
		// The state is stored first; only Playing triggers Play, and a Paused state just records
		// the value.
		state = nextPlayState;
		switch(nextPlayState) {
			case State.Paused:
				break;
			case State.Playing:
				Play();
				break;
		};
	}
	
	[ExposedFunction]
	public void RewindAndPlay() {
		Rewind();
		Play();
	}
	
	[ExposedFunction]
	public virtual void Pause() {
		// The event fires only on an actual change, so pausing twice raises it once.
		if (state != State.Paused) {
			state = State.Paused;
			CallEvent(onEventPause);
		}
	}
	
	[ExposedFunction]
	public virtual void Play() {
		// Spaces are encoded, e.g. "my clip.mp4" becomes "my%20clip.mp4"; later calls find no
		// spaces left, and the setter runs the replace function again.
		filename = filename.Replace(" ", "%20");

		if(state != State.Playing) {
			state = State.Playing;
			
			CallEvent(onEventPlay);
		}
	}
	[ExposedMember]
	public virtual bool loop {
		get {
			return _loop;
		}
		set {
			_loop = value;
		}
	}
	
	public bool videoDownloaded = false;
	
	private float _volume = 1f;
	
	private bool _loop = true;
	
	protected string lastLoaded = string.Empty;
	
	TextureWrapMode _wrapMode = TextureWrapMode.Clamp;
	
    public void TextureMarkAsLoading() {
        loadingState = LOADINGSTATE.LOADING;
    }

    public void TextureMarkAsFailed() {
        loadingState = LOADINGSTATE.LOADEDFAILED;
    }

	// uses TryPreLoad to check if the video can be load in correctly to sometimes save some resource
	protected virtual bool TryPreLoadChecks(State nextPlayState) {
		// Loading the same filename again skips the reload: the state is reapplied and success or
		// failure follows isReadyToPlay, and false tells the caller to stop.
		if(lastLoaded == filename) {
			ApplyState(nextPlayState);
			if(isReadyToPlay) {
				OnLoadSuccess();
			} else {
				OnLoadFail();
			}
			return false;
		}
		
		// Recorded before the empty check, so a second load with an empty name takes the branch
		// above.
		lastLoaded = filename;
		
		if(filename.IsNullOrEmpty()) {
			OnLoadFail();
			return false;
		}
		
		return true;
	}

	[ExposedFunction]
	public void PreloadTexture_Load(string filenameURL) {
		// Cancels any running fetch first, so only the newest URL can fill loadingTexture.
		PreloadTexture_Invalidate();	
		currentLoadPreloadTextureCoroutine = CoroutineManager.Get().StartCoroutine<int>(CoroutineLoadPreloadTexture(filenameURL));
	}

	[ExposedFunction]
	public void PreloadTexture_Invalidate() {
		if(currentLoadPreloadTextureCoroutine != null) {
			currentLoadPreloadTextureCoroutine.Cancel();
			currentLoadPreloadTextureCoroutine = null;
		}
		loadingTextureValid = false;
	}

	private IEnumerator CoroutineLoadPreloadTexture(string filenameURL) {
		filenameURL = replaceFilenameFunction(filenameURL).Replace("\\", "/");

		loadingTextureValid = false;

		WWW wwwloader = new WWW(filenameURL);
			
		yield return wwwloader;
			
		try {
			if(wwwloader.error == null) {
				// The first fetch creates the texture; later fetches load into the same object
				// instead of making a new one.
				if(loadingTexture == null) {
					loadingTexture = wwwloader.texture;
				} else {
					wwwloader.LoadImageIntoTexture(loadingTexture);					
				}
				// Marked valid only when the download had no error, so texture switches to it only
				// after a complete load.
				if(loadingTexture != null) {
					loadingTextureValid = true;
				}
			} else {
				if(wwwloader.error != null) {
					L.LogError("download error " + wwwloader.error + " on file " + filenameURL);
				} else if(wwwloader.texture == null) {
					L.LogError("texture null on file " + filenameURL);
				}
			}
		} catch(Exception) {
			loadingTextureValid = false;
		}
		// The loader is disposed on both paths because the try block catches any exception.
		wwwloader.Dispose();
	}
 
	public virtual Texture texture {
        get {
			if(loadingTextureValid) {return loadingTexture;}//Use the preloaded texture if available.
            return TextureExtensions.transparentTexture; //The image is on a texture
        }
	}
	
	[ExposedMember]
	public virtual int width {
		get {
			if (texture != null) {
				return texture.width;
			} else {
				return 0;
			}
		}
	}
	
	[ExposedMember]
	public virtual int height {
		get {
			if (texture != null) {
				return texture.height;
			} else {	
				return 0;
			}
		}
	}

	[ExposedMember]
	public abstract int durationFrames{ get; }
	[ExposedMember]
	public abstract float durationSeconds{ get; }
	[ExposedMember]
	public abstract int timeFrames{ get; }
	[ExposedMember]
	public abstract float timeSeconds{ get; }
	[ExposedMember]
	public abstract float timeUnitless{ get; set;}
	public abstract bool isReadyToPlay{ get; }
	[ExposedMember]
	public bool isPlaying {
		get {
			return state == State.Playing;
		}	
	}
	
	public TextureWrapMode wrapMode {
		get {
			return _wrapMode;
		}
		set {
			// Also applied at once to the current texture; OnTextureChange applies it to later
			// textures.
			_wrapMode = value;
			if (texture != null) {
				texture.wrapMode = value;
			}
		}
	}

	public void OnTextureChange() {
		if (texture != null) {
			// The wrap mode is set only when the texture object changes, not on every call.
			if(onTextureChange_oldTexture != texture) {
				texture.wrapMode = wrapMode;
			} 
		}
		onTextureChange_oldTexture = texture;
	}
	
	[ExposedFunction]
	public virtual void Rewind() {}
	
	[ExposedFunction]
	public virtual void Seek(float position) {}
	
	public enum State {
		Playing,
		Paused
	}
	
	[System.Diagnostics.ConditionalAttribute("DEBUGLogWarning")]
	public void LogWarning(object format, params object[] paramList) {
		if (format is string) {
			L.LogWarning(filename+":"+string.Format(format as string, paramList));
		} else {
			L.LogWarning(filename+":"+format.ToString());
		}
	}

	private string _filename = string.Empty;
	public string filename { 
			get {
				return _filename;
			} 
			set {
				if (replaceFilenameFunction != null) {
					// Backslashes become forward slashes, e.g. "a\b.mp4" becomes "a/b.mp4".
					_filename = replaceFilenameFunction(value).Replace("\\","/");
				} else {
					L.Log("You need to set the VideoBase.replaceFilenameFunction delegate before this is called");
                    _filename = value != null ? value.Replace("\\","/") : null;
				}
			}
		}
	
	public float _rate = 1f;
	
	[ExposedFunction]
	public virtual void SetRate(float newRate) {
		_rate = newRate;
	}
		
	[ExposedFunction]
	public float GetRate() {
		return _rate;
	}
	
	public void RefreshRate() {
		SetRate(_rate);
	}
	
	public float _fps = 1f;
		
	public virtual void SetFPS(float newFPS) {
		_fps = newFPS;
	}
		
	public float GetFPS() {
		return _fps;
	}
	
	public void RefreshFPS() {
		SetFPS(_fps);
	}
	
	protected void RefreshIsLooping() {
		// Running the value back through the virtual setter lets a subclass push it to its player.
		loop = _loop;
	}

	//------------HANDLE CALLING BACK FUNCTIONS FOR EVENTS 
	private System.Action onEventPlay;
	private System.Action onEventPause;

	public delegate void DownloadProgressHandler(float progress);
	public DownloadProgressHandler onDownloadProgressEvent;

	// call events
	private void CallEvent(System.Action e) {
		if(e!=null) {
			e();
		}
	}
	
	// clear all events, use this when stop/load the file
	private void ClearAllEvents() {
		// Cleared at each load start so callbacks from an earlier video do not fire.
		onEventPlay = null;
		onEventPause = null;
	}
	//-------------------
	
    CoroutineExtensions.Coroutine<int> currentLoadFunction = null;
	UnityEngine.Texture onTextureChange_oldTexture = null;
    
	public IEnumerator CoroutineStopAndLoad(State nextPlayState, System.Action onStopAndLoadDoneNotCanceled, System.Action onStopAndLoadDoneCancel) {
        // cancel old load coroutine
        if(currentLoadFunction != null) {
            // The running load is cancelled before the new one starts, so two loads never run at
            // once.
            currentLoadFunction.Cancel();
        }

        // The local copy keeps this run's handle, so the cancel check below still reads this load
        // even if a newer call has replaced the field.
        var currentLoadFunctionLocal = currentLoadFunction = CoroutineManager.Get().StartCoroutine<int>(CoroutineLoad(nextPlayState) );
		yield return currentLoadFunctionLocal.coroutine;
		
		// Exactly one of the two callbacks runs when the load ends, depending on whether it was
		// cancelled.
		if(currentLoadFunctionLocal.wasCancled) {;
			CallEvent(onStopAndLoadDoneCancel);
		} else {
			CallEvent(onStopAndLoadDoneNotCanceled);
		}
	}
	
	// This load the movie in a function called by the coroutine CoroutineStopAndLoad... this must overriden to actually perform the actual load into memory
	protected abstract IEnumerator CoroutineLoad(State nextPlayState);
	// --------------- END CORUTINE LOAD STUFF
	
	// Additional hooks
	protected virtual void OnLoadStart() {
		// Loading starts with videoDownloaded reset to false.
		loadingState = LOADINGSTATE.LOADING;
		videoDownloaded = false;
		
		ClearAllEvents();
	}
	
	protected virtual void OnLoadSuccess() {
		loadingState = LOADINGSTATE.LOADEDSUCCESS;
		// Loop and rate set before the load are pushed to the new player here.
		RefreshIsLooping();
		RefreshRate();
	}

	protected virtual void OnLoadFail() {
		L.LogError("loaded video fail "+filename);
		loadingState = LOADINGSTATE.LOADEDFAILED;
	}
		
	// ------------- DEFAULTS OFFSET on mainTexture

	public virtual Vector2 TypeDefaultTextureScale() {
		return new Vector2(1, 1);
	}
	
	public virtual Vector2 TypeDefaultTextureOffset() {
		return new Vector2(0, 0);
	}
	// ------------

    public State state = State.Paused;

	public enum LOADINGSTATE {
	    LOADEDFAILED=0,
	    LOADING,
	    LOADEDSUCCESS
	};
	
	/// <summary>
	/// Starts as LOADEDFAILED, so nothing counts as loaded until a load succeeds.
	/// </summary>
	public LOADINGSTATE loadingState = LOADINGSTATE.LOADEDFAILED;
	
	public static string ParseURLFromXML(XmlElement rootElem) {
		// "video.url" is preferred; "url" is read only when the first is missing or empty.
		string url = XmlParser.ParseUrlAttribute("video.url", rootElem, string.Empty);
		if (url == string.Empty) {
            url = XmlParser.ParseUrlAttribute("url", rootElem, string.Empty);
        }
		return url;
	}
	
	public virtual void ParseAdditionalAttributes(XmlElement rootElem) {
		filename = ParseURLFromXML(rootElem);
		loop = XmlParser.ParseBoolAttribute("video.loop", rootElem, loop);
		// The rate falls back to 1.0 when the attribute is absent, while loop and state keep their
		// current values.
		SetRate(XmlParser.ParseFloatAttribute("video.rate", rootElem, 1.0f));
		state = XmlParser.ParseEnumAttribute<State>("video.state", rootElem, state);
	}
	
	internal void Dispose() {
	}
		
	// Use this for initialization
	public virtual void Start() {
		if (automaticallyApplyDefaultTextureOffsetAndScale) {
			// Each renderer with a material gets the type's default offset and scale, and null
			// entries are skipped.
			foreach (Renderer rendererProxy in rendererProxies) {
				if (rendererProxy != null) {
	 				if (rendererProxy.material != null) {
	 					rendererProxy.material.mainTextureOffset = TypeDefaultTextureOffset();
	 					rendererProxy.material.mainTextureScale = TypeDefaultTextureScale();	
	 				}
 				}
			}
		}
		
	}
	
	// Applies all changes to renderers that are connected with this object
	protected void ApplyNewTexture() {
		// Every material on each renderer gets the texture, and its offset and scale are reset to
		// the type defaults.
		if (texture != null) {
			foreach (Renderer rendererProxy in rendererProxies) {
				foreach (Material mat in rendererProxy.materials) {
					mat.mainTexture = texture;
					mat.mainTextureOffset = TypeDefaultTextureOffset();
					mat.mainTextureScale = TypeDefaultTextureScale();
				}
			}
		}
	}

	protected void NullifyAllMainTextures() {
		if (texture != null) {
			foreach (Renderer rendererProxy in rendererProxies) {
				foreach (Material mat in rendererProxy.materials) {
					mat.mainTexture = null;
				}
			}
		}
	}
	
	public bool automaticallyApplyDefaultTextureOffsetAndScale = true;
	
	private List<Renderer> rendererProxies = new List<Renderer>();
	
	// Update is called once per frame
	public virtual void Update() {
		// Once the video reports a frame above 0, the application frame is set to -1 on every
		// Update.
		if (timeFrames > 0) {
	        Explorer.Application.Get().SetApplicationFrame(-1);
		}
	}
	
	public virtual void Disable () {
	}
	
	public virtual void Enable () {
	}
	
	public virtual void Destroy () {
	}
}
