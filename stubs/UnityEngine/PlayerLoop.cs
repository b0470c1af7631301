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
		static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		static readonly List<Invocation> invocations = new List<Invocation>();

		/// <summary>The time step of one frame, in seconds.</summary>
		public static float frameTime = 1f / 30f;

		class Invocation { public MonoBehaviour target; public string method; public float at; public float repeat; }

		internal static void Register(GameObject go) { lock (objects) objects.Add(go); }
		internal static void Unregister(GameObject go) { lock (objects) objects.Remove(go); }
		internal static List<GameObject> Objects() { lock (objects) return new List<GameObject>(objects); }

		internal static void ScheduleDestroy(Object obj, float delay) {
			if (!ReferenceEquals(obj, null)) pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}
		internal static void DestroyNow(Object obj) {
			if (obj is Transform) obj = ((Transform)obj).gameObject;
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			obj.destroyed = true;
			obj.OnDestroyed();
		}

		internal static void Schedule(MonoBehaviour target, string method, float delay, float repeat) {
			invocations.Add(new Invocation { target = target, method = method, at = Time.time + delay, repeat = repeat });
		}
		internal static void CancelInvokes(MonoBehaviour target, string method) {
			invocations.RemoveAll(i => i.target == target && (method == null || i.method == method));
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
			foreach (Invocation i in invocations.ToArray()) {
				if (Time.time < i.at) continue;
				if (i.repeat < 0f) invocations.Remove(i); else i.at += Math.Max(i.repeat, frameTime);
				if (!i.target.destroyed) Run(() => Call(i.target, i.method));
			}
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
			foreach (KeyValuePair<Object, float> d in pendingDestroys.ToArray()) {
				if (d.Value > Time.time) continue;
				pendingDestroys.Remove(d);
				DestroyNow(d.Key);
			}
			Input.EndFrame();
		}

		/// <summary>Tells every behaviour that the application quits, as the engine does on exit.</summary>
		public static void Quit() { Each(Behaviours(), "OnApplicationQuit"); }

		/// <summary>Destroys every object: a clean engine, as at the start of a run.</summary>
		public static void Reset() {
			foreach (GameObject go in Objects()) if (go.transform.parent == null) DestroyNow(go);
			pendingDestroys.Clear();
			invocations.Clear();
		}
	}

	public static partial class Time
	{
		static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
		internal static void Advance(float dt) { deltaTime = dt * timeScale; time += deltaTime; frameCount++; }
	}

	public static partial class Debug
	{
		public static void Log(object message) { System.Console.WriteLine(message); }
		public static void LogWarning(object message) { System.Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { System.Console.WriteLine("Error: " + message); }
		public static void LogException(Exception e) { System.Console.WriteLine("Exception: " + e); }
	}

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, LinuxPlayer, LinuxEditor, WindowsWebPlayer, OSXWebPlayer }

	public static partial class Application
	{
		public static bool isEditor { get { return false; } }
		public static bool isWebPlayer { get { return false; } }
		public static bool isPlaying { get { return true; } }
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

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		Mouse0 = 323, Mouse1, Mouse2
	}

	/// <summary>Input state that the host sets; "down" and "up" last for the frame they happen in.</summary>
	public static partial class Input
	{
		static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		public static Vector3 mousePosition { get; set; }

		static string KeyName(KeyCode k) {
			switch (k) {
				case KeyCode.Space: return "space";
				case KeyCode.KeypadPlus: return "[+]";
				case KeyCode.KeypadMinus: return "[-]";
				case KeyCode.UpArrow: return "up";
				case KeyCode.DownArrow: return "down";
				case KeyCode.LeftArrow: return "left";
				case KeyCode.RightArrow: return "right";
				case KeyCode.LeftShift: return "left shift";
				case KeyCode.RightShift: return "right shift";
				case KeyCode.LeftControl: return "left ctrl";
				case KeyCode.RightControl: return "right ctrl";
				case KeyCode.LeftAlt: return "left alt";
				case KeyCode.RightAlt: return "right alt";
				case KeyCode.Escape: return "escape";
				case KeyCode.Return: return "return";
				case KeyCode.Mouse0: return "mouse 0";
				case KeyCode.Mouse1: return "mouse 1";
				case KeyCode.Mouse2: return "mouse 2";
			}
			return k.ToString().ToLowerInvariant().Replace("alpha", "");
		}

		/// <summary>The host presses (true) or releases (false) a key, by Unity's key name or KeyCode.</summary>
		public static void SetKey(string name, bool pressed) {
			if (pressed) { if (held.Add(name)) down.Add(name); }
			else if (held.Remove(name)) up.Add(name);
		}
		public static void SetKey(KeyCode key, bool pressed) { SetKey(KeyName(key), pressed); }
		public static void SetMouseButton(int button, bool pressed) { SetKey("mouse " + button, pressed); }
		public static void SetAxis(string name, float value) { axes[name] = value; }

		public static bool GetKey(string name) { return held.Contains(name); }
		public static bool GetKey(KeyCode key) { return GetKey(KeyName(key)); }
		public static bool GetKeyDown(string name) { return down.Contains(name); }
		public static bool GetKeyDown(KeyCode key) { return GetKeyDown(KeyName(key)); }
		public static bool GetKeyUp(string name) { return up.Contains(name); }
		public static bool GetKeyUp(KeyCode key) { return GetKeyUp(KeyName(key)); }
		public static bool GetMouseButton(int b) { return held.Contains("mouse " + b); }
		public static bool GetMouseButtonDown(int b) { return down.Contains("mouse " + b); }
		public static bool GetMouseButtonUp(int b) { return up.Contains("mouse " + b); }
		public static float GetAxis(string name) { float v; return axes.TryGetValue(name, out v) ? v : 0f; }
		public static bool anyKey { get { return held.Count > 0; } }
		public static bool anyKeyDown { get { return down.Count > 0; } }

		internal static void EndFrame() { down.Clear(); up.Clear(); }
	}
}
