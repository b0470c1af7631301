using UnityEngine;

/// <summary>
/// Hosts coroutines of objects that are not components themselves (videos, layers, fades). Made on
/// first use on its own game object, which lives for the whole run.
/// </summary>
public class CoroutineManager : MonoBehaviour
{
	static CoroutineManager singleton;

	public static CoroutineManager Get()
	{
		if (singleton == null)
		{
			GameObject go = new GameObject("@@CoroutineManager");
			singleton = go.AddComponent<CoroutineManager>();
		}
		return singleton;
	}
}
