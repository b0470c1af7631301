/*
 * Keeps a static, name-keyed table of SpheroidTexturePatch objects and lets callers replace a
 * patch's longitude and latitude bounds by name; the patch then recomputes its scale and offset.
 */
using UnityEngine;

using System.Collections.Generic;
using Common.Xml;

using Explorer.Objects;

class SpheroidTexturePatchCollection : MonoBehaviour
{
	
	static SpheroidTexturePatchCollection singleton;
	
	/// <summary>
	/// Static, so all callers share it; one patch per name.
	/// </summary>
	static Dictionary<string, SpheroidTexturePatch> patches = new Dictionary<string, SpheroidTexturePatch>();
	
	public static bool ContainsPatch(string s)
	{
		return patches.ContainsKey(s);
	}
	
	public static SpheroidTexturePatch GetPatch(string s)
	{
		return patches[s];
	}
	public static void SetPatch(string s, SpheroidTexturePatch patch)
	{
			// A duplicate name replaces the earlier patch after a warning.
			if ( ContainsPatch(s) ) 
			{
				L.LogWarning("Warning, overwriting SpheroidTexturePatch in hash .  Make sure BaseImageLayer names are unique" + s);
			}
			patches[s] = patch;	
	}
	public static void RemovePatch(string s, SpheroidTexturePatch patch)
	{
			if (s == null || s == string.Empty) return;
			
			// Removal needs the stored patch to be the same object, so an older patch cannot
			// remove a newer one registered under its name.
			if (ContainsPatch(s) && patches[s] == patch)
			{
				patches.Remove (s);
			}
	}
	
	void Awake ()
	{
		singleton = this;
	}
	public static SpheroidTexturePatchCollection Get ()
	{
		return singleton;
	}
	public static void SetGeoDegrees(string name, float minLon, float maxLon, float minLat, float maxLat)
	{
		
		// GetPatch throws on an unknown name, so it is asked only for a name it holds.
		SpheroidTexturePatch stp = ContainsPatch(name) ? GetPatch(name) : null;
		if (stp == null) { L.LogError ("SetGeoDegrees(" + name + " is not found"); return; }
		
		stp.longmin = minLon;
		stp.longmax = maxLon;
		stp.latmin = minLat;
		stp.latmax = maxLat;
		
		stp.RegenerateScaleOffset();
		
	}
	void Start ()
	{
	}
	
	
}
