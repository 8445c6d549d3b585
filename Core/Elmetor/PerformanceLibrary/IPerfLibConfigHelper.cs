/*
 * Declares the configuration contract, with registration calls that return IDs through out
 * parameters and read-only settings for SQL and counter collection. The collection settings cover
 * frequency, saving, printing and filtering.
 */
using System;

namespace Elmetor.PerformanceLibrary
{
    public interface IPerfLibConfigHelper
    {
        bool RegisterApplication(string appCode, string appDesc, string serverName, out int appID, out int serverID);
        Int32 RegisterPerformanceCounter(string subsystem, string counterCode, string counterDesc, PerformanceCounterType counterType);

        void RefreshConfig();

        int CollectSqlFrq { get; }
        bool EnableSaveSql { get; }
        bool EnablePrintSql { get; }
        bool IsCollectingSqlEnabled { get; }
        int CollectPerfCntFrq { get; }
        bool EnableSavePerfCnt { get; }
        bool EnablePrintPerfCnt { get; }
        bool IsCollectingCountersEnabled { get; }
        Int32 FilterSqlDuration { get; }
        Int32 FilterSqlCount { get; }
        /// <summary>
        /// Answers for one counter code, the kind of string given to RegisterPerformanceCounter,
        /// rather than for all counters.
        /// </summary>
        Boolean IsPerformanceCounterEnabled(string counterCode);
    }
}
