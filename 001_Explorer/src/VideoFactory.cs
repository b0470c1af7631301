/*
 * Builds a VideoBase from an XML element. It reads video.type and the media URL and resolves them
 * through NormalizeVideoType. The matching player is created only when VideoFeatureSupport reports
 * that type as supported; otherwise the reason is logged and null is returned. A created player
 * then reads its extra attributes and, when it has a file name, starts loading on the
 * CoroutineManager.
 */
using UnityEngine;


public static class  VideoFactory
{
	
	
	public static VideoBase Spawn (Common.Xml.XmlElement rootElem)
	{
		string videoTypeAttribute = Common.Xml.XmlParser.ParseUrlAttribute("video.type", rootElem, string.Empty);
		
		string videoFilename 	= VideoBase.ParseURLFromXML(rootElem);
		
		VIDEO_BASE_TYPE_Helpers.VIDEO_BASE_TYPE vbt = VIDEO_BASE_TYPE_Helpers.NormalizeVideoType(videoTypeAttribute, videoFilename);
		
		VideoBase v = null;
		switch (vbt)
		{
		case VIDEO_BASE_TYPE_Helpers.VIDEO_BASE_TYPE.OGV:
			// Any status other than SUPPORTED leaves v null, so the method returns null.
			if (VideoFeatureSupport.OGVSupport == VideoFeatureSupport.STATUS.SUPPORTED)
			{
				v = new VideoOGV();			
			}
			else
			{
				L.LogWarning("OGV not available...");
			}
			break;
		case VIDEO_BASE_TYPE_Helpers.VIDEO_BASE_TYPE.AVPRO:
			if (VideoFeatureSupport.AVProSupport == VideoFeatureSupport.STATUS.SUPPORTED)
			{
				v = new VideoAVPRO();
			}
			else if (VideoFeatureSupport.AVProSupport == VideoFeatureSupport.STATUS.NOT_INSTALLED_BUT_SUPPORTED)
			{
				L.LogError("QuickTime/Windows Media Player not working... Please install QuickTime if on mac or update windows media player on windows");
			}
			else if (VideoFeatureSupport.AVProSupport == VideoFeatureSupport.STATUS.NOT_SUPPORTED)
			{
				L.LogWarning("AVPRO Video not supported in this build");	
			}
			else
			{
				L.LogWarning("Unknown option " + VideoFeatureSupport.AVProSupport.ToString());
			}
			break;
		case VIDEO_BASE_TYPE_Helpers.VIDEO_BASE_TYPE.DDS:
			if (VideoFeatureSupport.DDSSupport == VideoFeatureSupport.STATUS.SUPPORTED)
			{
				v = new VideoDDS();
			}
			else if (VideoFeatureSupport.DDSSupport == VideoFeatureSupport.STATUS.WRONG_RENDERER_BUT_SUPPORTED)
			{
				L.LogError ("VideoFeatureSupport.DDSSupport: WRONG_RENDERER_BUT_SUPPORTED, please restart using -force-opengl command line flag or contact support@videoplayer.example for more info");
			}
			else if (VideoFeatureSupport.DDSSupport == VideoFeatureSupport.STATUS.NOT_INSTALLED_BUT_SUPPORTED)
			{
				L.LogError ("DDS not installed, please send error report to support@videoplayer.example");
			}
			else if (VideoFeatureSupport.DDSSupport == VideoFeatureSupport.STATUS.NOT_SUPPORTED)
			{
				L.LogError ("DDS Type not supported in this build.");	
			}
			else
			{
				L.LogWarning("VideoFeatureSupport.DDSSupport : Unknown option " + VideoFeatureSupport.DDSSupport.ToString());
			}
			break;
			
		default:
			L.LogError("Unknown video type " + vbt);
			break;
			
			
		}

		if (v == null) return v;

		// Extra attributes are read before the load starts, so a DDS player's baseFPS is in place
		// for its first frames.
		v.ParseAdditionalAttributes(rootElem);

		
		if (!StringExtensions.IsNullOrEmpty(v.filename))
		{
			// The load targets the player's current state and passes no completion or cancel
			// callbacks.
			CoroutineManager.Get().StartCoroutine( v.CoroutineStopAndLoad(v.state, null, null) );
		}
		
		return v;
		
	}

}
