/*
 * Static helpers that move text through the system clipboard by way of a throwaway TextEditor, and
 * read an image file from disk into a new texture.
 */
using UnityEngine;
using System;
using System.IO;
 
namespace omnitymono.DLLExports
{
	public static class ClipboardExtensions 
	{
		public static void CopyToClipboard (string s)
		{
			TextEditor te = new TextEditor();
			te.content = new GUIContent(s);
			te.SelectAll();
			te.Copy();
		}
		public static string CopyFromClipboard ()
		{
			TextEditor te = new TextEditor ();
			te.Paste ();
			te.SelectAll ();

			return te.SelectedText;
		}
 
	}
	
	public static class ImageExtensions 
	{
		public static Texture2D LoadImage (string filename, TextureFormat tf, bool mipmap,TextureWrapMode wrapmode)
		{
			// The 2x2 size is replaced by the image's own size when LoadImage succeeds; on any
			// failure the blank texture is still returned.
			Texture2D tex = new Texture2D (2, 2, tf, mipmap);
			tex.wrapMode =wrapmode;
			try
			{
				if (Application.isWebPlayer) {
					Debug.LogError ("Can not use LoadImage(" + filename + ") in web player");
				} else {
					tex.LoadImage (File.ReadAllBytes (filename));
				}
			}
			catch (System.Exception e)
			{
				Debug.LogError ("Trying to load " + filename + " had error " + e);
			}
			return tex;
		}
	}
}
