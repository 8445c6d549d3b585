using System;

namespace Elmetor.PerformanceLibrary
{
    #region SystemCountersDelegates

    public class SystemCountersDelegates
    {
        public const string SYSTEM_COUNTERS_SUBSYSTEM = "System";

        public const string SYSTEM_COUNTER_PROCESS_MEM_CODE = "PROC_MEM";
        public const string SYSTEM_COUNTER_PROCESS_MEM_DESC = "Process Memory Size, bytes";

        public const string SYSTEM_COUNTER_PROCESS_CPU_CODE = "PROC_CPU";
        public const string SYSTEM_COUNTER_PROCESS_CPU_DESC = "% Process Time";

        public const string SYSTEM_COUNTER_SYSTEM_CPU_CODE = "SYS_CPU";
        public const string SYSTEM_COUNTER_SYSTEM_CPU_DESC = "% Processor Time";


        /// <summary>
        /// Reads the process's Virtual Bytes counter, looked up by the current process name. Any
        /// failure is logged to PerfLibErrorCache and reported as 0, so 0 can mean either a failed
        /// read or no reading.
        /// </summary>
        public static long GetProcessMemory()
        {
            try
            {
                System.Diagnostics.PerformanceCounter processMemoryCounter = new System.Diagnostics.PerformanceCounter("Process", "Virtual Bytes", System.Diagnostics.Process.GetCurrentProcess().ProcessName);
                // Convert.ToInt64 on a float rounds to the nearest whole number, with halves going
                // to even: 12.5 gives 12 and 13.5 gives 14.
                return Convert.ToInt64(processMemoryCounter.NextValue());
            }
            catch (Exception ex)
            {
                PerfLibErrorCache.AddException(ex);
                return 0;
            }
        }

        /// <summary>
        /// Like GetProcessMemory, a failure is logged and returns 0.
        /// </summary>
        public static long GetProcessCPU()
        {
            try
            {
                System.Diagnostics.PerformanceCounter processCpuCounter = new System.Diagnostics.PerformanceCounter("Process", "% Processor Time", System.Diagnostics.Process.GetCurrentProcess().ProcessName);
                return Convert.ToInt64(processCpuCounter.NextValue());
            }
            catch (Exception ex)
            {
                PerfLibErrorCache.AddException(ex);
                return 0;
            }
        }

        public static long GetSystemCPU()
        {
            try
            {
                System.Diagnostics.PerformanceCounter systemCpuCounter = new System.Diagnostics.PerformanceCounter("Processor", "% Processor Time", "_Total");
                return Convert.ToInt64(systemCpuCounter.NextValue());
            }
            catch (Exception ex)
            {
                PerfLibErrorCache.AddException(ex);
                return 0;
            }
        }
    }

    #endregion

    #region SqlLogRecord 

    public class SqlLogRecord
    {
        public bool LongOrExpensive;
        public int SqlCount;
        public long SqlDuration;
        public string SqlText;

        public SqlLogRecord()
        { }

        public SqlLogRecord(bool longOrExp, int cnt, long dur, string txt)
        {
            LongOrExpensive = longOrExp;
            SqlCount = cnt;
            SqlDuration = dur;
            SqlText = txt;
        }

        /// <summary>
        /// Long or expensive records keep the SqlDuration field; all others keep MaxDuration
        /// instead.
        /// </summary>
        public SqlLogRecord(bool longOrExp, SqlPerfStats.SqlDurationCount sqlDur)
        {
            LongOrExpensive = longOrExp;
            SqlCount = sqlDur.SqlCount;
            SqlDuration = longOrExp ? sqlDur.SqlDuration : sqlDur.MaxDuration;
            SqlText = sqlDur.SqlText;
        }
    }

    #endregion

    #region PerformanceCounterState struct 

    /// <summary>
    /// This is a value type, so assigning or passing it copies the code, id and flag.
    /// </summary>
    public struct PerformanceCounterState
    {
        public string CounterCode;
        public int CounterID;
        public bool Enabled;

        public PerformanceCounterState(string code, int id, bool enabled)
        {
            CounterCode = code;
            CounterID = id;
            Enabled = enabled;
        }
    }

    #endregion
}
