/*
 * Holds shared enums: counter kinds passed when registering counters, and job kinds used as keys
 * by the job helper.
 */
namespace Elmetor.PerformanceLibrary
{
    public enum PerformanceCounterType
    {
        NumberOfItems = 0,
        RateOfCounts = 1,
        AverageCount = 2,
        AverageCountPercent = 3
    };

    public enum JOB_TYPE
    {
        FLUSH_COUNTERS = 0,
        FLUSH_SQL = 1,
        SAVE_TO_DB = 2,
        CONFIG = 3
    }
};
