using UnityEngine;

public static class AVProManagerExtensions
{
	/// <summary>
	/// The running AVProManager; when none exists one is made on its own game object. Null only
	/// when the manager cannot be made.
	/// </summary>
	public static AVProManager GetOrMakeSingleton()
	{
		if (AVProManager.Instance != null)
		{
			return AVProManager.Instance;
		}
		AVProManager found = Object.FindObjectOfType(typeof(AVProManager)) as AVProManager;
		if (found != null)
		{
			return found;
		}
		GameObject go = new GameObject("@@AVProManager");
		return go.AddComponent<AVProManager>();
	}
}
