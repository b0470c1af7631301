namespace Explorer
{
	/// <summary>
	/// The simulation time of this frame and of the two frames before it, in J2000 seconds.
	/// </summary>
	public class TimeManager
	{
		private static TimeManager instance;

		public double time;
		public double lastTime;
		public double lastLastTime;

		public static TimeManager Get()
		{
			if (instance == null)
			{
				instance = new TimeManager();
			}
			return instance;
		}

		public void Update(double clockTime)
		{
			lastLastTime = lastTime;
			lastTime = time;
			time = clockTime;
		}
	}
}
