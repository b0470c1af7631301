using System;
using System.Globalization;

namespace Common.Time
{
	/// <summary>
	/// Conversions between UTC, Julian dates and J2000 seconds. J2000 seconds count from
	/// 2000-01-01T12:00:00 TT, which is 2000-01-01T11:58:55.816 UTC; leap seconds after the epoch
	/// are not counted.
	/// </summary>
	public static class TimeUtil
	{
		private static readonly DateTime j2000EpochUtc = new DateTime(2000, 1, 1, 11, 58, 55, 816, DateTimeKind.Utc);

		/// <summary>
		/// The Julian date of the J2000 epoch.
		/// </summary>
		private const double j2000JulianDate = 2451545.0;

		/// <summary>
		/// Reads an ISO 8601 date and time such as "2012-08-06T05:17:57Z"; a time without a zone
		/// is taken as UTC. Throws FormatException for text that is not a date.
		/// </summary>
		public static double UtcToJ2000(string utc)
		{
			DateTime dateTime = DateTime.Parse(utc, CultureInfo.InvariantCulture,
				DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
			return (dateTime - j2000EpochUtc).Ticks / (double)TimeSpan.TicksPerSecond;
		}

		/// <summary>
		/// The UTC date and time of a J2000 second count, to the tick.
		/// </summary>
		public static DateTime J2000ToDateTime(double j2000Seconds)
		{
			return j2000EpochUtc.AddTicks((long)Math.Round(j2000Seconds * TimeSpan.TicksPerSecond));
		}

		public static double JulianDateToJ2000(double julianDate)
		{
			return (julianDate - j2000JulianDate) * 86400.0;
		}

		/// <summary>
		/// Formats the UTC time with a DateTime format string in the invariant culture.
		/// </summary>
		public static string J2000SecondsToFormattedString(double j2000Seconds, string format)
		{
			return J2000ToDateTime(j2000Seconds).ToString(format, CultureInfo.InvariantCulture);
		}
	}
}
