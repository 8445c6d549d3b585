using System;

namespace RENRILIO.Common
{
	/// <summary>
	/// Log
	/// </summary>
	public class Log
	{
		public static string LOG_FILE_NAME = @"c:\renrilio.log";

		/// <summary>
		/// Appends the text as one line, after the time, to LOG_FILE_NAME.
		/// </summary>
		public static void Write(string text)
		{
			lock (typeof(Log))
			{
				System.IO.File.AppendAllText(LOG_FILE_NAME, getLogTime() + text + Environment.NewLine);
			}
		}
		/// <summary>
		/// Formats the time with invariant culture and ends it with a '|' separator.
		/// </summary>
		static string getLogTime()
		{
			return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "|";
		}
	}
}
