using System;

namespace RENRILIO.Common
{
	/// <summary>
	/// Log
	/// </summary>
	public class Log
	{
		public static string LOG_FILE_NAME = @"c:\renrilio.log";

		public static void Write(string text)
		{
		}
		/// <summary>
		/// Formats the time with invariant culture and ends it with a '|' separator.
		/// </summary>
		static string getLogTime()
		{
			return DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "|";
		}
	}
}
