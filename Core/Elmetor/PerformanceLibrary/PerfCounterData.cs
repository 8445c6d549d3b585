/*
 * Reads process and machine figures from Windows performance counters. It also defines the small
 * records the library passes around: one row of per-statement SQL statistics, and one counter's
 * code, ID and enabled flag. Each reader catches its own failure, logs it to PerfLibErrorCache and
 * returns 0, so a 0 may mean either an idle system or an error.
 */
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

        // A rate counter reads 0 on its first sample, so each CPU counter is created once and
        // sampled on every call; each reading covers the time since the one before.
        private static System.Diagnostics.PerformanceCounter mProcessCpuCounter;
        private static System.Diagnostics.PerformanceCounter mSystemCpuCounter;

        /// <summary>
        /// Builds and disposes a fresh counter on every call. Virtual Bytes is a point-in-time
        /// value, so its first sample is already meaningful, unlike the CPU rates below.
        /// </summary>
        public static long GetProcessMemory()
        {
            try
            {
                using (System.Diagnostics.Process process = System.Diagnostics.Process.GetCurrentProcess())
                using (System.Diagnostics.PerformanceCounter processMemoryCounter = new System.Diagnostics.PerformanceCounter("Process", "Virtual Bytes", process.ProcessName))
                {
                    // Convert.ToInt64 on the float rounds to the nearest whole number rather than
                    // truncating.
                    return Convert.ToInt64(processMemoryCounter.NextValue());
                }
            }
            catch (Exception ex)
            {
                PerfLibErrorCache.AddException(ex);
                return 0;
            }
        }

        public static long GetProcessCPU()
        {
            try
            {
                // The Process instance of % Processor Time is summed over all cores, so on a
                // machine with several cores this reading can exceed 100.
                if (mProcessCpuCounter == null)
                    mProcessCpuCounter = new System.Diagnostics.PerformanceCounter("Process", "% Processor Time", System.Diagnostics.Process.GetCurrentProcess().ProcessName);
                return Convert.ToInt64(mProcessCpuCounter.NextValue());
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
                if (mSystemCpuCounter == null)
                    mSystemCpuCounter = new System.Diagnostics.PerformanceCounter("Processor", "% Processor Time", "_Total");
                return Convert.ToInt64(mSystemCpuCounter.NextValue());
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

    /// <summary>
    /// One PERF_SQL_LOG row as SaveSql writes it; SaveSql decides which rows to keep by SqlDuration
    /// and SqlCount.
    /// </summary>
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

        public SqlLogRecord(bool longOrExp, SqlPerfStats.SqlDurationCount sqlDur)
        {
            LongOrExpensive = longOrExp;
            SqlCount = sqlDur.SqlCount;
            // Chooses which of the two durations becomes the row's SqlDuration: SqlDuration when
            // longOrExp is true, MaxDuration when false. The same column therefore holds a
            // different measure depending on LongOrExpensive.
            SqlDuration = longOrExp ? sqlDur.SqlDuration : sqlDur.MaxDuration;
            SqlText = sqlDur.SqlText;
        }
    }

    #endregion

    #region PerformanceCounterState struct 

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
