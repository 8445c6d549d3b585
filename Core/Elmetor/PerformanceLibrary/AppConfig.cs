/*
 * Holds one application's identifiers, SQL and counter collection frequencies, save and print
 * switches, SQL filter thresholds and enabled counter codes as a plain value type with public
 * fields.
 */
using System.Collections.Generic;

namespace Elmetor.PerformanceLibrary
{
    public struct AppConfig
    {
        public int ServerID;
        public int AppId;
        public string AppCode;
        public string AppDesc;
        public int CollectSqlFrq;
        public int CollectPerfCntFrq;
        public bool EnableSaveSql;
        public bool EnablePrintSql;
        public bool EnableSavePerfCnt;
        public bool EnablePrintPerfCnt;
        public int FilterSqlDuration;
        public int FilterSqlCount;
        public List<string> EnabledPerfCounters;
    }
}
