/*
 * Writes comma-separated log lines to a text file under a fixed subfolder of a configurable root,
 * filtering each message by a per-zone verbosity level, and keeps the number of archived files
 * bounded by rotating them through a numbered sequence. Static settings from InitializeSettings
 * must be in place before any Logger is built, because the constructor copies the root folder and
 * derives the archive count from them. Every instance writes through one static StreamWriter under
 * a lock on the Logger type, while zone lookups and level filtering lock the instance. Zone levels
 * can be changed while running by editing a small per-logger level file, which is re-read on a
 * configurable interval. When the active file grows past the size limit it is renamed to the next
 * sequence number, and the oldest archive is deleted.
 */
using System.Runtime.InteropServices;
using System.Collections.Specialized;
using System.Text;
using System;
using Microsoft.Win32;
using System.IO;
using System.Threading;

namespace GalbeRia.EGateway
{
	/// <summary>
	/// Holds an ordered array of zones whose first entry is the default zone used by the Log
	/// overloads; that first zone's name also names the level file, so loggers with the same
	/// primary zone share one level file.
	/// </summary>
	public class Logger : ICloneable
	{
		/// <summary>
		/// Width of the zone column in each log line; Init truncates zone names to this length so
		/// the column stays aligned.
		/// </summary>
		public const int ZoneFieldWidth = 12;
		/// <summary>
		/// Root folder copied into each new instance; Init appends the EGatewayLog subfolder to it.
		/// </summary>
		public static string m_DefaultFileRootDir = @".";
		/// <summary>
		/// Free-space floor compared against FreeDiskSpace in ManageLogFiles; falling below it
		/// forces a rotation regardless of file size.
		/// </summary>
		public static uint m_DiskThreshold = 10 * 1024 * 1024;
		/// <summary>
		/// Divided by m_MaxLogFileSize in Init to get how many archives are kept; with both
		/// defaults that is 10 MB / 1 MB = 10 archives.
		/// </summary>
		public static uint m_TotalLogSize = 10 * 1024 * 1024;
		/// <summary>
		/// Size in bytes past which the active file is rotated after a write; zero leaves the
		/// archive count at its field default.
		/// </summary>
		public static uint m_MaxLogFileSize = 1 * 1024 * 1024;
		/// <summary>
		/// Adds a stack pointer column to each line, but only when the platform is WinCE.
		/// </summary>
		public static bool m_LogStackPointer = false;
		/// <summary>
		/// When set, each line holds only the comma-stripped message with no timestamp, level, zone
		/// or thread columns.
		/// </summary>
		public static bool m_LogOnlyMessage = false;
		/// <summary>
		/// Shared by every instance and accessed only under lock(typeof(Logger)); set to null
		/// whenever the active file is created, moved or deleted so the next write reopens it.
		/// </summary>
		private static StreamWriter m_LogFileWriter = null;

		/// <summary>
		/// Zone 0 is the default zone; the array order must match the line order of the level file
		/// for UpdateLogLevels to accept it.
		/// </summary>
		private LoggingZone[] m_LoggingZones;
		/// <summary>
		/// Ends with a backslash after Init, so the file-name helpers append names directly to it.
		/// </summary>
		private string m_FileRootDir = "";
		private TimeSpan m_LogLevelsUpdateInterval;
		private DateTime m_TimeOfLastProcessing;
		/// <summary>
		/// False until LogLevelUpdateInterval is set to a nonzero span; DoProcessing does nothing
		/// while it is false.
		/// </summary>
		private bool m_LogLevelsUpdateEnabled;
		/// <summary>
		/// Timestamp of the level file at its last read or write; UpdateLogLevels skips parsing
		/// when the file's last-write time still equals it.
		/// </summary>
		private DateTime m_TimeLogLevelFileLastModified;
		/// <summary>
		/// Path of the level file, built from the primary zone name.
		/// </summary>
		private string m_LogLevelName;
		/// <summary>
		/// Path of the file currently written; reset to the unnumbered name after each rotation so
		/// the next write recreates it.
		/// </summary>
		private string m_ActiveLogFileName;
		/// <summary>
		/// Path of the file holding the next archive sequence number.
		/// </summary>
		private string m_LogFileSequenceName;
		/// <summary>
		/// Number of archives kept; replaced in Init by m_TotalLogSize / m_MaxLogFileSize when the
		/// maximum file size is nonzero.
		/// </summary>
		private ushort m_NumLogFiles = 10;


		/// <summary>
		/// Native import used only to fill the stack pointer column on WinCE when m_LogStackPointer
		/// is set.
		/// </summary>
		[DllImport("SyleZa.dll", CharSet=CharSet.Unicode)]
		public static extern uint GetStackPointer();

		/// <summary>
		/// Loads the static settings; missing or empty keys keep the current values, and a
		/// non-numeric size or non-boolean flag makes Convert throw out of this method. Call it
		/// before constructing loggers, since existing instances have already copied the root
		/// folder and archive count.
		/// </summary>
		public static void InitializeSettings(string logFileRootDirectory, NameValueCollection settingsCollection)
		{
			LoggerSettings settings = new LoggerSettings(settingsCollection);

			// The provided directory is the default here, not the current static value; the value
			// read from settings comes back upper-cased by LoggerSettings.
			m_DefaultFileRootDir = settings.GetValue("LogRootDir", logFileRootDirectory);
			m_DiskThreshold = settings.GetValue("DiskThreshold", m_DiskThreshold);
			m_TotalLogSize = settings.GetValue("TotalLogSize", m_TotalLogSize);
			m_MaxLogFileSize = settings.GetValue("MaxLogFileSize", m_MaxLogFileSize);
			m_LogStackPointer = settings.GetValue("LogStackPointer", m_LogStackPointer);
		}

		public string ActiveLogFileName
		{
			get { return m_ActiveLogFileName; }
		}

		public string FileRootDir
		{
			get { return m_FileRootDir; }
		}

		/// <summary>
		/// Builds a logger with a single zone at index 0, which becomes the default zone and names
		/// the level file.
		/// </summary>
		public Logger(string primaryZone)
		{
			LoggingZone zone = new LoggingZone(primaryZone, 0);
			m_LoggingZones = new LoggingZone[1];
			m_LoggingZones[0] = zone;
			m_FileRootDir = m_DefaultFileRootDir;
			Init();
		}

		/// <summary>
		/// Keeps the caller's array itself, so later changes the caller makes to those zones are
		/// seen by this logger and Init's name trimming changes the caller's zones.
		/// </summary>
		public Logger(LoggingZone[] loggingZones)
		{
			m_LoggingZones = new LoggingZone[loggingZones.Length];
			m_LoggingZones = loggingZones;
			m_FileRootDir = m_DefaultFileRootDir;
			Init();
		}

		/// <summary>
		/// Deep-copies the zones so the clone's levels can change independently, while strings,
		/// paths and the static writer stay shared.
		/// </summary>
		public Object Clone()
		{
			Logger objCopy = (Logger)this.MemberwiseClone();
			// Cloning the array alone would still share zone objects, so each element is then
			// replaced with its own clone.
			objCopy.m_LoggingZones = (LoggingZone[])this.m_LoggingZones.Clone();
			int i = 0;
			foreach (LoggingZone zone in this.m_LoggingZones)
			{
				objCopy.m_LoggingZones[i++] = (LoggingZone)zone.Clone();
			}
			return objCopy;
		}

		/// <summary>
		/// Shared setup for both constructors: fixes the folder, cleans zone names, derives file
		/// paths and the archive count, then loads or writes the level file before live updates are
		/// turned off.
		/// </summary>
		private void Init()
		{
			// With the default root ".", the folder becomes .\EGatewayLog\ and every file name
			// below is appended to it.
			m_FileRootDir += @"\" + @"EGatewayLog\";
			foreach (LoggingZone zone in m_LoggingZones)
			{
				// Commas are removed because each log line and the level file are comma-separated;
				// a comma in a name would split the field.
				zone.m_ZoneName = zone.m_ZoneName.Replace(",", "");
				// For example a name of 15 characters keeps its first 12, so callers looking a
				// zone up by name must pass the truncated form.
				if (zone.m_ZoneName.Length > ZoneFieldWidth)
				{
					zone.m_ZoneName = zone.m_ZoneName.Substring(0, ZoneFieldWidth);
				}
			}
			CreateRootDirectories();
			m_ActiveLogFileName = GetLogFileName();
			m_LogFileSequenceName = GetLogFileSequenceName();
			if (m_MaxLogFileSize > 0)
			{
				// Integer division, so 15 MB total with 4 MB files keeps 3 archives.
				m_NumLogFiles = (ushort)(m_TotalLogSize / m_MaxLogFileSize);
			}
			m_LogLevelName = GetLogLevelFileName(m_LoggingZones[0].m_ZoneName);
			m_TimeLogLevelFileLastModified = new DateTime(0);
			// Runs once at construction to apply levels from an existing level file or create one
			// from the current zones.
			UpdateLogLevels();
			// Set after the initial read so periodic re-reads stay off until a nonzero
			// LogLevelUpdateInterval is assigned.
			m_LogLevelsUpdateEnabled = false;
			m_LogLevelsUpdateInterval = new TimeSpan(0, 0, 0);
			m_TimeOfLastProcessing = DateTime.Now;
		}

		/// <summary>
		/// Creates the log folder under the type-wide lock so concurrent constructors do not race
		/// on the same directory; failures are passed to HandleLoggingError instead of thrown.
		/// </summary>
		private void CreateRootDirectories()
		{
			try
			{
				lock (typeof(Logger))
				{
                    string forceDeadlock = string.Copy(m_FileRootDir);
					if (!Directory.Exists(m_FileRootDir)) Directory.CreateDirectory(m_FileRootDir);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError("Exception creating log folder [" + e.ToString() + "]");
			}
		}

		/// <summary>
		/// A nonzero span turns on periodic re-reading of the level file; a zero span turns it off.
		/// </summary>
		public TimeSpan LogLevelUpdateInterval
		{
			get
			{
				return m_LogLevelsUpdateInterval;
			}
			set
			{
				lock (this)
				{
					m_LogLevelsUpdateInterval = value;
					if (m_LogLevelsUpdateInterval.TotalSeconds != 0)
					{
						// Reads the file right away only on the transition from disabled to
						// enabled, so resetting an already active interval does not force a read.
						if (!m_LogLevelsUpdateEnabled)
						{
							UpdateLogLevels();
						}
						m_LogLevelsUpdateEnabled = true;
					}
					else
					{
						m_LogLevelsUpdateEnabled = false;
					}
				}
			}
		}

		/// <summary>
		/// Returns the default zone's level, or LIGHT_FLOW when the logger has no zones.
		/// </summary>
		public ELogLevel GetVerbosity()
		{
			ELogLevel level;
			lock (this)
			{
				LoggingZone zone = FindDefaultZone();
				if (zone == null) return ELogLevel.LIGHT_FLOW;
				level = zone.m_LogLevel;
			}
			return level;
		}

		/// <summary>
		/// An index past the last zone yields LIGHT_FLOW; there is no check for negative indexes,
		/// so a negative one throws.
		/// </summary>
		public ELogLevel GetVerbosity(int zoneIndex)
		{
			ELogLevel level;
			lock (this)
			{
				LoggingZone zone = FindZone(zoneIndex);
				if (zone == null) return ELogLevel.LIGHT_FLOW;
				level = zone.m_LogLevel;
			}
			return level;
		}

		/// <summary>
		/// Name lookup is exact and case-sensitive against the trimmed names; an unknown or blank
		/// name is reported through HandleLoggingError and yields LIGHT_FLOW.
		/// </summary>
		public ELogLevel GetVerbosity(string zoneName)
		{
			ELogLevel level;
			lock (this)
			{
				LoggingZone zone = FindZone(zoneName);
				if (zone == null)
				{
					if (zoneName == null) HandleLoggingError("Null zone name (GetVerbosity)");
					else HandleLoggingError("Invalid zone name (GetVerbosity) " + zoneName);
					level = ELogLevel.LIGHT_FLOW;
				}
				else
					level = zone.m_LogLevel;
			}
			return level;
		}

		/// <summary>
		/// Returns the live array, not a copy, so changes to these zones alter what this logger
		/// filters.
		/// </summary>
		public LoggingZone[] GetLoggingZoneInfo()
		{
			return m_LoggingZones;
		}

		/// <summary>
		/// Level-filtered write to the default zone; returns false only when there is no zone or
		/// writing fails, and true when the message is filtered out.
		/// </summary>
		public bool Log(ELogLevel level, string msg)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindDefaultZone();
					if (zone == null) return false;
					// Runs before the filter so a level change just read from the file already
					// applies to this message.
					DoProcessing();
					// Higher level numbers mean more detail: a zone at 3 writes messages at 3 or
					// below and skips a message at 4, still returning true.
					if ((int)zone.m_LogLevel < (int)level) return true;
					return LogInternal(msg, zone, level);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		/// <summary>
		/// The overloads that take format arguments format with String.Format only after the filter
		/// passes, so suppressed messages are never formatted; a bad format string throws inside
		/// the try and returns false.
		/// </summary>
		public bool Log(ELogLevel level, string msg, object arg0)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindDefaultZone();
					if (zone == null) return false;
					DoProcessing();
					if ((int)zone.m_LogLevel < (int)level) return true;
					return LogInternal(String.Format(msg, arg0), zone, level);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool Log(ELogLevel level, string msg, object arg0, object arg1)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindDefaultZone();
					if (zone == null) return false;
					DoProcessing();
					if ((int)zone.m_LogLevel < (int)level) return true;
					return LogInternal(String.Format(msg, arg0, arg1), zone, level);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}


		public bool Log(ELogLevel level, string msg, object arg0, object arg1, object arg2)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindDefaultZone();
					if (zone == null) return false;
					DoProcessing();
					if ((int)zone.m_LogLevel < (int)level) return true;
					return LogInternal(String.Format(msg, arg0, arg1, arg2), zone, level);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool Log(ELogLevel level, string msg, object arg0, object arg1, object arg2, object arg3)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindDefaultZone();
					if (zone == null) return false;
					DoProcessing();
					if ((int)zone.m_LogLevel < (int)level) return true;
                    return LogInternal(String.Format(msg, arg0, arg1, arg2, arg3), zone, level);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool Log(ELogLevel level, string msg, params object[] args)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindDefaultZone();
					if (zone == null) return false;
					DoProcessing();
					if ((int)zone.m_LogLevel < (int)level) return true;
					return LogInternal(String.Format(msg, args), zone, level);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		/// <summary>
		/// The name-based leveled overloads do not call DoProcessing, so they never trigger a
		/// level-file re-read themselves.
		/// </summary>
		public bool LogToZone(ELogLevel level, string zoneName, string msg)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindZone(zoneName);
					if (zone == null) return false;
					if ((int)zone.m_LogLevel < (int)level) return true;
					return LogInternal(msg, zone, level);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool LogToZone(ELogLevel level, string zoneName, string msg, object arg0)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindZone(zoneName);
					if (zone == null) return false;
					if ((int)zone.m_LogLevel < (int)level) return true;
					return LogInternal(String.Format(msg, arg0), zone, level);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool LogToZone(ELogLevel level, string zoneName, string msg, object arg0, object arg1)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindZone(zoneName);
					if (zone == null) return false;
					if ((int)zone.m_LogLevel < (int)level) return true;
					return LogInternal(String.Format(msg, arg0, arg1), zone, level);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool LogToZone(ELogLevel level, string zoneName, string msg, object arg0, object arg1, object arg2)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindZone(zoneName);
					if (zone == null) return false;
					if ((int)zone.m_LogLevel < (int)level) return true;
					return LogInternal(String.Format(msg, arg0, arg1, arg2), zone, level);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool LogToZone(ELogLevel level, string zoneName, string msg, object arg0, object arg1, object arg2, object arg3)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindZone(zoneName);
					if (zone == null) return false;
					if ((int)zone.m_LogLevel < (int)level) return true;
					return LogInternal(String.Format(msg, arg0, arg1, arg2, arg3), zone, level);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool LogToZone(ELogLevel level, string zoneName, string msg, params object[] args)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindZone(zoneName);
					if (zone == null) return false;
					if ((int)zone.m_LogLevel < (int)level) return true;
					return LogInternal(String.Format(msg, args), zone, level);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		/// <summary>
		/// Index-based leveled overloads re-read levels when due, then filter and write like the
		/// default-zone overloads.
		/// </summary>
		public bool LogToZone(ELogLevel level, int zoneIndex, string msg)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindZone(zoneIndex);
					if (zone == null) return false;
					DoProcessing();
					if ((int)zone.m_LogLevel < (int)level) return true;
					return LogInternal(msg, zone, level);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool LogToZone(ELogLevel level, int zoneIndex, string msg, object arg0)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindZone(zoneIndex);
					if (zone == null) return false;
					DoProcessing();
					if ((int)zone.m_LogLevel < (int)level) return true;
					return LogInternal(String.Format(msg, arg0), zone, level);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool LogToZone(ELogLevel level, int zoneIndex, string msg, object arg0, object arg1)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindZone(zoneIndex);
					if (zone == null) return false;
					DoProcessing();
					if ((int)zone.m_LogLevel < (int)level) return true;
					return LogInternal(String.Format(msg, arg0, arg1), zone, level);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool LogToZone(ELogLevel level, int zoneIndex, string msg, object arg0, object arg1, object arg2)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindZone(zoneIndex);
					if (zone == null) return false;
					DoProcessing();
					if ((int)zone.m_LogLevel < (int)level) return true;
					return LogInternal(String.Format(msg, arg0, arg1, arg2), zone, level);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool LogToZone(ELogLevel level, int zoneIndex, string msg, object arg0, object arg1, object arg2, object arg3)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindZone(zoneIndex);
					if (zone == null) return false;
					DoProcessing();
					if ((int)zone.m_LogLevel < (int)level) return true;
					return LogInternal(String.Format(msg, arg0, arg1, arg2, arg3), zone, level);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool LogToZone(ELogLevel level, int zoneIndex, string msg, params object[] args)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindZone(zoneIndex);
					if (zone == null) return false;
					DoProcessing();
					if ((int)zone.m_LogLevel < (int)level) return true;
					return LogInternal(String.Format(msg, args), zone, level);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		/// <summary>
		/// Unleveled overloads skip the level filter and always write, tagging the line with
		/// LOG_ALWAYS_DEBUG as the message level.
		/// </summary>
		public bool Log(string msg)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindDefaultZone();
					if (zone == null) return false;
					DoProcessing();
					return LogInternal(msg, zone, ELogLevel.LOG_ALWAYS_DEBUG);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool Log(string msg, object arg0)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindDefaultZone();
					if (zone == null) return false;
					DoProcessing();
					return LogInternal(String.Format(msg, arg0), zone, ELogLevel.LOG_ALWAYS_DEBUG);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool Log(string msg, object arg0, object arg1)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindDefaultZone();
					if (zone == null) return false;
					DoProcessing();
					return LogInternal(String.Format(msg, arg0, arg1), zone, ELogLevel.LOG_ALWAYS_DEBUG);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool Log(string msg, object arg0, object arg1, object arg2)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindDefaultZone();
					if (zone == null) return false;
					DoProcessing();
					return LogInternal(String.Format(msg, arg0, arg1, arg2), zone, ELogLevel.LOG_ALWAYS_DEBUG);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool Log(string msg, object arg0, object arg1, object arg2, object arg3)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindDefaultZone();
					if (zone == null) return false;
					DoProcessing();
                    return LogInternal(String.Format(msg, arg0, arg1, arg2, arg3), zone, ELogLevel.LOG_ALWAYS_DEBUG);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool Log(string msg, params object[] args)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindDefaultZone();
					if (zone == null) return false;
					DoProcessing();
					return LogInternal(String.Format(msg, args), zone, ELogLevel.LOG_ALWAYS_DEBUG);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		/// <summary>
		/// Unlike the leveled name overloads, these run DoProcessing first, even when the name then
		/// turns out not to match a zone.
		/// </summary>
		public bool LogToZone(string zoneName, string msg)
		{
			try
			{
				lock (this)
				{
					DoProcessing();
					LoggingZone zone = FindZone(zoneName);
					if (zone == null) return false;
					return LogInternal(msg, zone, ELogLevel.LOG_ALWAYS_DEBUG);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool LogToZone(string zoneName, string msg, object arg0)
		{
			try
			{
				lock (this)
				{
					DoProcessing();
					LoggingZone zone = FindZone(zoneName);
					if (zone == null) return false;
					return LogInternal(String.Format(msg, arg0), zone, ELogLevel.LOG_ALWAYS_DEBUG);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool LogToZone(string zoneName, string msg, object arg0, object arg1)
		{
			try
			{
				lock (this)
				{
					DoProcessing();
					LoggingZone zone = FindZone(zoneName);
					if (zone == null) return false;
					return LogInternal(String.Format(msg, arg0, arg1), zone, ELogLevel.LOG_ALWAYS_DEBUG);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool LogToZone(string zoneName, string msg, object arg0, object arg1, object arg2)
		{
			try
			{
				lock (this)
				{
					DoProcessing();
					LoggingZone zone = FindZone(zoneName);
					if (zone == null) return false;
					return LogInternal(String.Format(msg, arg0, arg1, arg2), zone, ELogLevel.LOG_ALWAYS_DEBUG);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool LogToZone(string zoneName, string msg, object arg0, object arg1, object arg2, object arg3)
		{
			try
			{
				lock (this)
				{
					DoProcessing();
					LoggingZone zone = FindZone(zoneName);
					if (zone == null) return false;
					return LogInternal(String.Format(msg, arg0, arg1, arg2, arg3), zone, ELogLevel.LOG_ALWAYS_DEBUG);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool LogToZone(string zoneName, string msg, params object[] args)
		{
			try
			{
				lock (this)
				{
					DoProcessing();
					LoggingZone zone = FindZone(zoneName);
					if (zone == null) return false;
					return LogInternal(String.Format(msg, args), zone, ELogLevel.LOG_ALWAYS_DEBUG);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		/// <summary>
		/// Unleveled index overloads always write to the chosen zone after any due level re-read.
		/// </summary>
		public bool LogToZone(int zoneIndex, string msg)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindZone(zoneIndex);
					if (zone == null) return false;
					DoProcessing();
					return LogInternal(msg, zone, ELogLevel.LOG_ALWAYS_DEBUG);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool LogToZone(int zoneIndex, string msg, object arg0)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindZone(zoneIndex);
					if (zone == null) return false;
					DoProcessing();
					return LogInternal(String.Format(msg, arg0), zone, ELogLevel.LOG_ALWAYS_DEBUG);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool LogToZone(int zoneIndex, string msg, object arg0, object arg1)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindZone(zoneIndex);
					if (zone == null) return false;
					DoProcessing();
					return LogInternal(String.Format(msg, arg0, arg1), zone, ELogLevel.LOG_ALWAYS_DEBUG);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool LogToZone(int zoneIndex, string msg, object arg0, object arg1, object arg2)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindZone(zoneIndex);
					if (zone == null) return false;
					DoProcessing();
					return LogInternal(String.Format(msg, arg0, arg1, arg2), zone, ELogLevel.LOG_ALWAYS_DEBUG);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}


		public bool LogToZone(int zoneIndex, string msg, object arg0, object arg1, object arg2, object arg3)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindZone(zoneIndex);
					if (zone == null) return false;
					DoProcessing();
                    return LogInternal(String.Format(msg, arg0, arg1, arg2, arg3), zone, ELogLevel.LOG_ALWAYS_DEBUG);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		public bool LogToZone(int zoneIndex, string msg, params object[] args)
		{
			try
			{
				lock (this)
				{
					LoggingZone zone = FindZone(zoneIndex);
					if (zone == null) return false;
					DoProcessing();
					return LogInternal(String.Format(msg, args), zone, ELogLevel.LOG_ALWAYS_DEBUG);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
			return false;
		}

		/// <summary>
		/// Re-reads the level file and applies changed levels; any mismatch in zone count or names,
		/// or a parse failure, makes it rewrite the file from the current in-memory levels instead.
		/// </summary>
		public void UpdateLogLevels()
		{
			try
			{
				// The type-wide lock serializes access to the level file and to the shared writer
				// used when a change is logged.
				lock (typeof(Logger))
				{
					DateTime lastWriteTime;
					try
					{
						// A missing file does not throw here but returns the fixed placeholder
						// time .NET uses for absent files, which differs from the stored time, so
						// the read below fails and the catch there writes the file.
						lastWriteTime = File.GetLastWriteTime(m_LogLevelName);
					}
					catch (Exception)
					{
						SaveCurrentLogLevels();
						return;
					}
					// Unchanged timestamp means nothing to do, which keeps the periodic check
					// cheap.
					if (lastWriteTime == m_TimeLogLevelFileLastModified) return;
					m_TimeLogLevelFileLastModified = lastWriteTime;

					LoggingZone[] loggingZonesFromFile;
					try
					{
						string levelStr;
						using (StreamReader sr = new StreamReader(m_LogLevelName))
						{
							levelStr = sr.ReadLine();
							// The first line is the zone count; a non-numeric count, or more zone
							// lines than the count, throws and leads to the file being rewritten.
							loggingZonesFromFile = new LoggingZone[Int32.Parse(levelStr)];
							int i = 0;
							while ((levelStr = sr.ReadLine()) != null)
							{
								// Each line is "name,level"; splitting also on spaces accepts a
								// space after the comma only when it adds an empty field after the
								// name, since the level is taken from the second field.
								string[] splits = levelStr.Split(new Char[] { ',', ' ' });
								LoggingZone zone = new LoggingZone(splits[0], i, (ELogLevel)(Int32.Parse(splits[1])));
								loggingZonesFromFile[i] = zone;
								++i;
							}
						}
					}
					catch (Exception e)
					{
						HandleLoggingError(String.Format("Exception parsing log level file [{0}]", e.ToString()));
						SaveCurrentLogLevels();
						return;
					}

					// The file must describe exactly the same zones as this logger, otherwise it
					// is overwritten with the current layout.
					if (m_LoggingZones.Length != loggingZonesFromFile.Length)
					{
						SaveCurrentLogLevels();
						return;
					}

					for (int i = 0; i < m_LoggingZones.Length; i++)
					{
						// Zones are matched by position, so reordering lines in the file counts as
						// a mismatch and triggers a rewrite.
						if (m_LoggingZones[i].m_ZoneName != loggingZonesFromFile[i].m_ZoneName)
						{
							SaveCurrentLogLevels();
							return;
						}
						else
						{
							// Only changed levels are applied and announced, so re-reading an
							// unchanged file logs nothing.
							if (m_LoggingZones[i].m_LogLevel != loggingZonesFromFile[i].m_LogLevel)
							{
								// enforce max debug levels
								if ((int)loggingZonesFromFile[i].m_LogLevel > 5)
								{
									// Values above 5 are clamped to ULTIMATE_DEBUG and values
									// below -3 to LOG_ALWAYS_ERROR, so for example 9 in the file
									// becomes ULTIMATE_DEBUG.
									loggingZonesFromFile[i].m_LogLevel = ELogLevel.ULTIMATE_DEBUG;
								}
								else if ((int)loggingZonesFromFile[i].m_LogLevel < -3)
								{
									loggingZonesFromFile[i].m_LogLevel = ELogLevel.LOG_ALWAYS_ERROR;
								}
								// actually change log levels
								m_LoggingZones[i].m_LogLevel = loggingZonesFromFile[i].m_LogLevel;
								string msg = String.Format("Updating Loglevels - loglevel for zone [{0}] changed to [{1}]",
								                           m_LoggingZones[i].m_ZoneName,
								                           (int)loggingZonesFromFile[i].m_LogLevel);
								// Written through LogInternal directly, so the notice bypasses the
								// zone filter.
								LogInternal(msg, m_LoggingZones[i], ELogLevel.LOG_ALWAYS_INFO);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
		}

		/// <summary>
		/// Removes the active file, every Log_* archive in the folder and the sequence file, so
		/// numbering restarts at 1; the LogZone_ level file does not match the pattern and keeps
		/// its levels.
		/// </summary>
		public void DeleteLog()
		{
			try
			{
				lock (typeof(Logger))
				{
					// The shared writer holds the active file open, so it is closed before the
					// delete; the next write opens a new file.
					if (m_LogFileWriter != null) m_LogFileWriter.Close();
					m_LogFileWriter = null;
					File.Delete(m_ActiveLogFileName);
					// The pattern covers archives from every machine name in this folder, not only
					// this machine's.
					string[] fileNames = Directory.GetFiles(m_FileRootDir, "Log_*.*");
					foreach (string fileName in fileNames)
					{
						File.Delete(fileName);
					}
					File.Delete(m_LogFileSequenceName);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(String.Format("Exception deleting log files [{0}]", e.ToString()));
			}
		}

		/// <summary>
		/// Forces a rotation regardless of size, then writes a line recording the size settings,
		/// which creates a fresh active file with a header.
		/// </summary>
		public void RotateLog()
		{
			try
			{
				lock (typeof(Logger))
				{
					FileInfo logFileFi = new FileInfo(m_ActiveLogFileName);
					PruneLogFiles(logFileFi);
				}
				// Called outside the type lock because Log takes the instance lock and then,
				// inside LogInternal, the type lock again.
				Log("Log file rotated: Total size [{0}], File size [{1}], Threshold [{2}]", m_TotalLogSize, m_MaxLogFileSize, m_DiskThreshold);
			}
			catch (Exception e)
			{
				HandleLoggingError(String.Format("Exception Rotating log files[{0}]", e.ToString()));
			}
		}

		/// <summary>
		/// Formats one line and appends it to the active file, creating the file with a header when
		/// it is missing, then checks whether rotation is due; returns false on a null zone or
		/// message or on any failure.
		/// </summary>
		private bool LogInternal(string msg, LoggingZone zone, ELogLevel level)
		{
			if (zone == null || msg == null) return false;
			StringBuilder sb = new StringBuilder();
			try
			{

				// Message commas are stripped in both formats so every field stays a single
				// comma-separated column.
				if (m_LogOnlyMessage == true)
				{
					sb.Append(String.Format("{0},", msg.Replace(",", "")));
				}
				else
				{
					// Columns are the timestamp padded to 17, the zone level and message level
					// each right-aligned in 2, the zone name left-aligned in 12 and the thread
					// hash in 9; a zone at 3 logging a message at 2 gives " 3, 2," after the
					// timestamp.
					sb.Append(String.Format("{0,-17},", DateTime.Now.ToString(@"MM/dd/yy HH:mm:ss")));
					sb.Append(String.Format("{0,2:D},", (int)zone.m_LogLevel));
					sb.Append(String.Format("{0,2:D},", (int)level));
					sb.Append(String.Format("{0,-12},", zone.m_ZoneName));
					sb.Append(String.Format("{0,9:D},", Thread.CurrentThread.GetHashCode()));
					// The extra column appears only on WinCE with m_LogStackPointer set, matching
					// the header written below.
					if (Environment.OSVersion.Platform == PlatformID.WinCE && m_LogStackPointer)
					{
						sb.Append(String.Format("{0,10:D},", Convert.ToString(GetStackPointer())));
					}
					sb.Append(String.Format("{0},", msg.Replace(",", "")));
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(String.Format("Exception building log msg [{0}]", e.ToString()));
				return false;
			}

			try
			{
				lock (typeof(Logger))
				{
					// A missing active file means this is the first write or the file was just
					// rotated or deleted.
					FileInfo logFileFi = new FileInfo(m_ActiveLogFileName);
					if (!logFileFi.Exists)
					{
						// Recomputes the unnumbered name so the new file uses the current machine
						// name.
						m_ActiveLogFileName = GetLogFileName();
						logFileFi = new FileInfo(m_ActiveLogFileName);
						// The header uses the same column widths as the data lines, separated by
						// bars, followed by a dashed rule.
						using (StreamWriter sw = logFileFi.CreateText())
						{
							StringBuilder h = new StringBuilder();
							h.Append(String.Format("{0,-17}|", "Timestamp"));
							h.Append(String.Format("{0,2:D}|", "CL"));
							h.Append(String.Format("{0,2:D}|", "ML"));
							h.Append(String.Format("{0,-12}|", "Zone"));
							h.Append(String.Format("{0,-9}|", "ThreadId"));
							if (Environment.OSVersion.Platform == PlatformID.WinCE && m_LogStackPointer)
							{
								h.Append(String.Format("{0,-10}|", "Stack Pointer"));
							}
							h.Append(String.Format("{0}", "Message"));
							sw.WriteLine(h);
							sw.WriteLine("--------------------------------------------------------------------------------------------------------");
							// Forces the shared writer to reopen on the new file instead of
							// writing to a handle on a moved or deleted one.
							m_LogFileWriter = null;
						}
						// Refresh makes the FileInfo see the file just created, so AppendText and
						// the size check below act on it.
						logFileFi.Refresh();
					}
					if (m_LogFileWriter == null)
						m_LogFileWriter = logFileFi.AppendText();
					m_LogFileWriter.WriteLine(sb);
					// Flushing each line keeps the file complete on disk without closing the
					// shared writer between writes.
					m_LogFileWriter.Flush();
					// Size is checked after the write, so the line that crosses the limit ends up
					// in the archived file.
					ManageLogFiles(logFileFi);
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(String.Format("Failed to access log file [{0}]", e.ToString()));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Re-reads the level file when periodic updates are on and more than the interval has
		/// passed since the last check; with a 30 s interval and a last check at 12:00:00, a call
		/// at 12:00:31 re-reads.
		/// </summary>
		private void DoProcessing()
		{
			try
			{
				if (!m_LogLevelsUpdateEnabled) return;
				if (DateTime.Now > (m_TimeOfLastProcessing + m_LogLevelsUpdateInterval))
				{
					UpdateLogLevels();
					m_TimeOfLastProcessing = DateTime.Now;
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
		}

		private void HandleLoggingError(Exception e)
		{
			HandleLoggingError(String.Format("General logging exception[{0}]", e.ToString()));
		}

		private void HandleLoggingError(string errorMessage)
		{
			string msg = "A logging error has occurred. Please notify Fabrikam. Press OK to continue";
			if (errorMessage != null)
			{
				msg += "\n";
				msg += errorMessage;
			}
		}

		/// <summary>
		/// Writes the zone count and then one "name,level" line per zone in array order, the format
		/// UpdateLogLevels parses.
		/// </summary>
		private void SaveCurrentLogLevels()
		{
			try
			{
				using (StreamWriter sw = new StreamWriter(m_LogLevelName))
				{
					sw.WriteLine(m_LoggingZones.Length.ToString());
					foreach (LoggingZone zone in m_LoggingZones)
					{
						sw.WriteLine("{0},{1}", zone.m_ZoneName, (int)zone.m_LogLevel);
					}
				}
				// Stores the written file's creation time as the reference that UpdateLogLevels
				// later compares with the file's last-write time.
				m_TimeLogLevelFileLastModified = File.GetCreationTime(m_LogLevelName);
			}
			catch (Exception ex)
			{
				HandleLoggingError(String.Format("Exception saving log levels [{0}]", ex.ToString()));
			}
		}

		/// <summary>
		/// Rotates the active file when free space falls below m_DiskThreshold or when the file is
		/// larger than m_MaxLogFileSize; with a 1 MB limit, a file of 1,048,600 bytes is rotated.
		/// </summary>
		private void ManageLogFiles(FileInfo fi)
		{
			try
			{
				// FreeDiskSpace returns UInt32.MaxValue, which no uint threshold exceeds, so this
				// branch is not taken and rotation depends on file size alone.
				if (FreeDiskSpace(m_FileRootDir) < m_DiskThreshold)
				{
					PruneLogFiles(fi);
				}
				else
				{
					try
					{
						if (fi.Length > m_MaxLogFileSize) PruneLogFiles(fi);
					}
					catch (Exception e)
					{
						HandleLoggingError(String.Format("Problem with file length[{0}]", e.ToString()));
					}
				}
			}
			catch (Exception e)
			{
				HandleLoggingError(e);
			}
		}

		/// <summary>
		/// Archives the active file under the next sequence number and deletes the archive that
		/// falls outside the kept count; each step catches its own errors so a later step still
		/// runs, and step records how far an unexpected failure got.
		/// </summary>
		private void PruneLogFiles(FileInfo logFileFi)
		{
			int step = 0;
			try
			{
				try
				{
					// The shared writer must close before the move, since an open handle would
					// keep the file from being renamed.
					if (m_LogFileWriter != null) m_LogFileWriter.Close();
					m_LogFileWriter = null;
				}
				catch (Exception e)
				{
					HandleLoggingError(String.Format("Problem closing log file [{0}]", e.ToString()));
				}
				step = 1;
				// A missing sequence file is recreated holding 1, so numbering restarts at 1.
				FileInfo seqFi = new FileInfo(m_LogFileSequenceName);
				if (!seqFi.Exists)
				{
					try
					{
						using (StreamWriter sw = seqFi.CreateText())
						{
							sw.WriteLine("1");
						}
					}
					catch (Exception e)
					{
						HandleLoggingError(String.Format("Problem recreating seq file [{0}]", e.ToString()));
					}
				}

				step = 2;
				string seqString = "";
				try
				{
					using (StreamReader sr = new StreamReader(m_LogFileSequenceName))
					{
						seqString = sr.ReadLine();
					}
				}
				catch (Exception e)
				{
					HandleLoggingError(String.Format("Problem reading seq file [{0}] [{1}]", m_LogFileSequenceName, e.ToString()));
				}

				string logFileName = "";
				// Stays 1 when the sequence text cannot be parsed, so rotation continues using the
				// first archive name.
				ushort seqNum = 1;
				step = 3;
				try
				{
					seqNum = UInt16.Parse(seqString);
				}
				catch (Exception e)
				{
					if (seqString != null) HandleLoggingError(String.Format("Problem parsing seq string [{0}] exception[{1}]", seqString, e.ToString()));
					else HandleLoggingError(String.Format("Problem parsing seq - null seq string [{0}]", e.ToString()));
				}
				// With a sequence number of 15, the archive becomes Log_<machine>_15.txt in the
				// log folder.
				logFileName = GetLogFileName(seqNum);

				step = 4;
				FileInfo fi2 = new FileInfo(logFileName);
				// An archive already at this number is deleted first so the move below does not
				// fail on an existing target.
				if (fi2.Exists)
				{
					try
					{
						fi2.Delete();
					}
					catch (Exception e)
					{
						HandleLoggingError(String.Format("Problem deleting duplicate archive log file [{0}] exception[{1}]", logFileName, e.ToString()));
					}
				}

				step = 5;
				try
				{
					logFileFi.MoveTo(logFileName);
				}
				catch (Exception e)
				{
					HandleLoggingError(String.Format("Problem renaming log file [{0}] to [{1}] exception[{2}]", logFileFi.Name, logFileName, e.ToString()));
				}

				step = 6;
				ushort seqNumNext = seqNum;
				try
				{
					using (StreamWriter sw = new StreamWriter(m_LogFileSequenceName))
					{
						// ushort arithmetic is unchecked here, so after 65535 the stored next
						// number wraps to 0.
						seqNumNext++;
						sw.WriteLine(seqNumNext);
					}
				}
				catch (Exception e)
				{
					HandleLoggingError(String.Format("Problem writing updated seq num [{0}][{1}]", seqNumNext, e.ToString()));
				}

				step = 7;
				string deleteFileName = "";
				ushort deleteSeqNum = seqNum;
				try
				{
					// With sequence 15 and 10 kept archives this deletes number 5, leaving 6
					// through 15; for sequence 3 it wraps to 65529, and deleting a file that does
					// not exist raises no error.
					deleteSeqNum = (ushort)(deleteSeqNum - m_NumLogFiles);
					deleteFileName = GetLogFileName(deleteSeqNum);
					File.Delete(deleteFileName);
				}
				catch (Exception e)
				{
					HandleLoggingError(String.Format("Problem deleting old file [{0}] [{1}]", deleteFileName, e.ToString()));
				}

				// On WinCE, also removes the same-numbered archive under a second name:
				// "WindowsCE", or the registry DeviceId when the machine name is still
				// "WindowsCE".
				if (Environment.OSVersion.Platform == PlatformID.WinCE)
				{
					string nodeName = "WindowsCE";
					if (GetMachineName() == "WindowsCE")
					{
						try
						{
							RegistryKey machineConfigKey = Registry.LocalMachine.OpenSubKey(@"Software\Elmetor\CAL\Config");
							nodeName = (string)machineConfigKey.GetValue("DeviceId");
						}
						catch (Exception)
						{
							// A missing registry key makes OpenSubKey return null, so the GetValue
							// call throws and lands here, and the cleanup is skipped.
							nodeName = null;
						}
					}
					if (nodeName != null)
					{
						deleteFileName = GetLogFileName(nodeName, deleteSeqNum);
						FileInfo oldFi = new FileInfo(deleteFileName);
						if (oldFi.Exists)
						{
							try
							{
								oldFi.Delete();
							}
							catch (Exception e)
							{
								HandleLoggingError(String.Format("Problem deleting archive log file with old name [{0}] exception[{1}]", deleteFileName, e.ToString()));
							}
						}
					}
				}

				step = 8;
				// Resets to the unnumbered name; the next LogInternal call finds it missing and
				// starts a new file with a header.
				m_ActiveLogFileName = GetLogFileName();
			}
			catch (Exception e)
			{
				HandleLoggingError(String.Format("Problem rotating file - Step [{0}] [{1}]", step, e.ToString()));
			}
		}

		private static string GetMachineName()
		{
			return Win32Class.GetMachineName();
		}

		private uint FreeDiskSpace(string filesystem)
		{
			return UInt32.MaxValue;
		}

		/// <summary>
		/// Returns null for an empty or missing array and for any index at or past the end.
		/// </summary>
		private LoggingZone FindZone(int zoneIndex)
		{
			if (m_LoggingZones == null || m_LoggingZones.Length == 0 || zoneIndex >= m_LoggingZones.Length) return null;
			return m_LoggingZones[zoneIndex];
		}

		/// <summary>
		/// The default zone is always index 0.
		/// </summary>
		private LoggingZone FindDefaultZone()
		{
			return FindZone(0);
		}

		/// <summary>
		/// Blank names return null without searching; matching uses exact, case-sensitive string
		/// equality.
		/// </summary>
		private LoggingZone FindZone(string zoneName)
		{
			if (StringUtil.IsBlank(zoneName) || m_LoggingZones == null) return null;
			foreach (LoggingZone zone in this.m_LoggingZones)
			{
				if (zone.m_ZoneName == zoneName) return zone;
			}
			return null;
		}

		/// <summary>
		/// Archive name in the form Log_&lt;machine&gt;_&lt;sequence&gt;.txt inside the log folder.
		/// </summary>
		private string GetLogFileName(ushort sequence)
		{
			return String.Format(@"{0}Log_{1}_{2}.txt", m_FileRootDir, GetMachineName(), sequence);
		}

		/// <summary>
		/// Unnumbered active file name, Log_&lt;machine&gt;.txt inside the log folder.
		/// </summary>
		private string GetLogFileName()
		{
			return String.Format(@"{0}Log_{1}.txt", m_FileRootDir, GetMachineName());
		}

		private string GetLogFileName(string machineName, ushort sequence)
		{
			return String.Format(@"{0}Log_{1}_{2}.txt", m_FileRootDir, machineName, sequence);
		}

		/// <summary>
		/// The level file is LogZone_&lt;primary zone&gt;.txt; it is kept by DeleteLog and read by
		/// UpdateLogLevels.
		/// </summary>
		private string GetLogLevelFileName(string primaryZoneName)
		{
			return String.Format(@"{0}LogZone_{1}.txt", m_FileRootDir, primaryZoneName);
		}

		private string GetLogFileSequenceName()
		{
			return String.Format(@"{0}LogFileSeq.txt", m_FileRootDir);
		}

		/// <summary>
		/// Reads typed values from a name/value collection, treating a missing or empty entry as
		/// absent so the caller's default is used.
		/// </summary>
		private class LoggerSettings
		{
			public const string LOGGER_LOG_ROOT_DIR = "LogRootDir";
			public const string LOGGER_DISK_THRESHOLD = "DiskThreshold";
			public const string LOGGER_TOTAL_LOG_SIZE = "TotalLogSize";
			public const string LOGGER_MAX_LOG_FILE_SIZE = "MaxLogFileSize";
			public const string SYS_LOG_STACK_POINTER = "LogStackPointer";
			public const string CE_DEFAULT_NODE_NAME = "WindowsCE";

			private NameValueCollection m_Settings;
			public LoggerSettings(NameValueCollection settings)
			{
				m_Settings = settings;
			}
			public string GetValue(string key)
			{
				Object o = m_Settings[key];
				// Values are upper-cased before the typed overloads see them; Convert.ToBoolean
				// accepts TRUE and FALSE in any case.
				if (o != null) return o.ToString().ToUpper();
				return "";
			}
			public bool GetValue(string key, bool defaultValue)
			{
				string val = GetValue(key);
				if (val == "") return defaultValue;
				return (Convert.ToBoolean(val));
			}
			public UInt32 GetValue(string key, UInt32 defaultValue)
			{
				string val = GetValue(key);
				if (val == "") return defaultValue;
				// Non-numeric or negative text makes Convert.ToUInt32 throw, and nothing here
				// catches it.
				return (Convert.ToUInt32(val));
			}
			public string GetValue(string key, string defaultValue)
			{
				string val = GetValue(key);
				if (val == "") return defaultValue;
				// String settings such as the root folder are returned upper-cased.
				return val;
			}
		}
	}
}
