/*
 * Holds one named layer's BaseImage and a list of queued download URLs, and exposes the layer's
 * VideoBase and its download helpers to script; BaseImageCollection registers layers by name and
 * caches a FadeHelper in f.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class BaseImageLayer
{
	public string name = string.Empty;
	public Explorer.Document.Content.BaseImage baseImage;

	[EcmaScript.ExposedMember]
	public bool downloadingVideo;
	[EcmaScript.ExposedMember]
	public bool newVideo = true;
	
	[EcmaScript.ExposedMember]
	public VideoBase vb
	{
		get
		{
			// Any link in the chain can be missing; a null link yields null rather than throwing.
			if (baseImage != null && baseImage.video != null && baseImage.video.videoBase != null)
			{
				return baseImage.video.videoBase;
			}
			else
			{
				return null;
			}
		}
	}
	
	
	public List<string> videoQueue = new List<string>();
	
	[EcmaScript.ExposedFunction]
	public void ClearQueue() 
	{
		// An entry leaves the list only when DownloadManager accepts its removal, and failed
		// entries stay queued; i-- revisits the slot that the next entry shifted into.
		for (int i=0; i<videoQueue.Count; i++)
		{
			if (Explorer.Application.Get().debugPrint) Debug.LogWarning( name + " " + videoQueue[i]);
			if (DownloadManager.Get().RemoveFromQueue ( videoQueue[i] ) )
			{
				if (Explorer.Application.Get().debugPrint) Debug.LogWarning( name + " remove successful");
				videoQueue.Remove ( videoQueue[i] );	
				i--;
			}
			else
			{
				if (Explorer.Application.Get().debugPrint) Debug.LogWarning( name + " remove failed");
			}
		}
	}
	
	[EcmaScript.ExposedFunction]
	public void AddQueue(string url) 
	{
		// Normalized the same way as in GetVideoProgress, so the URLs both methods hand to
		// DownloadManager agree.
		url = VideoBase.replaceFilenameFunction( url ).Replace("\\", "/");
		if (Explorer.Application.Get().debugPrint) Debug.Log( name + ".AddQueue\n" + url);
		videoQueue.Add ( url );	
	}
	
	[EcmaScript.ExposedFunction]
	 public float GetVideoProgress(string url)
	{
		url = VideoBase.replaceFilenameFunction( url ).Replace("\\", "/");
		return DownloadManager.Get().GetDownloadProgress(url);
	}
	
	
	
	public FadeHelper f;
}
