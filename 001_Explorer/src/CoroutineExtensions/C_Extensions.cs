/*
 * Lets a Unity coroutine hand back a typed result, and adds small helpers that wait for scene
 * objects or cache lookups. The StartCoroutine extension wraps the caller's enumerator in
 * InternalRoutine and starts that wrapper on the MonoBehaviour. The wrapper steps the inner
 * enumerator itself and passes each yielded value on to Unity, stopping at the first value that is
 * a T. A thrown exception or a cancel request is stored and rethrown when Value is read, so
 * callers yield on the coroutine field first and then read Value. The other classes poll by object
 * name once per frame until a camera or component appears, or cache the renderer check and the
 * scene's audio listener on first read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CoroutineExtensions
{
    public static class MonoBehaviorExt
    {
        /// <summary>
        /// Until the wrapper finishes, Value returns default(T), so callers should first yield
        /// return the coroutine field to wait.
        /// </summary>
        public static Coroutine<T> StartCoroutine<T>(this MonoBehaviour obj, IEnumerator coroutine)
        {
            Coroutine<T> objCoroutine = new Coroutine<T>();
            objCoroutine.coroutine = obj.StartCoroutine(objCoroutine.InternalRoutine(coroutine));
            return objCoroutine;
        }
    }

    public class Coroutine<T>
    {
        private bool isCancelled = false;
        private T returnVal;
        /// <summary>
        /// Holds either an exception thrown by the inner enumerator or a
        /// CoroutineCancelledException from Cancel; null means the run ended normally or is still
        /// going.
        /// </summary>
        private System.Exception e = null; //exception which we will save and re-throw in Value getter

        public T Value
        {
            get
            {
                // The stored exception is rethrown on every read, not only the first.
                if (e != null)
                    throw e;
                return returnVal;
            }
        }

        /// <summary>
        /// The flag is only checked at the top of the wrapper's loop, so cancelling takes effect
        /// the next time Unity resumes it, and Value then throws.
        /// </summary>
        public void Cancel()
        {
            isCancelled = true;
        }

        public bool wasCancled
        {
            get { return isCancelled; }
        }

        public Coroutine coroutine;

        /// <summary>
        /// If the inner enumerator ends without ever yielding a T, the loop breaks with no error
        /// and Value stays default(T).
        /// </summary>
        public IEnumerator InternalRoutine(IEnumerator coroutine)
        {
            while (true)
            {
                if (isCancelled)
                {
                    this.e = new CoroutineCancelledException();
                    yield break;
                }
                // try/catch cannot wrap a yield return so we 
                // yield return outside of the try/catch block
                try
                {
                    // if no more, then break
                    if (!coroutine.MoveNext()) break;
                }
                catch (System.Exception e)
                {
                    // save the exception to be thrown outside of the try/catch
                    this.e = e;
                    break;
                }

                object yielded = coroutine.Current;

                // if what is yielded is T, then it is the return value
                if (yielded != null && yielded is T)
                {
                    returnVal = (T)yielded;
                    yield break;
                }

                // Values that are not T, such as null or a WaitForSeconds, go to Unity unchanged,
                // so the inner routine's waits work as usual.
                yield return coroutine.Current;
            }
        }
    }

    public class CoroutineCancelledException : System.Exception
    {
        public CoroutineCancelledException() : base("Coroutine was cancelled")
        {
        }
    }
}

public static class CameraExtensions
{
    public delegate void CameraFoundHandler(Camera c);

    /// <summary>
    /// Polls once per frame and only stops when the named object has a camera; if none ever
    /// appears, it keeps running.
    /// </summary>
    public static IEnumerator CoroutineDisableCameraWhenReady(string camname)
    {
        while (true)
        {
            GameObject dpcam = GameObject.Find(camname);

            // Unity's bool conversion is false for destroyed objects as well as null ones.
            if (dpcam && dpcam.camera)
            {
                dpcam.camera.enabled = false;
                yield break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Same polling as above, but hands the found camera to onComplete instead of disabling it; a
    /// null callback just ends the wait.
    /// </summary>
    public static IEnumerator CoroutineWaitForCamera(string camname, CameraFoundHandler onComplete)
    {
        while (true)
        {
            GameObject dpcam = GameObject.Find(camname);

            if (dpcam && dpcam.camera)
            {
                if (onComplete != null)
                    onComplete(dpcam.camera);
                yield break;
            }

            yield return null;
        }
    }
};

public static class PlatformExtensions
{
    private static bool _isOpenGL_init = false;
    private static bool _isOpenGL_val = false;

    public static bool isOpenGL
    {
        get
        {
            // The check runs once; later reads return the cached result even if the device
            // changes.
            if (!_isOpenGL_init)
            {
                if (SystemInfo.graphicsDeviceVersion.ToLower().StartsWith("opengl"))
                    _isOpenGL_val = true;
                _isOpenGL_init = true;
            }


            return _isOpenGL_val;
        }
    }
}

public static class AudioExtensions
{
    private static AudioListener _mainAudioListener = null;

    public static AudioListener mainAudioListener
    {
        get
        {
            // Unity's == null is also true for a destroyed listener, so a destroyed one triggers a
            // new search.
            if (_mainAudioListener == null)
            {
                //nb findobjectoftype is super slow performance hit
                _mainAudioListener = UnityEngine.Object.FindObjectOfType(typeof(AudioListener)) as AudioListener;

                // While no listener exists, every read searches again and logs this error again.
                if (_mainAudioListener == null)
                    L.LogError("We should have exactly one audio listener");
            }
            return _mainAudioListener;
        }
    }

    public static GameObject mainAudioListenerGameObject
    {
        get
        {
            if (mainAudioListener != null)
                return mainAudioListener.gameObject;

            return null;
        }
    }
}

public static class MonoBehaviourExtensions<T> where T : Component
{
    public delegate void MonoBehaviourFoundHandler(T m);

    /// <summary>
    /// camname is the name of the GameObject to find; onComplete gets the first T component on it.
    /// </summary>
    public static IEnumerator CoroutineWaitForMonoBehaviour(string camname, MonoBehaviourFoundHandler onComplete)
    {
        while (true)
        {
            GameObject dpcam = GameObject.Find(camname);

            if (dpcam && dpcam.GetComponent<T>())
            {
                if (onComplete != null)
                    onComplete(dpcam.GetComponent<T>());
                yield break;
            }

            yield return null;
        }
    }
};
