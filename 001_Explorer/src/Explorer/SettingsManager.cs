namespace Explorer
{
	/// <summary>
	/// Settings of the program: the dome projection and OSC switches, the view mode and the star
	/// brightness floor.
	/// </summary>
	public class SettingsManager
	{
		public enum ViewMode { SPHERE, DOME, FLAT }

		private static SettingsManager instance;

		public static bool useOmnity = false;
		public static bool useOSCNetworking = false;

		public float minStarBrightnessMultiplier = 1.0f;
		public ViewMode viewMode = ViewMode.SPHERE;

		public static SettingsManager Get()
		{
			if (instance == null)
			{
				instance = new SettingsManager();
			}
			return instance;
		}
	}
}
