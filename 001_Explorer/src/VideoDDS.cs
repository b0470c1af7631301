/*
 * Plays a folder of DDS images as a video. Loading lists the folder's .dds files in sorted order
 * as frames and hands the first one to a DDSPluginOGL, which owns the texture. During playback,
 * Update adds frame time multiplied by rate to _time. timeLooped folds that time into the clip by
 * REPEAT, PINGPONG or clamping, and the frame index taken from it is pushed to the plugin only
 * when it changes. An optional audio file from the same folder plays in an AudioSource that
 * follows play, pause, seek, loop and volume.
 */
using UnityEngine;
using System.Collections;
using System.IO;

using Common.Xml;
using Common.DDS;
using System.Collections.Generic;




public class VideoDDS : VideoBase
{
	public enum LoopMode
	{
		  REPEAT
		, PINGPONG
	}
	/// <summary>
	/// Full paths of the frame files, sorted ordinally; null until a load finds frames.
	/// </summary>
	public string[] ddsFrames;
	
	public DDSPluginOGL myDDSPluginOGL = null;
	
	/// <summary>
	/// Raw accumulated play time in seconds, read through timeLooped.
	/// </summary>
	public float _time = 0.0f;
	public LoopMode loopMode = LoopMode.REPEAT;
	public AudioSource audioSource;
	public bool doBugfixForTexResolution;

	
	public override int durationFrames { get { if (ddsFrames != null && ddsFrames.Length > 0) return ddsFrames.Length; return 0; } }
	/// <summary>
	/// Example: 20 frames at 5 fps last 4 seconds; a zero rate gives 0 instead of dividing by zero.
	/// </summary>
	public override float durationSeconds { get { if (_fps != 0) return durationFrames / _fps; return 0;} }
	public override int timeFrames { get { return currentFrameIndex; } }
	public override float timeSeconds { get { return timeLooped; } }

	
	public override float timeUnitless 
	{ 
		get 
		{
			if (durationSeconds > 0) return timeLooped / durationSeconds;
			else return 0.0f;
		}
		set 
		{
			// The setter takes a fraction from 0 to 1, which Seek converts to seconds.
			Seek(value);
		}
	}
	
	public override Texture texture
	{
		get
		{
			// The plugin's texture is used only after a successful load; before that, or after a
			// failure, the base texture is returned.
			if (loadingState == LOADINGSTATE.LOADEDSUCCESS && myDDSPluginOGL != null)
			{
				return myDDSPluginOGL.tex;
			}
			else
			{
				return base.texture;
			}
		}
	}
	public override int width
	{
		get 
		{
			if (myDDSPluginOGL != null)
			{
				return myDDSPluginOGL.width;
			}
			return base.width;
		}
	}
	public override int height
	{
		get 
		{
			if (myDDSPluginOGL != null)
			{
				return myDDSPluginOGL.height;
			}
			return base.height;
		}
	}
	
	public override Vector2 TypeDefaultTextureScale()
	{
		// A scale of -1 with an offset of 1 maps v to 1 - v, which flips the plugin texture
		// vertically.
		return new Vector2(1.0f, -1.0f);
	}
	public override Vector2 TypeDefaultTextureOffset()
	{
		return new Vector2(0,1);
	}
	
	
	public float timeLooped 
	{ 
		get 
		{ 
			// Example, a 4 second clip with _time 5: REPEAT gives 1, PINGPONG gives 3, and without
			// looping the clamp gives 4.
			if (loop)
			{
				
				if (loopMode == LoopMode.REPEAT)
				{
					return Mathf.Repeat(_time, durationSeconds); 
				}
				else if (loopMode == LoopMode.PINGPONG)
				{
					return Mathf.PingPong (_time, durationSeconds);
				}
				else
				{
					L.LogError ("Uknown loopMode " + loopMode);
					return Mathf.Repeat(_time, durationSeconds); 
				}
			}
			else
			{
				return Mathf.Clamp(_time, 0, durationSeconds);
			}
		} 
		set 
		{ 
			_time = value; 
		} 
	}
	
	private int currentFrameIndex
	{
		get
		{
			// Example: 3.7 s at 5 fps shows frame 18; the clip's end (PINGPONG's turn, a clamped
			// end) shows the last frame.
			return Mathf.Min((int)Mathf.Floor(timeLooped * _fps), durationFrames - 1);
		}
	}
	
	
/// <summary>
/// -1 matches no frame, so the first playing Update always pushes a frame.
/// </summary>
private int lastFrameIndex = -1;
	public void IncrementTime()
	{
		if (state == State.Playing)
		{
			if (loop)
			{
				if (loopMode == LoopMode.REPEAT)
				{
					_time = Mathf.Repeat(_time + Time.deltaTime * GetRate(), durationSeconds);
				}
				else if (loopMode == LoopMode.PINGPONG)
				{
        			// Wrapping at twice the duration keeps the whole forward-and-back cycle, which
        			// the PingPong in timeLooped folds back into the clip.
        			_time = Mathf.Repeat(_time + Time.deltaTime * GetRate(), durationSeconds * 2);
				}
				else
				{
					L.LogError("Unknown loopMode " + loopMode);
					_time = Mathf.Repeat(_time + Time.deltaTime * GetRate(), durationSeconds);
				}
			}
			else
			{
				_time = Mathf.Clamp(_time + Time.deltaTime * GetRate(), 0, durationSeconds);
			}
		}	
	}
	
	/// <summary>
	/// Uses Unity's object test, so a destroyed source or a missing clip counts as no audio.
	/// </summary>
	bool hasAudio { get { return audioSource && audioSource.clip; } }
	
	
	
	public override void Play ()
	{
		base.Play();
		if (hasAudio) audioSource.Play();
	}
	
	public override void Pause ()
	{
		base.Pause();
		if (hasAudio) audioSource.Pause();	
	}
	
	public override void Rewind ()
	{
		base.Rewind();
		timeLooped = 0;
		if (hasAudio) audioSource.time = 0;
	}
	
	public override void Seek (float position)
	{
		base.Seek(position);
		timeLooped = position * durationSeconds;
		// position is a fraction from 0 to 1. Example: 0.5 on a 4 second clip sets 2 seconds, and
		// the audio jumps to half its own length.
		if (hasAudio) audioSource.time = position * audioSource.clip.length;
	}
	
	public override void SetRate (float newRate)
	{
		base.SetRate(newRate);
	}


	
	public override bool loop
	{
		set 
		{
			base.loop = value;
			if (hasAudio) audioSource.loop = value;	
		}
	}
	public override bool isReadyToPlay { get { return true; } }
	public override float volume
	{
		set
		{
			base.volume = value;
			if(hasAudio)audioSource.volume = value;
		}
	}
	
	
	private void UnloadAudio()
	{		
		L.Log("Destroying audio");
		if (hasAudio)
		{
			if (audioSource && audioSource.clip)
			{
				audioSource.Stop ();
				audioSource.clip = null; 
			}
		}
	}
	
	public string filenameStripDDSExtension
	{
		get
		{
			// Replace removes every ".dds" in the string, not only a trailing one; "clips/a.dds"
			// becomes "clips/a".
			if (filename.Contains(".dds")) return filename.Replace(".dds", string.Empty);
			return filename;
		}
	}
	
	protected override bool TryPreLoadChecks(State nextPlayState)
	{
		if (!base.TryPreLoadChecks(nextPlayState)) return false;
		
		// Names shorter than three characters after stripping are refused: the state goes to
		// Paused and the load is reported as failed.
		if ( filenameStripDDSExtension.Length < 3)
		{
				state = State.Paused;
				OnLoadFail();
				return false;
		}
		
		return true;
	}
	protected override IEnumerator CoroutineLoad(State nextPlayState)
	{
	
		if (!TryPreLoadChecks(nextPlayState)) yield break ; 
		
		OnLoadStart();
		
		bool success = false;
		
		try
		{
			// The file name minus ".dds" is the frame folder; every .dds file in it becomes a
			// frame, in name order.
			string[] files = System.IO.Directory.GetFiles( DirectoryExtensions.SanitizeDirectoryNameToNonURL(filenameStripDDSExtension), "*.dds");
			// Ordinal sort orders frames by comparing file names character by character. Example:
			// "10.dds" sorts before "2.dds", so numbered frames need equal-width numbers to stay
			// in sequence.
			System.Array.Sort(files, System.StringComparer.Ordinal);
			
			if (files.Length > 0) 
			{
				success = true;	
				ddsFrames = files;	
			}		
		}
		catch
		{
			L.LogError("Could not load DDS files in " + filename + " / " + DirectoryExtensions.SanitizeDirectoryNameToNonURL(filenameStripDDSExtension));
		}
		
		// Audio from the previous load is dropped before the new folder's audio is looked up.
		UnloadAudio();
		
				
		if (success)
		{
			// The plugin is created and attached as the texture only once; later loads reuse it
			// and only flag its dimensions for refresh.
			if (myDDSPluginOGL == null)
			{
				myDDSPluginOGL = new DDSPluginOGL();
				myDDSPluginOGL.doBugfixForTexResolution = doBugfixForTexResolution;
				myDDSPluginOGL.Init();
				
		
				ApplyNewTexture();
				OnTextureChange();
				
			}
			
			myDDSPluginOGL.updateDimensionsNextFrame = true;
			
		
			// The first frame is shown right away, before playback starts.
			myDDSPluginOGL.currentFrame = ddsFrames[0];
			myDDSPluginOGL.Update();
		}

		yield return null;
		
		string[] audioFiles = DirectoryExtensions.SanitizeAndFindAudioFilesInDirectory(filenameStripDDSExtension);
		
		if (audioFiles.Length>0)
		{
			// Only the first audio file found is loaded, through a file URL.
			WWW wwwAudio = new WWW("file:///"+audioFiles[0]);
			yield return wwwAudio;

			if (wwwAudio.audioClip != null)
			{
				if (audioSource == null)
				{
					// The AudioSource is added to the main listener's object, so the load waits
					// frame by frame, logging each time, until that object exists.
					while (AudioExtensions.mainAudioListenerGameObject == null) 
					{
						L.LogError ("AudioExtensions.mainAudioListenerGameObject is null");
						yield return null;
					}
					audioSource = AudioExtensions.mainAudioListenerGameObject.AddComponent<AudioSource>();
				}
				if (audioSource)
				{
					audioSource.playOnAwake = false;
					
					audioSource.clip = wwwAudio.audioClip;
				}
			}
		}
		
		// Audio is searched even when no frames were found; only frame success decides whether the
		// load succeeds or fails.
		if (success)
		{
			lastLoaded = filename;
			
			ApplyState(nextPlayState);
			OnLoadSuccess();
		}
		else
		{	
			OnLoadFail();
		}
		
		yield break;
		
	}
	
	
	/// <summary>
	/// Plays or pauses again after the load so the audio source matches the video's state.
	/// </summary>
	protected override void OnLoadSuccess ()
	{
		base.OnLoadSuccess();
		if (state == State.Playing)
		{
			L.Log("video loaded and playing");
			L.Log("TODO LOAD AT LEAST ONE FRAME");	
			Play();
		}
		else
		{
			L.Log("TODO LOAD AT LEAST ONE FRAME");	
			L.Log ("video loaded and paused");
			Pause ();	
		}
	}
	
	public override void ParseAdditionalAttributes(XmlElement rootElem)
	{
		base.ParseAdditionalAttributes(rootElem);
		
		// The current _fps is kept when the baseFPS attribute is absent.
		_fps = XmlParser.ParseFloatAttribute("baseFPS", rootElem, _fps);
	}

	public override void Update()
    {
		base.Update();
		if (state == State.Playing)
		{
			// Without looping, playback pauses once the last frame is reached, before time is
			// advanced again.
			if (!loop && currentFrameIndex >= (ddsFrames.Length-1))
			{
				state = State.Paused;
				return;
			}
			IncrementTime();  
			if (currentFrameIndex!=lastFrameIndex)
			{
				lastFrameIndex = currentFrameIndex;
				// Indexes ddsFrames and uses the plugin, so this relies on a successful load
				// having set both.
				myDDSPluginOGL.currentFrame = ddsFrames[currentFrameIndex];
				myDDSPluginOGL.Update();
			}
		}
    }
	
	public override void Destroy ()
	{
		base.Destroy();
		if (audioSource) 
		{
			// Only the AudioSource component is destroyed, not the listener object it sits on.
			GameObject.Destroy(audioSource);
			audioSource = null;
		}
		if (myDDSPluginOGL != null) myDDSPluginOGL.Destroy();
	}
	
	public override void Start ()
	{
		base.Start();
	
	}
	
	public override void Disable ()
	{
		base.Disable();
	}
	
	public override void Enable ()
	{
		base.Enable();
	}
}
