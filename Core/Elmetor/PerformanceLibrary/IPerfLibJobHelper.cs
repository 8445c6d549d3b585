/*
 * Declares timer jobs keyed by JOB_TYPE, each started with a TimerCallback and an interval in
 * seconds that UpdateTimerFrequency takes again later.
 */
using System;
using System.Threading;


namespace Elmetor.PerformanceLibrary
{
    public interface IPerfLibJobHelper
    {
        void StartJob(JOB_TYPE jobType, TimerCallback callback, Int32 intervalInSeconds);
        bool IsJobRunning( JOB_TYPE jobType );
        void StopJob(JOB_TYPE jobType);
        void StopAllJobs();
        void UpdateTimerFrequency(JOB_TYPE jobType, Int32 intervalInSeconds);
    }
}
