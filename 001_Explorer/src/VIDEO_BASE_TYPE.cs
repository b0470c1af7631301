/*
 * Chooses a video player type from a declared type string and a file name. The declared string and
 * the file extension are each mapped to a type, and a name with no extension is treated as a DDS
 * frame folder. When both sides agree, the shared type is used. On a conflict the extension wins
 * if it is usable, and anything unresolved falls back to OGV, so NormalizeVideoType only returns
 * OGV, AVPRO or DDS.
 */
using UnityEngine;

public static class VIDEO_BASE_TYPE_Helpers
{
	public enum VIDEO_BASE_TYPE
	{
		OGV,
		AVPRO,
		DDS,
		/// <summary>
		/// Negative values mark failures, while the three player types take 0, 1 and 2.
		/// </summary>
		ERROR_UNKNOWN = -1,
		ERROR_DIRECTORY = -2
	}
	const VIDEO_BASE_TYPE DEFAULTVIDEO_BASE_TYPE = VIDEO_BASE_TYPE.OGV;
	
	static VIDEO_BASE_TYPE GetVideoTypeFromExtension (string filename)
	{
		if (filename == string.Empty || filename == null) return VIDEO_BASE_TYPE.ERROR_UNKNOWN;
		
		string extension = System.IO.Path.GetExtension(filename).ToLower().Trim().Replace(".", string.Empty);

		// A name with no extension is taken as a directory, which NormalizeVideoType turns into
		// DDS.
		if (extension == string.Empty || extension == null) 
			return VIDEO_BASE_TYPE.ERROR_DIRECTORY;
		// mov logs a warning but still maps to AVPRO.
		if (extension == "mov") 
		{
			L.LogWarning("MOV NOT SUPPORTED ON THIS PLATFORM");
			return VIDEO_BASE_TYPE.AVPRO;
		}
		if (extension == "wmv") 
		{
			return VIDEO_BASE_TYPE.AVPRO;
		}
		
		if (extension == "mp4" || extension == "m4v"  || extension == "avi" || extension == "mpg" || extension == "mpeg") 
		{
			return VIDEO_BASE_TYPE.AVPRO;
		}
		if (extension == "ogg" || extension == "ogv") 
		{
			return VIDEO_BASE_TYPE.OGV;
		}
		
		L.LogError("Unknown video format " + filename + " : " + extension);
		return VIDEO_BASE_TYPE.ERROR_UNKNOWN;
	}
	
	/// <summary>
	/// Only the three player types count as usable; the error values and any other number return
	/// false.
	/// </summary>
	static bool VIDEOTYPE_PARSED_OK(VIDEO_BASE_TYPE vbt)
	{
		switch (vbt)
		{
		default: L.LogError("UNKONWN TYPE " + vbt.ToString()); return false;
		case VIDEO_BASE_TYPE.OGV: return true;
		case VIDEO_BASE_TYPE.AVPRO: return true;	
		case VIDEO_BASE_TYPE.DDS: return true;	
		
		case VIDEO_BASE_TYPE.ERROR_UNKNOWN: return false;
		case VIDEO_BASE_TYPE.ERROR_DIRECTORY: return false;
		}
	}
	
	public static VIDEO_BASE_TYPE NormalizeVideoType (string _videotype, string filename)
	{

		VIDEO_BASE_TYPE returnvideotype = VIDEO_BASE_TYPE.ERROR_UNKNOWN;
		VIDEO_BASE_TYPE overridevideotype = GetVideoTypeFromExtension (filename);

		
		string vt = _videotype.Trim().ToLower();
		
		if (vt == string.Empty)
		{ 
			returnvideotype = VIDEO_BASE_TYPE.ERROR_UNKNOWN;
		}
		else if (vt == "ogg") 
		{
			returnvideotype = VIDEO_BASE_TYPE.OGV;
		}
		else if (vt == "ogv") 
		{
			returnvideotype = VIDEO_BASE_TYPE.OGV;
		}
		else if (vt == "mp4" || vt == "m4v" )
		{
			Debug.LogWarning("mp4 may not work on this platform, you will need to tweak the codecs, etc");
			returnvideotype = VIDEO_BASE_TYPE.AVPRO;
		}
		else if (vt == "mov")
		{
			Debug.LogWarning("MOV will not work on this platform");
			returnvideotype = VIDEO_BASE_TYPE.AVPRO;
		}
		else if (vt == "avi")
		{
			Debug.LogWarning("AVI May not work on this platform, depending on the codecs (just because it works in WMP/QT does not mean it will work in explorer)");
			returnvideotype = VIDEO_BASE_TYPE.AVPRO;
		}
		else if (vt == "mpg" || vt == "mpeg")
		{
			Debug.LogWarning("MPG May not work on this platform, depending on the codecs (just because it works in WMP/QT does not mean it will work in explorer)");
			returnvideotype = VIDEO_BASE_TYPE.AVPRO;
		}
		else if (vt == "wmv") 
		{
			returnvideotype = VIDEO_BASE_TYPE.AVPRO;
		}
		else if (vt == "dds")
		{
			returnvideotype = VIDEO_BASE_TYPE.DDS;
		}
		else if (vt == "avpro")
		{
			returnvideotype = VIDEO_BASE_TYPE.AVPRO;
		}
		else
		{
			returnvideotype = VIDEO_BASE_TYPE.ERROR_UNKNOWN;
		}
		
		
		// A folder name, or a declared type of DDS in any letter case, forces the extension side
		// to DDS. Example: ("", "clips/frames") gives unknown against DDS, and DDS is returned.
		if (overridevideotype == VIDEO_BASE_TYPE.ERROR_DIRECTORY)
		{
			overridevideotype = VIDEO_BASE_TYPE.DDS;
		}
		else if (_videotype.ToUpper () == "DDS") {
				overridevideotype = VIDEO_BASE_TYPE.DDS;
		}
		
		
		//DETERMINE TYPE
		//File type and define video type both agree
		if (returnvideotype == overridevideotype)
		{
			if (VIDEOTYPE_PARSED_OK(returnvideotype)) return returnvideotype;
			else
			{
				L.LogError("Video type and file extension was not set");
				// Reached when both sides agree but neither is usable, for example an empty type
				// with an unrecognized extension.
				return VIDEO_BASE_TYPE.OGV;
			}
		}
		//if there's a conflict
		else if (VIDEOTYPE_PARSED_OK(overridevideotype))
		{
			if(VIDEOTYPE_PARSED_OK(returnvideotype))
 			{
				L.LogWarning("WARNING, the video.type does not match the file extension " + _videotype + " " + filename);
			}
			return overridevideotype;
		}
		else if(VIDEOTYPE_PARSED_OK(returnvideotype))
		{
			return returnvideotype;
		}
		else
		{
			return VIDEO_BASE_TYPE.OGV;
		}
	}
}
