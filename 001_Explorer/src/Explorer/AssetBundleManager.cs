/*
 * Lazily created single manager that keeps loaded asset bundles by name and loads resources from
 * them. A resource location names its bundle in its third '/'-separated segment, so both lookup
 * methods reject locations with fewer than three segments.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Explorer
{
    public class 
	AssetBundleManager 
	{
		private Dictionary<string,AssetBundle> assetBundles =
			new Dictionary<string, AssetBundle>();
		
		
		private static AssetBundleManager instance = null;
		
		public static AssetBundleManager Get()
		{
			if(instance == null)
			{
				instance = new AssetBundleManager();
			}
			return instance;
		}
		
		public void 
		loadAssetBundle( 
			string assetBundleName,
			AssetBundle assetBundle
			)
		{
			// Reusing a name unloads the bundle it held; objects already loaded from it stay.
			if (assetBundles.ContainsKey(assetBundleName) && assetBundles[assetBundleName] != assetBundle)
			{
				assetBundles[assetBundleName].Unload(false);
			}
			assetBundles[assetBundleName] = assetBundle;
			Console.Log("Loaded Asset Bundle: " + assetBundleName);
		}
		
		public void 
		unloadAssetBundle( 
			string assetBundleName
			)
		{	
			if ( assetBundles.ContainsKey(assetBundleName) )
			{
				// Unload(true) also destroys objects already loaded from the bundle. An unknown
				// name does nothing here but is still logged as unloaded.
				assetBundles[assetBundleName].Unload(true);
				assetBundles.Remove(assetBundleName);
			}
			Console.Log("Unloaded Asset Bundle: " + assetBundleName);
		}
		
 		public bool
		assetBundleOfResourceIsLoaded( 
			string location
			)
		{
			string[] splitLocation = location.Split('/');
			if ( splitLocation.Length < 3 ) 
			{
				Console.Get().Write("Resource, " + location + " is malformed (needs more /'s).");
				return false;
			}

			// For example "assets/bundles/stars/sun.prefab" names bundle "stars". A leading slash
			// adds an empty first segment, so "/a/b" names "b".
			string assetBundleName = location.Split('/')[2];

			return assetBundles.ContainsKey(assetBundleName);
		}
		
		public UnityEngine.Object
		loadResource( 
			string location
			)
		{
			string[] splitLocation = location.Split('/');
			if ( splitLocation.Length < 3 ) 
			{
				Console.Get().Write("Resource " + location + " is malformed (needs more '/'s).");
				return null;
			}
			
			string assetBundleName = location.Split('/')[2];
			
			if ( !assetBundles.ContainsKey(assetBundleName) )
			{
				Console.Get().Write("Asset bundle " + assetBundleName + " is not loaded.");
				return null;
			}
			
			// The whole location, not just the part after the bundle name, is the asset name
			// looked up inside the bundle.
			if ( !assetBundles[assetBundleName].Contains(location) )
			{
				Console.Get().Write("Resource " + location + " is not found within asset bundle " + assetBundleName + ".");
				return null;
			}
			
			return assetBundles[assetBundleName].Load(location);
		}		

    } // end AssetBundleManager
} // end namespace Explorer
