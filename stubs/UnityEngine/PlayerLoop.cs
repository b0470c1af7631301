// Stand-in for the Unity engine: the player loop that the host drives frame by frame.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Runs frames the way the engine does: Start (once), Update, coroutines, LateUpdate, then OnGUI
	/// for each GUI event of the frame; objects destroyed during the frame go at its end. The host
	/// calls RunFrame and, when it stops, Quit.
	/// </summary>
	public static partial class PlayerLoop
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Object> pendingDestroys = new List<Object>();

		/// <summary>The time step of one frame, in seconds.</summary>
		public static float frameTime = 1f / 30f;

		internal static void Register(GameObject go) { lock (objects) objects.Add(go); }
		internal static void Unregister(GameObject go) { lock (objects) objects.Remove(go); }
		internal static List<GameObject> Objects() { lock (objects) return new List<GameObject>(objects); }

		internal static void ScheduleDestroy(Object obj) {
			if (!ReferenceEquals(obj, null)) pendingDestroys.Add(obj);
		}
		internal static void DestroyNow(Object obj) {
			if (obj is Transform) obj = ((Transform)obj).gameObject;
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			obj.destroyed = true;
			obj.OnDestroyed();
		}

		internal static MethodInfo FindMethod(Type type, string name, int parameters) {
			for (Type t = type; t != null; t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == parameters) return m;
			}
			return null;
		}

		/// <summary>Calls a message method by name, as the engine does; with an argument when the method takes one.</summary>
		internal static void Call(Component target, string name, object arg = null) {
			MethodInfo m = FindMethod(target.GetType(), name, 1);
			if (m != null) { m.Invoke(target, new object[] { arg }); return; }
			m = FindMethod(target.GetType(), name, 0);
			if (m == null) return;
			object result = m.Invoke(target, null);
			if (result is System.Collections.IEnumerator && target is MonoBehaviour)
				((MonoBehaviour)target).StartCoroutine((System.Collections.IEnumerator)result);
		}

		static List<MonoBehaviour> Behaviours() {
			var list = new List<MonoBehaviour>();
			foreach (GameObject go in Objects()) {
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour && !c.destroyed && ((MonoBehaviour)c).enabled) list.Add((MonoBehaviour)c);
			}
			return list;
		}

		static void Each(List<MonoBehaviour> list, string method) {
			foreach (MonoBehaviour b in list) if (!b.destroyed) Run(() => Call(b, method));
		}

		internal static void Run(Action a) {
			try { a(); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (Exception e) { Debug.LogException(e); }
		}

		/// <summary>One frame of the engine.</summary>
		public static void RunFrame() {
			Time.Advance(frameTime);
			// Behaviours added by a Start are started too, before any of them updates.
			for (List<MonoBehaviour> fresh = Behaviours().FindAll(b => !b.started); fresh.Count > 0; fresh = Behaviours().FindAll(b => !b.started)) {
				foreach (MonoBehaviour b in fresh) {
					b.started = true;
					if (!b.destroyed) Run(() => Call(b, "Start"));
				}
			}
			List<MonoBehaviour> list = Behaviours();
			Each(list, "Update");
			foreach (MonoBehaviour b in list) {
				foreach (Coroutine c in b.coroutines.ToArray()) Run(c.Step);
				b.coroutines.RemoveAll(c => c.done);
			}
			Each(list, "LateUpdate");
			foreach (EventType e in GUIEvents.PendingFrameEvents()) {
				GUIEvents.Begin(e);
				foreach (MonoBehaviour b in Behaviours()) if (!b.destroyed && b.started) Run(() => Call(b, "OnGUI"));
				GUIEvents.End();
			}
			Object[] due = pendingDestroys.ToArray();
			pendingDestroys.Clear();
			foreach (Object d in due) DestroyNow(d);
			Input.EndFrame();
		}

		/// <summary>Tells every behaviour that the application quits, as the engine does on exit.</summary>
		public static void Quit() { Each(Behaviours(), "OnApplicationQuit"); }

		/// <summary>Destroys every object: a clean engine, as at the start of a run.</summary>
		public static void Reset() {
			foreach (GameObject go in Objects()) if (go.transform.parent == null) DestroyNow(go);
			pendingDestroys.Clear();
		}
	}

	public static partial class Time
	{
		static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
		internal static void Advance(float dt) { deltaTime = dt; time += deltaTime; frameCount++; }
	}

	public static partial class Debug
	{
		public static void Log(object message) { System.Console.WriteLine(message); }
		public static void LogWarning(object message) { System.Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { System.Console.WriteLine("Error: " + message); }
		public static void LogException(Exception e) { System.Console.WriteLine("Exception: " + e); }
	}

	public enum RuntimePlatform { OSXPlayer, LinuxPlayer }

	public static partial class Application
	{
		public static bool isEditor { get { return false; } }
		public static bool isWebPlayer { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static int targetFrameRate { get; set; } = -1;
	}

	public partial struct Resolution
	{
		public int width, height, refreshRate;
	}

	/// <summary>The window: its size and mode are what the host and the program set.</summary>
	public static partial class Screen
	{
		public static int width { get; set; } = 1024;
		public static int height { get; set; } = 768;
		public static bool fullScreen { get; set; }
		public static bool showCursor { get; set; } = true;
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
		public static void SetResolution(int w, int h, bool full) { SetResolution(w, h, full, 0); }
		public static void SetResolution(int w, int h, bool full, int preferredRefreshRate) { width = w; height = h; fullScreen = full; }
	}

	public enum KeyCode { Space = 32, KeypadPlus = 270 }

	/// <summary>Input state that the host sets; "down" and "up" last for the frame they happen in.</summary>
	public static partial class Input
	{
		static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
		public static Vector3 mousePosition { get; set; }

		static string KeyName(KeyCode k) { return k == KeyCode.KeypadPlus ? "[+]" : k.ToString().ToLowerInvariant(); }

		/// <summary>The host presses (true) or releases (false) a key, by Unity's key name or KeyCode.</summary>
		public static void SetKey(string name, bool pressed) {
			if (pressed) { if (held.Add(name)) down.Add(name); }
			else if (held.Remove(name)) up.Add(name);
		}
		public static void SetKey(KeyCode key, bool pressed) { SetKey(KeyName(key), pressed); }
		public static void SetMouseButton(int button, bool pressed) { SetKey("mouse " + button, pressed); }

		public static bool GetKey(string name) { return held.Contains(name); }
		public static bool GetKeyDown(string name) { return down.Contains(name); }
		public static bool GetKeyDown(KeyCode key) { return GetKeyDown(KeyName(key)); }
		public static bool GetMouseButton(int b) { return held.Contains("mouse " + b); }
		public static bool GetMouseButtonDown(int b) { return down.Contains("mouse " + b); }
		public static bool GetMouseButtonUp(int b) { return up.Contains("mouse " + b); }
		/// <summary>The host moves no axes.</summary>
		public static float GetAxis(string name) { return 0f; }

		internal static void EndFrame() { down.Clear(); up.Clear(); }
	}
}
