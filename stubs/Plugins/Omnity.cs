// Stand-in for the Omnity dome-projection plugin (global class Omnity): the window and GUI layout it
// reports, and the reload it runs, which calls the registered callbacks and loader functions in
// priority order. Nothing is projected.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Omnity : MonoBehaviour
{
	public delegate void OmnityCallback(Omnity anOmnity);
	public delegate IEnumerator OmnityLoaderFunction(Omnity anOmnity);

	/// <summary>Loader functions run one after another, lowest priority number first; equal priorities keep their order.</summary>
	public class LoaderFunctionList
	{
		readonly List<KeyValuePair<int, OmnityLoaderFunction>> loaders = new List<KeyValuePair<int, OmnityLoaderFunction>>();

		public void AddLoaderFunction(int priority, OmnityLoaderFunction function) {
			int at = loaders.Count;
			while (at > 0 && loaders[at - 1].Key > priority) at--;
			loaders.Insert(at, new KeyValuePair<int, OmnityLoaderFunction>(priority, function));
		}

		internal IEnumerator RunAll(Omnity anOmnity) {
			foreach (KeyValuePair<int, OmnityLoaderFunction> loader in loaders.ToArray()) {
				yield return anOmnity.StartCoroutine(loader.Value(anOmnity));
			}
		}
	}

	public class OmnityGUI
	{
		public Rect windowRect = new Rect(0, 0, 400, 300);
	}

	/// <summary>The part of the display this instance drives: its subwindow size and where the GUI should sit, in viewport units (y from the bottom).</summary>
	public class WindowInfo
	{
		public Rect GUIViewportPositionHint = new Rect(0, 0, 1, 1);
		public int subwindowWidthPixels = Screen.width;
		public int subwindowHeightPixels = Screen.height;
	}

	public static Omnity anOmnity;

	public static OmnityCallback onReloadStartCallback;
	public static OmnityCallback onReloadEndCallback;
	public static OmnityCallback onLoadInMemoryConfigStart;
	public static OmnityCallback onResizeWindowFunctionCallback;
	public static LoaderFunctionList onReloadEndCallbackPriority = new LoaderFunctionList();

	public OmnityCallback onGUIEnd;
	public OmnityGUI myOmnityGUI = new OmnityGUI();
	public WindowInfo windowInfo = new WindowInfo();

	void Awake() {
		anOmnity = this;
	}

	void OnDestroy() {
		if (anOmnity == this) anOmnity = null;
	}

	/// <summary>Reloads the configuration as the plugin does.</summary>
	public void Reload() {
		StartCoroutine(CoroutineReload());
	}

	IEnumerator CoroutineReload() {
		if (onReloadStartCallback != null) onReloadStartCallback(this);
		if (onLoadInMemoryConfigStart != null) onLoadInMemoryConfigStart(this);
		if (onResizeWindowFunctionCallback != null) onResizeWindowFunctionCallback(this);
		yield return StartCoroutine(onReloadEndCallbackPriority.RunAll(this));
		if (onReloadEndCallback != null) onReloadEndCallback(this);
	}

	void OnGUI() {
		if (onGUIEnd != null) onGUIEnd(this);
	}
}
