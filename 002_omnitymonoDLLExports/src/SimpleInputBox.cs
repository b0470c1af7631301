/*
 * A draggable IMGUI dialog that Spawn builds on a new GameObject. Each OnGUI pass draws the window
 * body from onGUICallback, then a button row in which each button shows only when its action is
 * set, and OK also needs allowOK.
 */
using UnityEngine;
using System;

namespace omnitymono.DLLExports
{
	public class SimpleInputBox : MonoBehaviour
	{
		public Action onOk = null;
		public Action onCancel = null;

		public Action onGUICallback=null;

		Rect windowRect = new Rect();

		public string title = "Input Window";
		public bool allowOK = true;

		void OnGUI ()
		{
			// Storing the returned rect is what keeps the position the user drags to with
			// GUI.DragWindow.
			windowRect = GUILayout.Window (0, windowRect, DrawWindow, title);
		}

		public static SimpleInputBox Spawn (string _title, bool hide)
		{
			GameObject go = new GameObject (_title);
			SimpleInputBox nowWindow = go.AddComponent<SimpleInputBox> ();
			// Hidden boxes are left out of the Hierarchy; otherwise the object shows there but
			// cannot be edited.
			if (hide) {
				go.hideFlags = HideFlags.HideInHierarchy;
			} else {
				go.hideFlags = HideFlags.NotEditable;
			}
			nowWindow.title = _title;

			return nowWindow;
		}

		void OnEnable ()
		{
		}

		void OnDisable ()
		{
		}

		public static void LINEStart ()
		{
			GUILayout.BeginHorizontal ();
		}

		public static void LINEEnd ()
		{
			GUILayout.EndHorizontal ();
		}

		public static void LINENext ()
		{
			GUILayout.EndHorizontal ();
			GUILayout.BeginHorizontal ();
		}

		void DrawWindow (int id)
		{
			LINEStart();
			if (onGUICallback != null)
			{
				onGUICallback();
			}
			LINEEnd ();
			// FlexibleSpace pushes the buttons to the bottom; LINENext closes the empty row just
			// opened and starts the row they go in.
			GUILayout.FlexibleSpace ();
			LINEStart ();
			LINENext ();
			if (onCancel != null)
			{
				if (GUILayout.Button ("Cancel"))
				{
					onCancel ();
				}

			}
			if (onOk != null && allowOK)
			{
				if (GUILayout.Button ("OK"))
				{
					onOk ();
				}
			}
			LINEEnd ();
			GUI.DragWindow ();
		}

		void Start ()
		{
			// Centres the window at half the screen, capped at 600 per side; for 1920x1080 it is
			// 600x540 at (660, 270).
			float width = Mathf.Min (Screen.width / 2f, 600f), height = Mathf.Min (Screen.height / 2f, 600f);
			windowRect = new Rect ((Screen.width - width) / 2f, (Screen.height - height) / 2f, width, height);
		}

		void Update ()
		{
		}
	}
}
