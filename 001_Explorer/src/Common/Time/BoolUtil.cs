namespace Common.Time
{
	public static class BoolUtil
	{
		/// <summary>
		/// True for "true", "yes" and "1" in any case and with surrounding spaces; false for
		/// anything else.
		/// </summary>
		public static bool Parse(string text)
		{
			bool value;
			return TryParse(text, out value) && value;
		}

		/// <summary>
		/// Reads true/yes/1 and false/no/0 in any case; returns false for other text.
		/// </summary>
		public static bool TryParse(string text, out bool value)
		{
			switch (text == null ? string.Empty : text.Trim().ToLowerInvariant())
			{
				case "true":
				case "yes":
				case "1":
					value = true;
					return true;
				case "false":
				case "no":
				case "0":
					value = false;
					return true;
				default:
					value = false;
					return false;
			}
		}
	}
}
