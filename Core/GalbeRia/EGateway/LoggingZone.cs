/*
 * Holds a logging zone's name, index and level; the two-argument constructor defaults the level to
 * LOG_ALWAYS_DEBUG, and Clone gives a separate copy.
 */
using System;

namespace GalbeRia.EGateway
{
	public class LoggingZone : ICloneable
	{
		public string m_ZoneName;
		public ELogLevel m_LogLevel;
		public int m_ZoneIndex;

		public LoggingZone(string zoneName, int zoneIndex)
		{
			m_ZoneName = zoneName;
			m_ZoneIndex = zoneIndex;
			m_LogLevel = ELogLevel.LOG_ALWAYS_DEBUG;
		}

		public LoggingZone(string zoneName, int zoneIndex, ELogLevel level)
		{
			m_ZoneName = zoneName;
			m_ZoneIndex = zoneIndex;
			m_LogLevel = level;
		}

		///=============================================================
		// Clone
		// 
		// ICloneable implementation returning a shallow copy of this zone
		//
		///=============================================================
		public object Clone()
		{
			// The fields are a string, an enum and an int, so the copy shares nothing mutable, and
			// changing the clone's level or index leaves this zone unchanged.
			LoggingZone cloneObj = (LoggingZone)this.MemberwiseClone();
			return cloneObj;
		}
	}
}
