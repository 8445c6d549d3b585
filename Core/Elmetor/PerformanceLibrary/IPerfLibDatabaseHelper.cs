/*
 * Declares saving of collected counters per server, and of SQL log records per server and
 * application together with duration and count filter values.
 */
using System;
using System.Collections.Generic;

namespace Elmetor.PerformanceLibrary
{
    public interface IPerfLibDatabaseHelper
    {
        bool SaveCounters(int serverID, DateTime collectStartTime, List<PerformanceCounter> perfCountersList);
        Boolean SaveSql(Int32 serverID, Int32 appID, DateTime collectStartTime, List<SqlLogRecord> list, Int32 filterSqlDuration, Int32 filterSqlCount);
    }
}
