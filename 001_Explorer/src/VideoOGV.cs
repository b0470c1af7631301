/*
 * Plays a video file through a MovieTexture loaded with WWW, with its sound on an AudioSource
 * added to the audio listener's GameObject. CoroutineLoad downloads the file, waits until it is
 * ready, swaps the texture in and sets up audio, then applies the requested state and calls
 * OnLoadSuccess, which plays or pauses movie and sound together. Update watches for the movie
 * stopping while the state is Playing and then loops or pauses. Playback position is not tracked:
 * the time getters return zero, and seeking or setting timeUnitless rewinds to the start. The
 * texture getter keeps returning the base texture until a warm-up time after loading.
 */
using UnityEngine;
using System.Collections;
using System;

using System.Collections.Generic;
using System.Net.Sockets;
using System.Security;
using Norralin.Fluid;
using Explorer;
using JsonFx.Json;
using JsonFx.Serialization;
using JsonFx.Serialization.Resolvers;
using OSC.NET;

public class VideoOGV : VideoBase {
    /// <summary>
    /// Real time at which the latest movie texture was swapped in, used as the start of the warm-up
    /// wait.
    /// </summary>
    private float movieStartDecodeTime = 0.0f;
    private float movieWarmupTimeToDecodeFirstFrame = 0.5f; //should be enough for a webm video to decode, maybe 1 or half a second more keep looping

    private MovieTexture movieTexture;
    /// <summary>
    /// Lives on the audio listener's GameObject, not on this object, so Destroy must remove it
    /// explicitly.
    /// </summary>
    private AudioSource audioSource;

    public VideoOGV():base() {
    }

    public override Vector2 TypeDefaultTextureScale() {
        return new Vector2(1.0f, 1.0f);
    }

    public override Vector2 TypeDefaultTextureOffset() {
        return new Vector2(0.0f, 0.0f);
    }

    public override float volume {
        set {
            base.volume = value;
            if (audioSource != null) {
                audioSource.volume = value;
            }
        }
    }

    /// <summary>
    /// The sound resumes where it was, as the movie does; Rewind and the end of the movie set it
    /// back to 0.
    /// </summary>
    public override void Play() {
        base.Play();
        if (movieTexture != null) {
            movieTexture.Play();
        }
        else {
            if (loadingState != LOADINGSTATE.LOADEDSUCCESS) {
                L.LogError("PLAY: Movie texture not loaded yet ... we shoulnd't have played this");
            }
        }

        // Sound plays only if a clip was attached at load.
        if (audioSource) {
            if (audioSource.clip) {
                audioSource.Play();
            }
        }
    }

    public override void Pause() {
        base.Pause();
        if (movieTexture != null) {
            movieTexture.Pause();
        }
        else {
            if (loadingState == LOADINGSTATE.LOADEDSUCCESS) {
                L.LogError("PAUSE:  Movie texture not loaded yet");
            }
        }

        if (audioSource != null) {
            if (audioSource.clip != null) {
                audioSource.Pause();
            }
        }
    }

    public override void Rewind() {
        base.Rewind();
        if (movieTexture != null) {
            // Stop sends the movie back to its start; the audio is reset to 0 just below to match.
            movieTexture.Stop();
        }

        if (audioSource) {
            audioSource.time = 0.0f;
        }

        // Rewinding while playing restarts both from the beginning; when paused, both stay stopped
        // at the start.
        if (state == State.Playing)
            Play();
    }

    public override int durationFrames {
        // Example: a 10.5 s movie at 25 fps gives 262.5, truncated to 262.
        get { return (int)(durationSeconds * GetFPS()); }
    }

    public override float durationSeconds {
        get {
            // Any duration that is not positive is reported as 0.
            if (movieTexture && movieTexture.duration > 0.0f) {
                return movieTexture.duration;
            }
            return 0.0f;
        }
    }

    public override int timeFrames {
        get { return 0; }
    }

    public override float timeSeconds {
        get { return 0.0f; }
    }

    public override float timeUnitless {
        get {
            return 0.0f;
        }

        // Any assigned value, whatever it is, sends playback back to the start.
        set {
            Rewind();
        }
    }

    public override void Seek(float position) {
        base.Seek(position);
        // The position is passed to the base class, but playback itself goes to the start.
        Rewind();
    }

    public override void SetRate(float newRate) {
        base.SetRate(newRate);
    }

    public override bool loop {
        set {
            base.loop = value;
            if (movieTexture != null) {
                movieTexture.loop = value;
            }
        }
    }

    /// <summary>
    /// All three checks must hold; otherwise the base class's texture is shown. Example: loaded at
    /// 12.0 s of real time, the movie texture appears once real time passes 12.5 s.
    /// </summary>
    public override Texture texture {
        get {
            if (loadingState == LOADINGSTATE.LOADEDSUCCESS)
                if (movieTexture != null)
                    if (hadTimeToDecodeFirstFrame_BestGuess)
                        return movieTexture;

            return base.texture;
        }
    }

    private bool hadTimeToDecodeFirstFrame_BestGuess {
        get {
            // Real time is used, so the warm-up still elapses when the game is paused or
            // time-scaled.
            if (Time.realtimeSinceStartup > (movieStartDecodeTime + movieWarmupTimeToDecodeFirstFrame)) {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// False until a load has assigned a movie texture.
    /// </summary>
    public override bool isReadyToPlay {
        get {
            if (movieTexture != null) {
                return movieTexture.isReadyToPlay;
            }
            return false;
        }
    }

    protected override IEnumerator CoroutineLoad(State nextPlayState) {
        // A failed check ends the load before OnLoadStart, so neither success nor failure
        // callbacks fire.
        if ( !TryPreLoadChecks(nextPlayState) ) {
            yield break;
        }

        OnLoadStart();

        string urlSafe = filename.SanitizeDirectoryNameTURL();

        WWW www = new WWW(urlSafe);

        // Progress is reported once per frame; an error during the download sets Paused and
        // reports failure.
        while (!www.isDone) {
            if (onDownloadProgressEvent != null) {
                onDownloadProgressEvent(www.progress);
            }

            if (String.IsNullOrEmpty(www.error) == false) {
                L.Log("Error loading file " + filename + "(as " + urlSafe + ") : " + www.error);
                state = State.Paused;
                OnLoadFail();
                yield break;
            }

            yield return null;
        }

        // One last report after completion so listeners see the finished progress.
        if (onDownloadProgressEvent != null) {
            onDownloadProgressEvent(www.progress);
        }

        // Checked again because the loop can exit on isDone before it ever sees an error set in
        // the final frame.
        if (String.IsNullOrEmpty(www.error) == false) {
            L.Log("Error loading file " + filename + " : " + www.error);
            state = State.Paused;
            OnLoadFail();
            yield break;
        }

        // Waits frame by frame with no time limit.
        while (!www.movie.isReadyToPlay) {
            yield return null;
        }

        if (movieTexture != null) {
            // The previous movie is destroyed before the new one replaces it, so reloading does
            // not keep old textures.
            UnityEngine.Object.Destroy(movieTexture);
        }

        movieTexture = www.movie;

        // Starts the warm-up clock that the texture getter checks.
        movieStartDecodeTime = Time.realtimeSinceStartup;

        OnTextureChange();

        // Only one AudioSource is made per instance and used again.
        if (audioSource == null) {
            if (movieTexture.audioClip) {
                // Needs an AudioListener in the scene; with none, mainAudioListenerGameObject is
                // null here.
                audioSource = AudioExtensions.mainAudioListenerGameObject.AddComponent<AudioSource>();
                audioSource.clip = movieTexture.audioClip;
            }
        }

        if (audioSource) {
            // A reused source takes the new movie's clip, or none when it has no sound, so the old
            // track does not play.
            audioSource.clip = movieTexture.audioClip;
        }

        // Only updated after a successful load.
        lastLoaded = filename;

        // The requested state is applied first, because OnLoadSuccess plays or pauses according to
        // it.
        ApplyState(nextPlayState);
        OnLoadSuccess();
    }

    protected override void OnLoadSuccess() {
        base.OnLoadSuccess();

        // Brings movie and sound in line with the state just applied, then refreshes the looping
        // setting.
        if (state == State.Playing) {
            Play();
        } else {
            Pause();
        }

        RefreshIsLooping();
    }

    /// <summary>
    /// Called from Update when the movie has stopped while the state is Playing.
    /// </summary>
    private void OnEndOfVideo() {
        if (loop) {
            if (audioSource != null) {
                audioSource.time = 0.0f;
                audioSource.Play();
            }
            // Stop before Play sends the movie back to its first frame so the loop starts over.
            movieTexture.Stop();
            movieTexture.Play();
        }
        else {
            // Without looping, the movie stays stopped, the state becomes Paused and the sound is
            // stopped so Update does not call this again.
            state = State.Paused;

            if (audioSource != null) {
                audioSource.Stop();
            }
        }
    }

    public override void Update() {
        if (state == State.Playing) {
            if (movieTexture != null) {
                // A movie that stops on its own while the state is Playing is taken as the end of
                // the video; this runs before base.Update each frame.
                if (movieTexture.isPlaying == false) {
                    OnEndOfVideo();
                }
            }
        }
        base.Update();
    }


    public override void Start() {
        base.Start();
    }

    public override void Disable() {
        base.Disable();
    }

    public override void Enable() {
        base.Enable();
    }

    public override void Destroy() {
        base.Destroy();
        // Destroys both Unity objects and clears the references, so later Play, Pause and Update
        // calls skip them; the state is left Paused.
        UnityEngine.Object.Destroy(movieTexture);
        movieTexture = null;
        L.LogWarning("Destroying movietexture");
        UnityEngine.Object.Destroy(audioSource);
        audioSource = null;
        L.LogWarning("Destroying audio source");
        state = State.Paused;
    }
}
