/*
 * Runs four periodic jobs, one System.Threading.Timer for each JOB_TYPE value. Each timer has a
 * cached interval in seconds, which is -1 while no timer exists, so an unchanged interval does not
 * reschedule it. StartJob creates or reschedules a timer, UpdateTimerFrequency reschedules a
 * running one, and StopJob disposes the timer and clears both of its fields.
 */
using System;

namespace Elmetor.PerformanceLibrary.Simphony
{
    public class SimphonyPerfLibJobHelper : IPerfLibJobHelper
    {
        private System.Threading.Timer mFlushCountersTimer;
        private System.Threading.Timer mFlushSqlTimer;
        private System.Threading.Timer mSaveToDbTimer;
        private System.Threading.Timer mConfigTimer;
        /// <summary>
        /// -1 means no timer exists for the job; otherwise this holds the last interval, in
        /// seconds, the timer was scheduled with.
        /// </summary>
        private int mFlushCountersInterval = -1;
        private int mFlushSqlInterval = -1;
        private int mSaveToDbInterval = -1;
        private int mConfigInterval = -1;

        /// <summary>
        /// If the job already has a timer, only its schedule changes, and the callback passed here
        /// is ignored in favour of the one the timer was created with. Any failure, including an
        /// unknown job type, is logged rather than thrown.
        /// </summary>
        public void StartJob(JOB_TYPE jobType, System.Threading.TimerCallback callback, int intervalInSec)
        {
            try
            {
                switch (jobType)
                {
                    case JOB_TYPE.FLUSH_COUNTERS:
                        mFlushCountersTimer = StartTimer(JOB_TYPE.FLUSH_COUNTERS, mFlushCountersTimer, callback, intervalInSec);
                        mFlushCountersInterval = intervalInSec;
                        break;
                    case JOB_TYPE.FLUSH_SQL:
                        mFlushSqlTimer = StartTimer(JOB_TYPE.FLUSH_SQL, mFlushSqlTimer, callback, intervalInSec);
                        mFlushSqlInterval = intervalInSec;
                        break;
                    case JOB_TYPE.SAVE_TO_DB:
                        mSaveToDbTimer = StartTimer(JOB_TYPE.SAVE_TO_DB, mSaveToDbTimer, callback, intervalInSec);
                        mSaveToDbInterval = intervalInSec;
                        break;
                    case JOB_TYPE.CONFIG:
                        mConfigTimer = StartTimer(JOB_TYPE.CONFIG, mConfigTimer, callback, intervalInSec);
                        mConfigInterval = intervalInSec;
                        break;
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }
            }
            catch (Exception ex)
            {
                PerfLibErrorCache.AddException(ex);
            }
        }

        private System.Threading.Timer StartTimer(JOB_TYPE jobType, System.Threading.Timer timer, System.Threading.TimerCallback callback, int intervalInSec)
        {
            // Due time equals the period, so the first callback comes one interval after starting,
            // not at once: 30 gives 30000 ms, then every 30000 ms. An interval of 0 fires once
            // immediately and never repeats. Above 2,147,483 seconds the multiplication overflows
            // int.
            int period = intervalInSec * 1000;
            if (timer != null)
                timer.Change(period, period);
            else
                timer = new System.Threading.Timer(callback, null, period, period);

            return timer;
        }

        /// <summary>
        /// Reports only whether a timer object exists, not whether a callback is currently
        /// executing.
        /// </summary>
        public bool IsJobRunning(JOB_TYPE jobType)
        {
            switch (jobType)
            {
                case JOB_TYPE.FLUSH_COUNTERS:
                    return mFlushCountersTimer != null;
                case JOB_TYPE.FLUSH_SQL:
                    return mFlushSqlTimer != null;
                case JOB_TYPE.SAVE_TO_DB:
                    return mSaveToDbTimer != null;
                case JOB_TYPE.CONFIG:
                    return mConfigTimer != null;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Requires the job to be running: with no timer, Change would be called on null, and
        /// unlike StartJob, errors here reach the caller. Change also restarts the countdown, so
        /// the next callback comes a full new interval after this call.
        /// </summary>
        public void UpdateTimerFrequency(JOB_TYPE jobType, int intervalInSeconds)
        {
            int newPeriod = intervalInSeconds * 1000;
            switch (jobType)
            {
                case JOB_TYPE.FLUSH_COUNTERS:
                    // Skipping an unchanged interval avoids resetting the countdown every time the
                    // same setting is applied again, which would keep pushing the next run back.
                    if (mFlushCountersInterval != intervalInSeconds)
                    {
                        mFlushCountersTimer.Change(newPeriod, newPeriod);
                        mFlushCountersInterval = intervalInSeconds;
                    }
                    break;
                case JOB_TYPE.FLUSH_SQL:
                    if (mFlushSqlInterval != intervalInSeconds)
                    {
                        mFlushSqlTimer.Change(newPeriod, newPeriod);
                        mFlushSqlInterval = intervalInSeconds;
                    }
                    break;
                case JOB_TYPE.SAVE_TO_DB:
                    if (mSaveToDbInterval != intervalInSeconds)
                    {
                        mSaveToDbTimer.Change(newPeriod, newPeriod);
                        mSaveToDbInterval = intervalInSeconds;
                    }
                    break;
                case JOB_TYPE.CONFIG:
                    if (mConfigInterval != intervalInSeconds)
                    {
                        mConfigTimer.Change(newPeriod, newPeriod);
                        mConfigInterval = intervalInSeconds;
                    }
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Stopping a job that has no timer does nothing. A callback already queued when Dispose
        /// runs may still execute once.
        /// </summary>
        public void StopJob(JOB_TYPE jobType)
        {
            switch (jobType)
            {
                case JOB_TYPE.FLUSH_COUNTERS:
                    if (mFlushCountersTimer != null)
                    {
                        mFlushCountersTimer.Dispose();
                        mFlushCountersTimer = null;
                        mFlushCountersInterval = -1;
                    }
                    break;
                case JOB_TYPE.FLUSH_SQL:
                    if (mFlushSqlTimer != null)
                    {
                        mFlushSqlTimer.Dispose();
                        mFlushSqlTimer = null;
                        mFlushSqlInterval = -1;
                    }
                    break;
                case JOB_TYPE.CONFIG:
                    if (mConfigTimer != null)
                    {
                        mConfigTimer.Dispose();
                        mConfigTimer = null;
                        mConfigInterval = -1;
                    }
                    break;
                case JOB_TYPE.SAVE_TO_DB:
                    if (mSaveToDbTimer != null)
                    {
                        mSaveToDbTimer.Dispose();
                        mSaveToDbTimer = null;
                        mSaveToDbInterval = -1;
                    }
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }            
        }

        /// <summary>
        /// Stops each job independently; StopJob simply skips any job that was never started.
        /// </summary>
        public void StopAllJobs()
        {
            StopJob(JOB_TYPE.CONFIG);
            StopJob(JOB_TYPE.FLUSH_COUNTERS);
            StopJob(JOB_TYPE.FLUSH_SQL);
            StopJob(JOB_TYPE.SAVE_TO_DB);
        }
    }
}
