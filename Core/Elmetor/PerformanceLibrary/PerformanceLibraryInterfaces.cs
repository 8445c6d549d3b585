/*
 * Declares the callback FlushCounters uses to read system counter values.
 */
namespace Elmetor.PerformanceLibrary
{
    #region Interfaces
    public delegate long GetSystemCounterValueDelegate();
    #endregion
}
