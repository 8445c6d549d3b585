/*
 * Accumulates one library counter as a value and an optional base, and hands out snapshots of it.
 * Increments go through Interlocked so several threads can add at once. All updates are ignored
 * while mEnabled is false, which is how both constructors leave it. FlushCounter copies what has
 * built up since the last flush, together with the elapsed seconds, then subtracts it, so
 * increments landing during the flush carry into the next interval.
 */
using System;
using System.Threading;

namespace Elmetor.PerformanceLibrary
{
    public class PerformanceCounter
    {
        public int mCounterID;
        public PerformanceCounterType mCounterType;

        public long mCounterValue;
        public long mCounterBase;
        public DateTime mStartTime;
        public int mIntervalInSec;
        public bool mEnabled;

        #region PerformanceCounter's constructors

        public PerformanceCounter()
        {
            mCounterID = 0;
            mCounterType = PerformanceCounterType.NumberOfItems;
            mCounterValue = 0;
            mCounterBase = 0;
            mStartTime = DateTime.UtcNow;
            mIntervalInSec = 0;
            mEnabled = false;
        }

        public PerformanceCounter(int counterID, PerformanceCounterType counterType, long counterValue, long counterBase)
        {
            mCounterID = counterID;
            mCounterType = counterType;
            mCounterValue = counterValue;
            mCounterBase = counterBase;
            mStartTime = DateTime.UtcNow;
            mIntervalInSec = 0;
            mEnabled = false;
        }
        #endregion

        public void IncValue(long counterValue)
        {
            // Zero and negative amounts are ignored, so the value only grows between flushes.
            if (counterValue > 0 && mEnabled)
            {
                Interlocked.Add(ref mCounterValue, counterValue);
            }
        }

        public void IncValueAndBase(long counterValue, long counterBase)
        {
            // The base must be positive for anything to change. A non-positive value with a
            // positive base, such as (0, 1), still adds one base unit.
            if (counterBase > 0 && mEnabled)
            {
                if (counterValue > 0)
                    Interlocked.Add(ref mCounterValue, counterValue);

                Interlocked.Add(ref mCounterBase, counterBase);
            }
        }

        public void SetValue(long counterValue)
        {
            // Values of zero or less are ignored, so SetValue cannot reset the counter to zero.
            if (counterValue > 0 && mEnabled)
            {
                Interlocked.Exchange(ref mCounterValue, counterValue);
            }
        }

        #region FlushCounter function

        public bool FlushCounter(out PerformanceCounter flushedCounter)
        {
            flushedCounter = null;

            if (!mEnabled)
                return false;

           long counterValue = mCounterValue, counterBase = mCounterBase;
            if (counterValue != 0 || counterBase > 0)
            {
                 flushedCounter = new PerformanceCounter(mCounterID, mCounterType, counterValue, counterBase);
                    flushedCounter.mStartTime = mStartTime;
                    // Seconds since the last flush, truncated: a start at 10:00:00 and a flush at
                    // 10:01:30.7 give 90.
                    flushedCounter.mIntervalInSec = (int)(DateTime.UtcNow - flushedCounter.mStartTime).TotalSeconds;

                // Important note: We use mCounterValue in the next code later when we save flushedCounter
                // So we should not nullate mCounterValue but substract flushed data from the current counter's value
                // such as mCounterValue = mCounterValue - counterValue;
               Interlocked.Add(ref mCounterValue, -counterValue);
                 if (counterBase != 0)
                     Interlocked.Add(ref mCounterBase, -counterBase);
            }
            // The window restarts even when nothing was flushed, so an idle stretch is not counted
            // in the next interval.
            mStartTime = DateTime.UtcNow;
            return flushedCounter != null;
        }

        #endregion
    }
}
