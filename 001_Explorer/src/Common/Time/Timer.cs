using System;
using Common.Xml;

namespace Common.Time
{
	/// <summary>
	/// Counts frame time from startingTime towards endingTime, in seconds, upwards or downwards,
	/// and calls onTimerFinish once when it gets there. It runs from its creation.
	/// </summary>
	public class Timer
	{
		public Action onTimerFinish;
		public float startingTime;
		public float endingTime;
		public float currentTime;
		public bool isFinished;

		/// <summary>
		/// Reads the startingTime and endingTime attributes (both 0 when absent); returns null for
		/// a missing element.
		/// </summary>
		public static Timer Parse(XmlElement rootElem)
		{
			if (rootElem == null)
			{
				return null;
			}
			Timer timer = new Timer();
			timer.startingTime = XmlParser.ParseFloatAttribute("startingTime", rootElem, timer.startingTime);
			timer.endingTime = XmlParser.ParseFloatAttribute("endingTime", rootElem, timer.endingTime);
			timer.currentTime = timer.startingTime;
			return timer;
		}

		public void Update()
		{
			if (isFinished)
			{
				return;
			}
			float step = DeltaTimeManager.dt;
			if (endingTime >= startingTime)
			{
				currentTime = Math.Min(currentTime + step, endingTime);
			}
			else
			{
				currentTime = Math.Max(currentTime - step, endingTime);
			}
			if (currentTime == endingTime)
			{
				isFinished = true;
				if (onTimerFinish != null)
				{
					onTimerFinish();
				}
			}
		}

		/// <summary>
		/// Update with any exception written to the console instead of thrown.
		/// </summary>
		public void TrappedUpdate()
		{
			try
			{
				Update();
			}
			catch (Exception e)
			{
				Explorer.Console.Get().Write("Timer update failed: " + e, true);
			}
		}
	}
}
