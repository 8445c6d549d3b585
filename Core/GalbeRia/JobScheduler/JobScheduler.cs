using System;
using System.Threading;
using System.Collections;
using GalbeRia.Utilities;

namespace GalbeRia.JobScheduler
{
    // Base Job class    
    public abstract class Job
    {
        public object mContext = null;
        public int mFirstTimeMs = 0;    // first time to execute in ms based on job queuing time
        public int mRecurrTimeMs = 0;   // recurring every certain ms; if Recurr <= 0, the job is only executed 1 time.
        public int mCount = 0;          // how many times we want this recur happens; if count == 0, we want it recur forever.
        internal int mCurrIterCount = 0;
        internal bool mbJobLimited = false;
        internal MTimer mTimeInQueue;

        // won't be run directly but needed to construct the inherited object
        public Job(object Context)
        {
            mContext = Context;
        }
        public Job(object Context, int FirstTimeMs)
        {
            mContext = Context;
            mFirstTimeMs = FirstTimeMs;
        }
        public Job(object Context, int FirstTimeMs, int RecurrTimeMs)
        {
            mContext = Context;
            mFirstTimeMs = FirstTimeMs;
            mRecurrTimeMs = RecurrTimeMs;
        }
        public Job(object Context, int FirstTimeMs, int RecurrTimeMs, int Count)
        {
            mContext = Context;
            mFirstTimeMs = FirstTimeMs;
            mRecurrTimeMs = RecurrTimeMs;
            mCount = Count;
        }
        public int CurrIterationCount
        {
            get { return mCurrIterCount; }
        }

        // MUST be overloaded: This function will be called in another thread if the
        // Job object is send to the job queue.
        public abstract void Run();
    }
    // for individual queued job timer access
    public class JobQueueItem
    {
        internal System.Threading.Timer mTimer;
        internal JobQueueItem(System.Threading.Timer timer)
        {
            mTimer = timer;
        }

        // Reset the recurring interval of the Job, this changes the MimimumRecurringIntervalInMs
        // If FirstTimeMs is already passed, job executed recurrently from when the Change was issued
        public bool ChangeInterval(int interval)
        {
            // The timer is null for jobs run immediately and after CancelJob, and this call needs
            // a live timer.
            return mTimer.Change(interval, interval);
        }
    }
    public class JobProcessor
    {
        // max active jobs we want to run in a period of time
        private static int MAX_ACTIVE_JOBS = ThreadBridge.IsWS4Platform() ? 5 : 20;

        private static Queue mJobsQueue = new Queue(MAX_ACTIVE_JOBS, 10);
        private static Queue mPriorityJobsQueue = new Queue(MAX_ACTIVE_JOBS, 10);
        /// <summary>
        /// Auto-reset and created unsignalled: each Set wakes the dispatcher for one pass. It is
        /// set on enqueue, on each limited-job completion and on stop.
        /// </summary>
        private static WaitEvent mEvtJobInOut = new WaitEvent(false, false);
        private static int mCurrentActiveJobs = 0;
        private static bool mbStarted = false;
        private static int mReferrenceCount = 0;
        private static object mSyncRoot = new object();
        public class JobProcessorStatistics
        {
            public int mCurrentNormalPriorityQueueLength;
            public int mCurrentHighPriorityQueueLength;
            public int mCurrentNumberOfActiveJobs;
            public int mMaxNormalPriorityQueueLength;
            public int mMaxHighPriorityQueueLength;
            public int mMaxNumberOfActiveJobs;
            public override string ToString()
            {
                String res = "JobProcessorStatistics: CurrentNormalPriorityQueueLength = {0}, CurrentHighPriorityQueueLength = {1}, CurrentNumberOfActiveJobs = {2} MaxNormalPriorityQueueLength = {3}, MaxHighPriorityQueueLength = {4}, MaxNumberOfActiveJobs = {5}";
                return string.Format(res, mCurrentNormalPriorityQueueLength, mCurrentHighPriorityQueueLength, mCurrentNumberOfActiveJobs,
                    mMaxNormalPriorityQueueLength, mMaxHighPriorityQueueLength, mMaxNumberOfActiveJobs);
            }
        }
        private static JobProcessorStatistics mStatistics = new JobProcessorStatistics();

        // Get statistics for the Job Processor
        public static JobProcessorStatistics GetJobProcessorStatistics()
        {
            JobProcessorStatistics stats = new JobProcessorStatistics();
            // The one lock that guards both queues, the active count and the statistics.
            lock (mJobsQueue.SyncRoot)
            {
                stats.mMaxHighPriorityQueueLength = mStatistics.mMaxHighPriorityQueueLength;
                stats.mMaxNormalPriorityQueueLength = mStatistics.mMaxNormalPriorityQueueLength;
                stats.mMaxNumberOfActiveJobs = mStatistics.mMaxNumberOfActiveJobs;
                stats.mCurrentHighPriorityQueueLength = mPriorityJobsQueue.Count;
                stats.mCurrentNormalPriorityQueueLength = mJobsQueue.Count;
                stats.mCurrentNumberOfActiveJobs = mCurrentActiveJobs;
            }
            return stats;
        }

        // Queuing the job, start countdown after the time has passed FirstTimeMs
        // If count == 0, I want forever; if count != 0, you have countdown specified times
        // If recur <= 0, RecurTimeMs is not considered, will only do job specified times (only FirstTimeMs)
        public static JobQueueItem QueueJob(Job j)
        {
            // The peak active count is recorded here because the dispatcher raises
            // mCurrentActiveJobs before calling QueueJob.
            if (j != null && j.mbJobLimited)
            {
                if (mCurrentActiveJobs > mStatistics.mMaxNumberOfActiveJobs)
                    mStatistics.mMaxNumberOfActiveJobs = mCurrentActiveJobs;
            }

            // A job with no delay and no period runs once on the thread pool at once. Its
            // JobQueueItem has no timer, so it cannot be cancelled or re-timed.
            if (j.mFirstTimeMs == 0 && j.mRecurrTimeMs == 0)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(RunJob),
                    new JobInfo(j, j.mCount));
                return new JobQueueItem(null);
            }
            else
            {
                // issue bug#175,file#2,#8(refer to 11230CR)
                JobInfo ji = new JobInfo(j, j.mCount);
                // A negative period becomes -1 (Timeout.Infinite), and a zero period also fires
                // only once, so only a positive period recurs.
                System.Threading.Timer t;
                // The timer is made under the lock that RunJob takes first, so a run that starts
                // at once still finds its timer and counts down.
                lock (ji)
                {
                    t = new System.Threading.Timer(new TimerCallback(RunJob),
                        ji, j.mFirstTimeMs, j.mRecurrTimeMs >= 0 ? j.mRecurrTimeMs : -1);
                    ji.mTimer = t;
                }
                return new JobQueueItem(ji.mTimer);
            }
        }

        ////////////////////////////////////////////////////
        // cancel the queued job by disposing its timer
        ////////////////////////////////////////////////////       
        public static bool CancelJob(JobQueueItem jq)
        {
            bool res = false;

            try
            {
                // issue bug#175,file#2,#8(refer to 11230CR)
                if (jq != null && jq.mTimer != null)
                {
                    // Disposing stops further firings but does not wait for a run already in
                    // progress. RunJob may dispose the same timer at the end of its count, and a
                    // second Dispose does no harm.
                    lock (jq.mTimer)
                    {
                        jq.mTimer.Dispose();
                        jq.mTimer = null;
                        res = true;
                    }
                }
            }
            catch (Exception) { }

            return res;
        }

        ////////////////////////////////////////////////////
        // Queuing job to the ThreadPool directly with 
        // max active jobs limit
        // MAX_ACTIVE_JOBS (20)
        ////////////////////////////////////////////////////
        public static void QueueJobWithMaxActiveJobLimit(Job j)
        {
            // Before Start or after Stop the job is dropped without notice.
            if (!mbStarted)
                return;

            lock (mJobsQueue.SyncRoot)
            {
                // Limited jobs are forced to one immediate run so QueueJob hands them straight to
                // the thread pool. Every dispatch raises mCurrentActiveJobs and RunJob lowers it
                // once.
                j.mCount = 1; // force to be executed 1 time
                j.mFirstTimeMs = 0;
                j.mRecurrTimeMs = 0;
                j.mbJobLimited = true;
                j.mTimeInQueue = new MTimer();
                // queue the job
                mJobsQueue.Enqueue(j);
                mEvtJobInOut.Set();
                if (mJobsQueue.Count > mStatistics.mMaxNormalPriorityQueueLength)
                    mStatistics.mMaxNormalPriorityQueueLength = mJobsQueue.Count;
            }
        }

        ////////////////////////////////////////////////////
        // Queuing job to the ThreadPool directly with 
        // max active jobs limit
        // MAX_ACTIVE_JOBS (20)
        ////////////////////////////////////////////////////
        public static void QueuePriorityJobWithMaxActiveJobLimit(Job j)
        {
            if (!mbStarted)
                return;

            lock (mJobsQueue.SyncRoot)
            {
                j.mCount = 1; // force to be executed 1 time
                j.mFirstTimeMs = 0;
                j.mRecurrTimeMs = 0;
                j.mbJobLimited = true;
                j.mTimeInQueue = new MTimer();
                // queue the job
                mPriorityJobsQueue.Enqueue(j);
                mEvtJobInOut.Set();
                if (mPriorityJobsQueue.Count > mStatistics.mMaxHighPriorityQueueLength)
                    mStatistics.mMaxHighPriorityQueueLength = mPriorityJobsQueue.Count;
            }
        }

        ////////////////////////////////////////////////////
        // Start the Job Queue
        ////////////////////////////////////////////////////
        public static void Start()
        {
            // Reference counted: only the first Start clears the queues and starts the dispatcher
            // thread. mbStarted is set before the thread starts so its loop is entered.
            int refCount = 0;
            lock (mSyncRoot)
            {
                refCount = mReferrenceCount++;
            }

            if (refCount == 0)
            {
                mbStarted = true;

                mJobsQueue.Clear();
                mPriorityJobsQueue.Clear();
                // create a thread to dispatch job
                Thread jobMgr;
                jobMgr = new Thread(new ThreadStart(QueueThreadFunc));
                jobMgr.Start();
            }
        }

        ////////////////////////////////////////////////////
        // Stop the Job Queue
        ////////////////////////////////////////////////////
        public static void Stop()
        {
            // Only stop the job scheduler when all references are terminated.
            int refCount = 1;
            lock (mSyncRoot)
            {
                if (mReferrenceCount > 0)
                {
                    refCount = --mReferrenceCount;
                }
            }

            // Extra Stop calls at count 0 leave refCount at 1 and do nothing. The last Stop wakes
            // the dispatcher so it sees mbStarted false without waiting out its 5 s timeout; the
            // sleep does not wait for the thread to exit.
            if (refCount == 0)
            {
                mbStarted = false;
                mEvtJobInOut.Set();
                Thread.Sleep(100);
            }
        }

        // Force stop the Job Queue
        public static void ForceStop()
        {
            lock (mSyncRoot)
            {
                if (mReferrenceCount > 0)
                {
                    mReferrenceCount = 0;

                    mbStarted = false;
                    mEvtJobInOut.Set();
                }
            }

            Thread.Sleep(100);
        }

        ////////////////////////////////////////////////////
        // The thread entry to process the job queue
        ////////////////////////////////////////////////////
        private static void QueueThreadFunc()
        {
            uint round = 1;

            while (mbStarted)
            {
                // The 5000 ms timeout re-checks the 10 s priority rule even when nothing sets the
                // event.
                mEvtJobInOut.WaitOne(5000);

                if (!mbStarted)
                    break;

                Job j;

                lock (mJobsQueue.SyncRoot)
                {
                    // Any exception in a pass is swallowed so the dispatcher thread keeps running.
                    try
                    {
                        // only service high priority queue if it's trully capable of servicing the job 
                        // (low volume)
                        if (mPriorityJobsQueue.Count > 0)
                        {
                            // Only the head of the priority queue is checked. Once it has waited
                            // at least 10000 ms it can go out above the usual limit, up to
                            // MAX_ACTIVE_JOBS + 5 running: 25 on desktop, 10 on CE.
                            j = mPriorityJobsQueue.Peek() as Job;
                            if ((j != null) && (j.mTimeInQueue != null))
                            {
                                if ((mCurrentActiveJobs < (MAX_ACTIVE_JOBS + 5)) && (j.mTimeInQueue.Stop() >= 10000))
                                {
                                    round++;
                                    j = mPriorityJobsQueue.Dequeue() as Job;
                                    if (j != null)
                                    {
                                        mCurrentActiveJobs++;
                                        QueueJob(j);
                                    }
                                }
                            }
                        }
                        // With both queues non-empty, rounds not divisible by 3 take a priority
                        // job, so from round 1 the order is priority, priority, normal, priority,
                        // priority, normal. Dispatch stops once MAX_ACTIVE_JOBS are running, and
                        // each completion in RunJob frees a slot and sets the event.
                        while (((mPriorityJobsQueue.Count > 0) || (mJobsQueue.Count > 0)) && (mCurrentActiveJobs < MAX_ACTIVE_JOBS))
                        {
                            if ((mPriorityJobsQueue.Count > 0) && (((round % 3) != 0) || (mJobsQueue.Count <= 0)))	// 33% of the run, pick up from low priority queue (everyone needs fries)
                            {
                                round++;
                                j = mPriorityJobsQueue.Dequeue() as Job;
                                if (j != null)
                                {
                                    mCurrentActiveJobs++;
                                    QueueJob(j);
                                }
                                continue;
                            }
                            if (mJobsQueue.Count > 0 && mCurrentActiveJobs < MAX_ACTIVE_JOBS)
                            {
                                round++;
                                j = mJobsQueue.Dequeue() as Job;
                                if (j != null)
                                {
                                    mCurrentActiveJobs++;
                                    QueueJob(j);
                                }
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }
            // Jobs still queued at stop are dropped without running. Jobs already handed to the
            // thread pool still finish.
            mJobsQueue.Clear();
            mPriorityJobsQueue.Clear();
        }

        ////////////////////////////////////////////////////
        // the run-Job function called by threadpool
        ////////////////////////////////////////////////////
        private class JobInfo
        {
            /// <summary>
            /// mCount holds the runs left, with 0 meaning no limit.
            /// </summary>
            public Job mJob;
            public System.Threading.Timer mTimer;
            public int mCount;
            public bool mbInsideJob;
            public JobInfo(Job job, int Count) { mJob = job; mCount = Count; }
        }
        private static void RunJob(Object state)
        {
            JobInfo j = state as JobInfo;

            try
            {
                if (j != null)
                {
                    // guarantee that only one run thread enters this loop
                    bool bNotInsideJob = false;
                    // A timer callback that fires while the previous run is still inside is
                    // skipped entirely: it neither runs the job nor counts down.
                    lock (j)
                    {
                        bNotInsideJob = !j.mbInsideJob;
                        if (bNotInsideJob)
                        {
                            j.mbInsideJob = true;
                        }
                    }

                    // run it
                    if (bNotInsideJob)
                    {
                        Exception caughtEx = null;
                        if (j.mJob != null)
                        {
                            ++j.mJob.mCurrIterCount;
                            try
                            {
                                j.mJob.Run();
                            }
                            catch (Exception ex)
                            {
                                caughtEx = ex;
                            }
                            // currently this flag is only advected by job queued through
                            // QueueJobWithMaxActiveJobLimit
                            if (j.mJob.mbJobLimited)
                            {
                                // Released under the queue lock even when Run threw, so a failed
                                // job does not keep its slot. The Set lets the dispatcher fill the
                                // slot.
                                lock (mJobsQueue.SyncRoot)
                                {
                                    mCurrentActiveJobs--;
                                    mEvtJobInOut.Set();
                                }
                            }
                        }
                        if (j.mTimer != null)
                        {
                            lock (j.mTimer)
                            {
                                // Count-down example: Count 3 with a period runs 3 times, as
                                // mCount goes 3, 2, 1 and the third run sees 1 and disposes the
                                // timer. Count 0 matches neither branch and recurs until
                                // cancelled.
                                if (j.mJob.mRecurrTimeMs == 0 || j.mCount == 1)
                                {
                                    // destroy the running job
                                    j.mTimer.Dispose();
                                    j.mTimer = null;
                                    j.mCount = 0;
                                    // Clearing mTimer and mJob makes any callback already in
                                    // flight skip both the run and this block.
                                    j.mJob = null;
                                }
                                else if (j.mCount > 0)
                                {		// must decrement and see whether the job finished
                                    --j.mCount;
                                }
                            }
                        }

                        j.mbInsideJob = false;
                        // Rethrown only after the running flag and the count are settled, so a
                        // recurring job that throws once still runs again.
                        if (caughtEx != null)
                            throw caughtEx;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
