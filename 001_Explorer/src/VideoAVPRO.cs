/*
 * Plays a movie file through an AVPro Windows Media component behind the VideoBase interface. Load
 * runs as a coroutine: the shared preload checks, adding the AVProMovie component, copying format,
 * loop and play settings onto it, then polling each frame until the movie reports loaded seconds
 * or a ten-second real-time limit runs out. Most getters and setters reach the movie only once
 * movieLoaded holds, and return 0 or keep the value in the base class until then. Each Update
 * checks whether a non-looping movie has reached its end and pushes the current frame texture to
 * the renderers.
 */
using UnityEngine;

using Explorer;

using System.Collections;

using System;


using Common.Xml;

public static class AVPro_Extensions {
	/// <summary>
	/// Static, so the warning prints once for all players, not once per movie.
	/// </summary>
	private static bool warningGetLoadedSecondsShown = false; // prevent spamming logs

	public static float GetLoadedSeconds(this AVProWindowsMedia avp) {
		if (!warningGetLoadedSecondsShown) {
			L.LogWarning("LoadedSeconds not implemented yet in AVProWindowsMediaMovie, using duration seconds");
			warningGetLoadedSecondsShown = true;
		}
		// Loaded seconds are reported as the full duration, so isReadyToPlay and Seek treat the
		// whole movie as available as soon as its duration is known.
		return avp.DurationSeconds;
	}

	public static uint GetFrameCount(this AVProWindowsMedia avp) {
		return avp.DurationFrames;
	}

	public static uint GetFrame(this AVProWindowsMedia avp) {
		return avp.PositionFrames;
	}

	public static void SetFrame(this AVProWindowsMedia avp, uint value) {
		avp.PositionFrames = value;
	}
}

public class VideoAVPRO : VideoBase {
	private AVProMovie avProMovie = null; //the actual movieplayer
	public bool alphaBlend = false; // true if alpha is needed.	

	/// <summary>
	/// Compared with realtimeSinceStartup, so the limit does not change with Time.timeScale.
	/// </summary>
	private float MaxPreloadTimeBeforeTIMEOUT = 10.0f;

	public static AVProManager avproManager = null;

	AVProWindowsMedia movieInstance {
		get {
			if (avProMovie == null) { 
				return null; 
			}
			return avProMovie.MovieInstance; 
		}
	}

	/// <summary>
	/// True only after a successful load with a live instance and a positive loaded length;
	/// durations, Rewind, Seek, loop and texture all wait on it.
	/// </summary>
	bool movieLoaded {
		get {
			if (loadingState != LOADINGSTATE.LOADEDSUCCESS) {
				return false;
			}

			if (movieInstance == null) {
				Debug.LogWarning("Movie not loaded");
				return false;
			}

			if (!IsPlayable()) {
				Debug.LogWarning("Movie loaded, but not playable yet " + filename + "->" + avProMovie._filename + "->" + movieInstance.Filename);
				return false;
			}

			return movieInstance.GetLoadedSeconds() > 0;
		}
	}

	public bool IsPlayable() {
		return true;
	}

	#region base
	public override int durationFrames {
		get {
			if (movieLoaded) {
				if (movieInstance.GetFrameCount() > 0) {
					return (int)movieInstance.GetFrameCount();
				}
			}
			return 0;
		}
	}

	public override float durationSeconds {
		get {
			if (movieLoaded) {
				if (movieInstance != null && movieInstance.DurationSeconds > 0) {
					return movieInstance.DurationSeconds;
				}
			}
			return 0;
		}
	}

	public override int timeFrames {
		get {
			if (avProMovie != null && movieInstance != null) {
				return (int)movieInstance.GetFrame();
			}
			return 0;
		}
	}
	
	public override float timeSeconds {
		get {
			if (movieInstance != null) {
				return movieInstance.PositionSeconds;
			}	
			return 0;
		}
	}
	
	/// <summary>
	/// Position over duration, e.g. 12 s of a 48 s movie gives 0.25; the setter goes through Seek.
	/// </summary>
	public override float timeUnitless {
		get {
			if (avProMovie != null && durationSeconds > 0 && movieInstance != null) {
				return movieInstance.PositionSeconds / durationSeconds;
			}
			return 0;
		}
		set {
			Seek(value);
		}
	}
	#endregion

	public override Vector2 TypeDefaultTextureScale() {
		return new Vector2(1f, 1f);
	}

	public override Vector2 TypeDefaultTextureOffset() {
		return new Vector2(0f, 0f);
	}

	/// <summary>
	/// base.Play sets the state to Playing and fires the play event even when the instance is
	/// missing or not ready; the rate is set after Play.
	/// </summary>
	public override void Play() {
		base.Play();
		if (movieInstance != null) {
			if (isReadyToPlay) {
				movieInstance.Play();
				movieInstance.PlaybackRate = GetRate();
			} else {
				Debug.LogWarning("Movie not ready to play... "+filename);
			}
		}
	}
	
	public override void Pause() {
		base.Pause();
		if (movieInstance != null) {
			movieInstance.Pause();
		}
	}
	
	public override void Rewind() {
		base.Rewind();
		if (movieLoaded) {
			if(movieInstance!=null) {
				movieInstance.PositionSeconds = 0;
			}
		}
	}

	#region base
	public override float volume{
		set {
			base.volume = value;
			if (avProMovie != null) {
				// Only the component field is set here; the getter comes from the base value.
				avProMovie._volume = value;
			}
		}
	}
	#endregion

	#region base
	public override void Seek(float position) {
		base.Seek(position);
		if (movieLoaded) {
			if(movieInstance!=null) {
				// The 0–1 position is scaled by the loaded length: 0.25 of a 40 s movie seeks to
				// 10 s, and 1.5 is clamped to 1, giving 40 s.
				movieInstance.PositionSeconds = Mathf.Clamp01(position) * movieInstance.GetLoadedSeconds();

			}
		}
	}
	#endregion

	#region base
	public override void SetRate(float newRate) {
		base.SetRate(newRate);
		// Outside playback only the base stores the rate; OnLoadSuccess's RefreshRate and Play
		// push it to the movie later.
		if (movieLoaded && state == State.Playing) {
			if (movieInstance != null) {
				movieInstance.PlaybackRate = newRate;
			}

		} else {
		}
	}
	#endregion

	#region base
	public override bool loop {
		set {
			base.loop = value;
			// Before loading only the base flag is kept; OnLoadSuccess calls RefreshIsLooping to
			// pass it on.
			if (movieLoaded) {
				if (avProMovie != null) {
					avProMovie._loop = value;
					if (movieInstance != null)
						AVProWindowsMediaPlugin.SetLooping(movieInstance.Handle, value);
				}
			}
		}
	}
	#endregion
	
	#region base
	public override bool isReadyToPlay{
		get {
			if (movieInstance != null) {
				return movieInstance.GetLoadedSeconds() > 0;
			}
			return false;
		}
	}
	#endregion

	#region base
	protected override IEnumerator CoroutineLoad( VideoBase.State nextPlayState) {
		float startTimeReal = Time.realtimeSinceStartup;
		// A repeat of the last filename or an empty one ends here, with the base already reporting
		// success or failure.
		if(!TryPreLoadChecks(nextPlayState)) {
			yield break;
		}
			
    	Init();
			
		OnLoadStart();
			
		ConnectPlayer();
			
		bool success = avProMovie.LoadMovie();
    	// One frame passes before the result is checked, so the instance has a chance to exist.
    	yield return null;

		if (success == false || movieInstance == null) {	
			ApplyState(State.Paused);	
			OnLoadFail();
		} else {
			while(!isReadyToPlay) {
				if (Time.realtimeSinceStartup - startTimeReal > MaxPreloadTimeBeforeTIMEOUT) {
					L.LogError("Movie couldn't load" + filename);
					ApplyState(State.Paused);
					OnLoadFail();
					yield break;
				}
				yield return null;
			}
			
			// A Playing state calls Play through ApplyState, which now sees isReadyToPlay as true.
			ApplyState(nextPlayState);
			
			OnLoadSuccess();
			
			OnTextureChange();
		}
	}
	#endregion
	
	public void Init() {
		 if(avproManager == null)
            avproManager = AVProManagerExtensions.GetOrMakeSingleton();

		// Each player adds its own AVProMovie to the shared collection object and removes it in
		// Destroy.
		if(avProMovie == null)
		    avProMovie = BaseImageCollection.Get().gameObject.AddComponent<AVProMovie>();
	}
	
	private void ConnectPlayer() {
		// Alpha needs RGBA32; otherwise the YCbCr_HD format is used.
		if (alphaBlend) {
			avProMovie._colourFormat = AVProWindowsMediaMovie.ColourFormat.RGBA32;
		} else {
            avProMovie._colourFormat = AVProWindowsMediaMovie.ColourFormat.YCbCr_HD;      
		}
		
		avProMovie._loop = loop;
       
		if (filename == null || filename == string.Empty) {
			avProMovie._playOnStart = false; //cant play without a file
			avProMovie._loadOnStart = false; //cant load without a file
		} else {
			// Loading and playing on start follow the current state, so a paused player sets both
			// flags false.
			avProMovie._playOnStart = state == State.Playing;
		    avProMovie._loadOnStart = state == State.Playing;
		}
		
        if(!filename.IsNullOrEmpty()) {
			avProMovie.SetFile(string.Empty,filename);
		} else {
            L.LogError("LOAD AVPRO MOVIE FAIL : FILENAME IS EMPTY");
		}
	}
	
	#region base
	protected override void OnLoadSuccess() {
		// The base sets LOADEDSUCCESS first, which movieLoaded needs before ApplyNewTexture can
		// return the movie texture.
		base.OnLoadSuccess();
		
		if (movieInstance != null) {
			if (state == State.Playing) {
				movieInstance.Play();
			} else {
				movieInstance.Pause();
			}
			ApplyNewTexture();
		}
		
		RefreshIsLooping();
	}
	#endregion

	#region base
	public override Texture texture {//The image is on a texture
		get {
		if (loadingState == LOADINGSTATE.LOADEDSUCCESS){ // only show movie when it's done loading... in case of downloads
				if (movieLoaded) {
					if (avProMovie.OutputTexture != null) {
						return avProMovie.OutputTexture;
					}
				}
			}
			// Until then the base texture is shown: the preloaded image if valid, otherwise a
			// transparent one.
			return base.texture;
		}
	}
	#endregion
		
	private bool IsAtEndNow__ONLYUSEIFPLAYINGHASSTARTED() {
		if (!loop) { // non looping moovie
			if (movieInstance != null) {
				// A non-looping movie counts as ended once the frame position reaches the frame
				// count.
				if (movieInstance.GetFrame() >= movieInstance.GetFrameCount()) { // attempt to just use motions don't work
					return true;
				}
			}
		}
		return false;
	}
	
	#region base
	public override void Update() {
		base.Update();
		if (movieLoaded && state == State.Playing) {
			if (loop == false) {
				if(IsAtEndNow__ONLYUSEIFPLAYINGHASSTARTED()) {
					// State is set directly, so the pause event does not fire and the movie's own
					// Pause is not called.
					state = State.Paused;
				}
			}
			
			ApplyNewTexture();
		}
	}
	#endregion
	
	#region base
	public override void Start() {
		base.Start();
		if (movieLoaded) {
				ApplyNewTexture();
		}
	}
	#endregion
	
	#region base
	public override void Disable () {
		base.Disable();
		
		// Clears every renderer's main texture so no material keeps showing the movie frame.
		NullifyAllMainTextures();
	}
	#endregion
	
	#region base
	public override void Enable () {
		base.Enable();
	}
	#endregion
	
	#region base
	public override void Destroy () {
		base.Destroy();
		UnityEngine.Object.Destroy(avProMovie);
	}
	#endregion
}
