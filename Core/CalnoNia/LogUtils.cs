using System;
using EGateway = GalbeRia.EGateway;

namespace CalnoNia
{
    /// <summary>
    /// Static front end to the gateway logger. Every call is silently dropped until mLogger is set,
    /// and all messages go to zone mZone.
    /// </summary>
    public class LogUtils
    {
        static public GalbeRia.EGateway.Logger mLogger = null;
        static public int mZone = 2;

        static public void Log(String msg)
        {
            if (mLogger != null)
            {
                mLogger.LogToZone(EGateway.ELogLevel.LOG_ALWAYS_INFO, mZone, msg);
            }
        }

        static public void Log(EGateway.ELogLevel level, String msg)
        {
            if (mLogger != null)
            {
                mLogger.LogToZone(level, mZone, msg);
            }
        }

        static public void Log(String msg, object arg0)
        {
            if (mLogger != null)
            {
                mLogger.LogToZone(EGateway.ELogLevel.LOG_ALWAYS_INFO, mZone, msg, arg0);
            }
        }

        static public void Log(String msg, object arg0, object arg1)
        {
            if (mLogger != null)
            {
                mLogger.LogToZone(EGateway.ELogLevel.LOG_ALWAYS_INFO, mZone, msg, arg0, arg1);
            }
        }

        static public void Log(String msg, object arg0, object arg1, object arg2)
        {
            if (mLogger != null)
            {
                mLogger.LogToZone(EGateway.ELogLevel.LOG_ALWAYS_INFO, mZone, msg, arg0, arg1, arg2);
            }
        }

        static public void Log(String msg, object arg0, object arg1, object arg2, object arg3)
        {
            if (mLogger != null)
            {
                mLogger.LogToZone(EGateway.ELogLevel.LOG_ALWAYS_INFO, mZone, msg, arg0, arg1, arg2, arg3);
            }
        }

        /// <summary>
        /// True only when a logger is set and zone mZone's verbosity is at least LOG_ALWAYS_INFO.
        /// Callers can check this before building costly messages.
        /// </summary>
        static public bool IsLogging()
        {
            if (mLogger == null || mLogger.GetVerbosity(mZone) < EGateway.ELogLevel.LOG_ALWAYS_INFO)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Logs at LOG_ALWAYS_ERROR, the lowest level, so the zone's verbosity does not filter it,
        /// but it is still dropped while mLogger is null.
        /// </summary>
        static public void LogAlways(String msg)
        {
            if (mLogger != null)
            {
                mLogger.LogToZone(EGateway.ELogLevel.LOG_ALWAYS_ERROR, mZone, msg);
            }
        }

        static public void LogAlways(String msg, object arg0)
        {
            if (mLogger != null)
            {
                mLogger.LogToZone(EGateway.ELogLevel.LOG_ALWAYS_ERROR, mZone, msg, arg0);
            }
        }
    }
}
