namespace Common.Time
{
	/// <summary>
	/// The frame time that interface animations and fades advance by.
	/// </summary>
	public static class DeltaTimeManager
	{
		public static float dt { get { return UnityEngine.Time.deltaTime; } }
	}
}
