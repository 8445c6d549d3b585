/*
 * Collects application performance data and saves it through pluggable helpers. A single manager
 * is created once per process: it registers the application and its counters through the config
 * helper, then schedules a config job. Each time the config job runs, it refreshes settings and
 * starts, stops or retimes three further jobs: the counter flush, the SQL flush and the save to
 * the database. Increments from application threads land on cached counter objects. The flush jobs
 * turn the counters and the SqlPerfStats data into timestamped batches in two QueueToSave queues,
 * and SaveToDb drains those queues. Counter and delegate caches are replaced by copies rather than
 * changed in place, and each job uses an Interlocked counter so that overlapping runs return at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Data;
using System.Collections.ObjectModel;
using CalnoNia;

// Usage:
//
// FenbeVik.PerformanceLibaryManager.CreatePerformanceLibaryManager(
//       App.AppName, App.Description, System.Environment.MachineName, JobHelper, DatabaseHelper,
//       new PerfLibConfigHelper(), new PerfLibLogHelper(App.AppName) );
//
// Instead of JobHelper, DatabaseHelper and PerfLibLogHelper appropriate classes should be passed
//
// When application is terminated the application should call PerformanceLibaryManager.Stop
//
namespace Elmetor.PerformanceLibrary
{
    public class PerformanceLibaryManager
    {
        // Depedency classes
        private IPerfLibJobHelper mJobHelper;
        private IPerfLibDatabaseHelper mDatabaseHelper;
        private IPerfLibConfigHelper mConfigHelper;
        private IPerfLibLogHelper mLogHelper;

        // singleton
        private static PerformanceLibaryManager mPerformanceLibaryManager;

        // queues
        private QueueToSave<PerformanceCounter> mPerfCntQue;
        /// <summary>
        /// Both queues are filled by the flush jobs and drained by SaveToDb; each item is one flush
        /// batch stamped with the time its interval began.
        /// </summary>
        private QueueToSave<SqlLogRecord> mSqlQueue;

        // counters' ids
        private int mAppID;
        /// <summary>
        /// The server ID goes with every save; the application ID goes only to SaveSql.
        /// </summary>
        private int mServerID;

        // cache of counters
        private IDictionary<string, PerformanceCounter> mRegisteredCounters;
        /// <summary>
        /// Maps counter IDs back to codes for printing; the same object is also the lock that
        /// serialises counter registration and lookups by ID.
        /// </summary>
        private Dictionary<int, string> mRegisteredCountersByID = new Dictionary<int, string>();

        // misc
        private int mReadPerfLibConfigCounters;
        /// <summary>
        /// Each guard here and the config job's counter work the same way: it is incremented on
        /// entry and decremented in finally, and a run that sees a value above 1 returns at once
        /// instead of overlapping the run in progress.
        /// </summary>
        private int mFlushCountersGuard;
        private int mFlushSqlGuard;
        private int mSaveToDbGuard;
        /// <summary>
        /// Start of the counter interval now being collected; it is initialised at construction and
        /// advanced only when a batch is queued.
        /// </summary>
        private DateTime mLastTimeFlushedCounters = DateTime.Now;
        /// <summary>
        /// Start of the SQL interval; unlike the counter time, FlushSql advances it even when its
        /// batch is empty.
        /// </summary>
        private DateTime mLastTimeFlushedSql = DateTime.Now;

        // system counters
        private Dictionary<string, GetSystemCounterValueDelegate> mSystemCounters;

        /// <summary>
        /// Only stores the dependencies and creates empty queues; the counter cache stays null
        /// until the first registration, and no job runs until Start.
        /// </summary>
        private PerformanceLibaryManager(int appID, int serverID, IPerfLibJobHelper jobHelper, IPerfLibDatabaseHelper databaseHelper, IPerfLibConfigHelper configHelper,
            IPerfLibLogHelper logHelper)
        {
            // Initialize
            mAppID = appID;
            mRegisteredCounters = null;

            mJobHelper = jobHelper;
            mDatabaseHelper = databaseHelper;
            mConfigHelper = configHelper;
            mLogHelper = logHelper;
            mServerID = serverID;

            mPerfCntQue = new QueueToSave<PerformanceCounter>();
            mSqlQueue = new QueueToSave<SqlLogRecord>();
        }

        /// <summary>
        /// The cache is wrapped read only only if counters already exist here.
        /// CreatePerformanceLibaryManager calls Start before any counter is registered, so on that
        /// path the cache is still null, and each later registration replaces it with a read-only
        /// copy.
        /// </summary>
        public void Start(int checkConfigIntervalInSec)
        {
            // do not update counters dictionary
            if (mRegisteredCounters != null)
            {
                // caches are read only (for thread safety)
                mRegisteredCounters = new ReadOnlyDictionary<string, PerformanceCounter>(mRegisteredCounters);
            }

            // Job that reads config parameters periodically
            mJobHelper.StartJob(JOB_TYPE.CONFIG, ReadPerfLibConfig, checkConfigIntervalInSec);
        }

        // Create performance library manager
        public static PerformanceLibaryManager CreatePerformanceLibaryManager(string appName, string appDesc, string serverName,
            IPerfLibJobHelper jobHelper, IPerfLibDatabaseHelper databaseHelper, IPerfLibConfigHelper configHelper, IPerfLibLogHelper logHelper)
        {
            try
            {
                // Only the first successful call builds the manager, and later calls return it and
                // ignore their arguments; while the manager is still null, every call asks the
                // config helper to register again.
                if (mPerformanceLibaryManager == null)
                {
                    int appID;
                    int serverID;

                    // Both IDs come from the config helper; a false result leaves the singleton
                    // null, so null is returned.
                    if (configHelper.RegisterApplication(appName, appDesc, serverName, out appID, out serverID))
                    {
                        // The singleton is assigned before Start, so if Start throws, the catch
                        // still lets the new instance be returned.
                        mPerformanceLibaryManager = new PerformanceLibaryManager(appID, serverID, jobHelper, databaseHelper, configHelper, logHelper);
                        PerfLibErrorCache.LogHelper = logHelper;
                        // The config job re-reads settings every 30 seconds.
                        mPerformanceLibaryManager.Start(30);

                        logHelper.PrintAlwaysInfo(string.Format("CreatePerformanceLibaryManager initialized successfully: server {0}, id {1}; application {2}, id {3}",serverName,serverID, appName, appID));
                    }
                    else
                    {
                        logHelper.PrintError(string.Format("CreatePerformanceLibaryManager: Failed to get ids for server {0}, application {1}", serverName, appName));
                    }
                }
            }
            catch (Exception exc)
            {
                logHelper.PrintError("CreatePerformanceLibaryManager", exc);
            }
            // Null when registration failed or threw before construction.
            return mPerformanceLibaryManager;
        }

        /// <summary>
        /// Null before creation and after Stop.
        /// </summary>
        public static PerformanceLibaryManager GetInstance()
        {
            return mPerformanceLibaryManager;
        }

        public IDictionary<string, PerformanceCounter> RegisteredCounters
        {
            get 
            {
                // Returns the current reference, which is null until the first registration; a
                // caller holding it keeps a stable snapshot while registrations swap in new
                // copies.
                return mRegisteredCounters;
            }
        }

        /// <summary>
        /// Requires a non-null cache. Add throws on a duplicate code. The jobs read and enumerate
        /// the cache without a lock, so the counter goes into a copy that then replaces it.
        /// </summary>
        public void AddAvailableCounter(string counterCode, PerformanceCounter cntr)
        {
            // Writers of both caches take this lock, so two concurrent registrations cannot each
            // copy the old cache and lose the other's counter.
            lock (mRegisteredCountersByID)
            {
                Dictionary<string, PerformanceCounter> counters = new Dictionary<string, PerformanceCounter>(mRegisteredCounters);
                counters.Add(counterCode, cntr);
                mRegisteredCounters = new ReadOnlyDictionary<string, PerformanceCounter>(counters);
                // Reached only when Add succeeded, so a duplicate code leaves the ID map
                // untouched; a repeated ID overwrites its code.
                mRegisteredCountersByID[cntr.mCounterID] = counterCode;
            }
        }

        public string GetCounterCodeByID(int id)
        {
            lock (mRegisteredCountersByID)
            {
                // An unknown ID falls back to its text, so 42 gives "42".
                if (mRegisteredCountersByID.ContainsKey(id))
                {
                    return mRegisteredCountersByID[id];
                }
                else return id.ToString();
            }
        }

        public int RegisterPerformanceCounter(string subsystem, string counterCode, string counterDesc, PerformanceCounterType counterType)
        {
            // An ID of 0 or less means the config helper refused the counter; it is returned
            // unchanged and nothing is cached.
            int performanceCounterID = mConfigHelper.RegisterPerformanceCounter(subsystem, counterCode, counterDesc, counterType);
            if (performanceCounterID > 0)
            {
                // Created lazily so that AddAvailableCounter has a dictionary to copy; this check
                // runs outside the registration lock.
                if (mRegisteredCounters == null)
                {
                    mRegisteredCounters = new Dictionary<string, PerformanceCounter>();
                }
                AddAvailableCounter(counterCode, new PerformanceCounter(performanceCounterID, counterType, 0, 0));
            }
            return performanceCounterID;
        }

        #region Static increment counter functions

        /// <returns>true - counter has been registered
        /// false - counter has not yet been registered</returns>
        public static bool IncPerformanceCounter(string counterCode, long incValue)
        {
            // Returns false before CreatePerformanceLibaryManager has succeeded and after Stop.
            if (mPerformanceLibaryManager == null) return false;
            return mPerformanceLibaryManager.IncCounter(counterCode, incValue);
        }

        public static bool IncPerformanceCounter(string counterCode, long incValue, long incBase)
        {
            if (mPerformanceLibaryManager == null) return false;
            return mPerformanceLibaryManager.IncCounter(counterCode, incValue, incBase);
        }

        public static bool SetPerformanceCounter(string counterCode, long counterValue)
        {
            if (mPerformanceLibaryManager == null) return false;
            return mPerformanceLibaryManager.SetCounterValue(counterCode, counterValue);
        }

        #endregion

        #region Dynamic increment countrer functions

        public bool IncCounter(string counterCode, long incValue)
        {
            // Non-positive increments are rejected before any lookup; for example, incValue 0
            // returns false.
            if (!mConfigHelper.IsCollectingCountersEnabled || incValue <= 0 || RegisteredCounters == null)
            {
                return false;
            }
            try
            {
                // Find counter in list of counters
                PerformanceCounter cntr = RegisteredCounters[counterCode];

                // An unknown code has already thrown KeyNotFoundException from the indexer, and
                // the catch records it and returns false. A counter disabled by config returns
                // true without any change.
                if (!cntr.mEnabled)
                {
                    return true;
                }

                // Only NumberOfItems and RateOfCounts are accepted; any other type throws into
                // this method's own catch, is recorded, and gives false.
                switch (cntr.mCounterType)
                {
                    //* ==> handled by this function
                    case PerformanceCounterType.NumberOfItems:
                    case PerformanceCounterType.RateOfCounts:
                        {
                            cntr.IncValue(incValue);
                            break;
                        }
                    //* ==> handled by another function
                    default:
                        {
                            throw new Exception("IncCounter: Function cannot be called for counter type: " + cntr.mCounterType);
                        }
                }
                return true;
            }
            catch (Exception exc )
            {
                PerfLibErrorCache.AddException(exc);
                return false;
            }
        }

        public bool IncCounter(string counterCode, long incValue, long incBase)
        {
            // Rejected only when both parts are non-positive, so (0, 3) passes and adds to the
            // base alone.
            if (!mConfigHelper.IsCollectingCountersEnabled || (incValue <= 0 && incBase <= 0) || RegisteredCounters == null)
            {
                return false;
            }
            try
            {
                PerformanceCounter cntr = RegisteredCounters[counterCode];

                if (!cntr.mEnabled)
                {
                    return true;
                }

                // RateOfCounts is accepted by both IncCounter overloads; the average types only by
                // this one.
                switch (cntr.mCounterType)
                {
                    //* ==> handled by this function
                    case PerformanceCounterType.RateOfCounts:
                    case PerformanceCounterType.AverageCount:
                    case PerformanceCounterType.AverageCountPercent:
                        {
                            cntr.IncValueAndBase(incValue, incBase);
                            break;
                        }
                    //* ==> handled by another function
                    default:
                        {
                            throw new Exception("IncCounter (with base): Function cannot be called for counter type " + cntr.mCounterType);
                        }
                }
                return true;
            }
            catch (Exception exc)
            {
                PerfLibErrorCache.AddException(exc);
                return false;
            }
        }


        public bool SetCounterValue(string counterCode, long counterValue)
        {
            // There is no sign or type check here, so any counter type can be given any value,
            // including negative ones.
            if (!mConfigHelper.IsCollectingCountersEnabled || RegisteredCounters == null)
            {
                return false;
            }
            try
            {
                PerformanceCounter cntr = RegisteredCounters[counterCode];

                if (!cntr.mEnabled)
                {
                    return true;
                }
                cntr.SetValue(counterValue);

                return true;
            }
            catch (Exception exc)
            {
                PerfLibErrorCache.AddException(exc);
                return false;
            }
        }
        #endregion

        #region Jobs

        // reads the perflib general configuration and adjusts queuing parameters for performance counters and stored procedures immediately
        protected void ReadPerfLibConfig(object stateInfo)
        {
            // Example: the first run raises the counter to 1 and works; a second run during it
            // sees 2 and returns. Both decrement in finally, so the counter is back at 0 once both
            // finish.
            int currentTrack = Interlocked.Increment(ref mReadPerfLibConfigCounters);
            try
            {
                if (currentTrack > 1)
                {
                    return;
                }

                //read parameters from DB
                mConfigHelper.RefreshConfig();

                // turn on/off data collection
                SqlPerfStats.CollectData(mConfigHelper.IsCollectingSqlEnabled);

                //Start/Stop/Update jobs
                {
                    // Enabled and not running starts the job, disabled and running stops it,
                    // enabled and running only retimes it, and disabled and not running does
                    // nothing.
                    JOB_TYPE jobType = JOB_TYPE.FLUSH_SQL;
                    int frq = mConfigHelper.CollectSqlFrq;

                    if (mConfigHelper.IsCollectingSqlEnabled != mJobHelper.IsJobRunning(jobType))
                    {
                        if (!mJobHelper.IsJobRunning(jobType))
                        {
                            // The frequency is passed when the job starts; later config changes
                            // reach it through UpdateTimerFrequency.
                            mJobHelper.StartJob(jobType, FlushSql, frq);
                        }
                        else
                        {
                            mJobHelper.StopJob(jobType);
                        }
                    }
                    else if (mJobHelper.IsJobRunning(jobType))
                    {
                        mJobHelper.UpdateTimerFrequency(jobType, frq);
                    }
                }

                {
                    JOB_TYPE jobType = JOB_TYPE.FLUSH_COUNTERS;
                    int frq = mConfigHelper.CollectPerfCntFrq;

                    // Same start, stop or retime rule as the SQL job, driven by counter
                    // collection.
                    if (mConfigHelper.IsCollectingCountersEnabled != mJobHelper.IsJobRunning(jobType))
                    {
                        if (!mJobHelper.IsJobRunning(jobType))
                        {
                            mJobHelper.StartJob(jobType, FlushCounters, frq);
                        }
                        else
                        {
                            mJobHelper.StopJob(jobType);
                        }
                    }
                    else if (mJobHelper.IsJobRunning(jobType))
                    {
                        mJobHelper.UpdateTimerFrequency(jobType, frq);
                    }
                }

                // Update enabled status of intgeneral counters
                if (mConfigHelper.IsCollectingCountersEnabled && RegisteredCounters != null)
                {
                    // Counters are class objects (QueueToSave requires a class), so these flags
                    // change the shared instances that the increment and flush methods read. When
                    // counter collection is off, the flags keep their last values.
                    foreach (string counterCode in RegisteredCounters.Keys)
                    {
                        RegisteredCounters[counterCode].mEnabled = mConfigHelper.IsPerformanceCounterEnabled(counterCode);
                    }
                }

                {
                    JOB_TYPE jobType = JOB_TYPE.SAVE_TO_DB;
                    // The save job uses the shorter of the two collection frequencies, skipping one
                    // that is 0 or less, so it keeps pace with the faster producer. For example SQL
                    // 60 and counters 300 gives 60, SQL 0 and counters 300 gives 300.
                    int frq = mConfigHelper.CollectSqlFrq > 0 && (mConfigHelper.CollectPerfCntFrq <= 0 || mConfigHelper.CollectSqlFrq < mConfigHelper.CollectPerfCntFrq) ?
                        mConfigHelper.CollectSqlFrq : mConfigHelper.CollectPerfCntFrq;

                    // One save job serves both queues, so it keeps running while either source is
                    // enabled.
                    if (mConfigHelper.IsCollectingCountersEnabled || mConfigHelper.IsCollectingSqlEnabled)
                    {
                        if (!mJobHelper.IsJobRunning(jobType))
                        {
                            mJobHelper.StartJob(jobType, SaveToDb, frq);
                        }
                        else
                        {
                            mJobHelper.UpdateTimerFrequency(jobType, frq);
                        }
                    }
                    else 
                    {
                        if (mJobHelper.IsJobRunning(jobType))
                        {
                            mJobHelper.StopJob(jobType);
                        }
                    }
                }
            }
            catch (Exception exc )
            {
                // A failed refresh or job change is recorded, and the next scheduled run tries
                // again.
                PerfLibErrorCache.AddException(exc);
            }
            finally
            {
                Interlocked.Decrement(ref mReadPerfLibConfigCounters);
            }
        }

        public static void Stop()
        {
            try 
            {
                // After the jobs stop and the singleton is cleared, the static increment methods
                // return false, and a later CreatePerformanceLibaryManager registers again.
                if (mPerformanceLibaryManager != null)
                {
                    mPerformanceLibaryManager.mJobHelper.StopAllJobs();
                    mPerformanceLibaryManager = null;
                }
            }
            catch (Exception exc)
            {
                PerfLibErrorCache.AddException(exc);
            }
        }

        // Flushes performance counters and puts counter object info queue of objects to save to db
        protected void FlushCounters(object stateInfo)
        {
            // This check runs before the guard is taken, so an early return here leaves the guard
            // untouched.
            if (!mConfigHelper.IsCollectingCountersEnabled || RegisteredCounters == null || RegisteredCounters.Count == 0)
            {
                return;
            }

            int currentTrack = Interlocked.Increment(ref mFlushCountersGuard);
            try 
            {
                if (currentTrack > 1)
                {
                    return;
                }

                // Read current values for system counters and update in the cache
                if (mSystemCounters != null)
                {
                    PerformanceCounter cntr;
                    GetSystemCounterValueDelegate fctnGetCounter;
                    foreach (string code in mSystemCounters.Keys)
                    {
                        // System values are read on the flush thread, and only for codes that are
                        // registered and enabled, just before the flush so they land in this
                        // batch.
                        if (RegisteredCounters.TryGetValue(code, out cntr) && cntr.mEnabled)
                        {
                            fctnGetCounter = mSystemCounters[code];
                            cntr.SetValue(fctnGetCounter());
                        }
                    }
                }

                PerformanceCounter flushedCntr;
                List<PerformanceCounter> cntrsToFlush = new List<PerformanceCounter>();
                // Each counter whose FlushCounter returns true contributes the object it hands
                // back.
                foreach (PerformanceCounter cntr in RegisteredCounters.Values)
                {
                    // flush all performance counters
                    if (cntr.FlushCounter(out flushedCntr))
                    {
                        cntrsToFlush.Add(flushedCntr);
                    }
                }

                // When nothing was flushed, no batch is queued and the interval start is not
                // moved, so the next batch is stamped with the older time and covers both
                // intervals.
                if (cntrsToFlush.Count == 0)
                {
                    return;
                }

                // queue counters to save to db
                mPerfCntQue.AddItem(mLastTimeFlushedCounters, cntrsToFlush);
                // Example: if the previous flush ran at t=0 and this one at t=60, the batch is
                // stamped t=0 and the next interval starts at 60.
                mLastTimeFlushedCounters = DateTime.Now;

                if (mConfigHelper.EnablePrintPerfCnt)
                {
                    PrintPerfCounters(cntrsToFlush);
                }
            }
            catch (Exception exc)
            {
                PerfLibErrorCache.AddException(exc);
            }
            finally
            {
                Interlocked.Decrement(ref mFlushCountersGuard);
            }
        }

        // Get collected data about long queries and top n expensive queries 
        // and put queued list of sql to save to db
        protected void FlushSql(object stateInfo)
        {
            int currentTrack = Interlocked.Increment(ref mFlushSqlGuard);
            try 
            {
                if (currentTrack > 1)
                {
                    return;
                }

                List<SqlPerfStats.SqlDurationCount> topSql;
                SqlPerfStats.SqlDurationCount[] longSql;
                // TopSql swaps out the SqlPerfStats cache, so queries recorded after this point
                // count toward the next interval.
                SqlPerfStats.TopSql(out topSql, out longSql);

                List<SqlLogRecord> listSql = new List<SqlLogRecord>();

                // add long queries
                if (longSql != null)
                {
                    for (int i = 0; i < longSql.Length; i++)
                    {
                        // The first argument marks the source: false for the longest-query
                        // entries, true for the top-by-total entries added below.
                        listSql.Add(new SqlLogRecord(false, longSql[i]));
                    }
                }

                if (topSql != null)
                {
                    for (int i = 0; i < topSql.Count; i++)
                    {
                        listSql.Add(new SqlLogRecord(true, topSql[i]));
                    }
                }

                // queue Sql to save to db
                mSqlQueue.AddItem(mLastTimeFlushedSql, listSql);

                // Advanced even when listSql was empty and AddItem skipped it, so every SQL batch
                // covers only its own interval.
                mLastTimeFlushedSql = DateTime.Now;

                // Print collected data about sql
                if (mConfigHelper.EnablePrintSql)
                {
                    PrintSql(topSql, longSql);
                }
            }
            catch( Exception exc)
            {
                PerfLibErrorCache.AddException(exc);
            }
            finally
            {
                Interlocked.Decrement(ref mFlushSqlGuard);
            }
        }

        private void PrintSql(List<SqlPerfStats.SqlDurationCount> listTopSql, SqlPerfStats.SqlDurationCount[] longSql)
        {
            try
            {
                // Nothing is logged when both lists are missing or empty.
                if ((listTopSql != null && listTopSql.Count > 0) || (longSql != null && longSql.Length > 0))
                {
                    StringBuilder bldr = new StringBuilder();

                    if (listTopSql != null && listTopSql.Count > 0)
                    {
                        bldr.AppendFormat("\r\n---------   Top {0} expensive queries by duration  ----------", listTopSql.Count);

                        for (int i = 0; i < listTopSql.Count; i++)
                        {
                            // Entries are numbered from 0 in descending order of total duration.
                            bldr.AppendFormat("\r\nSql {0}. Duration: {1}, Count: {2}. SqlText: {3}", i, listTopSql[i].SqlDuration, listTopSql[i].SqlCount, listTopSql[i].SqlText);
                        }
                    }

                    if (longSql != null && longSql.Length > 0 && longSql[0] != null)
                    {
                        bldr.AppendLine();
                        bldr.Append("\r\n---------   Top longest queries   ----------");
                        for (int i = 0; i < longSql.Length; i++)
                        {
                            // The long section stops at the first null entry, and a null first
                            // entry skips the section entirely.
                            if (longSql[i] == null)
                            {
                                break;
                            }

                            bldr.AppendFormat("\r\nSql {0}. MaxDuration: {1}, TotalDuration: {2}, Count: {3}. SqlText: {4}", i, longSql[i].MaxDuration, longSql[i].SqlDuration, longSql[i].SqlCount, longSql[i].SqlText);
                        }
                    }

                    if (bldr.Length > 0)
                    {
                        bldr.AppendLine();
                        mLogHelper.PrintAlwaysInfo(bldr.ToString());
                    }
                }
            }
            catch (Exception exc)
            {
                PerfLibErrorCache.AddException(exc);
            }
        }

        private void PrintPerfCounters(List<PerformanceCounter> list)
        {
            try
            {
                // An empty list logs nothing; a null list throws on Count and is recorded by the
                // catch.
                if (list.Count == 0)
                {
                    return;
                }
                StringBuilder bldr = new StringBuilder();
                bldr.AppendLine();
                bldr.Append("----------   Performance Counters   ----------");
                for (int i = 0; i < list.Count; i++)
                {
                    PerformanceCounter cntr = list[i];
                    // The Desc column shows the counter code found by ID, or the ID as text when
                    // it is unknown.
                    bldr.AppendFormat("\r\n{0}. ID: {1}; Desc: {2}; Value: {3}; Base: {4}", i, cntr.mCounterID, GetCounterCodeByID(cntr.mCounterID), cntr.mCounterValue, cntr.mCounterBase);
                }
                bldr.AppendLine();
                mLogHelper.PrintAlwaysInfo(bldr.ToString());
            }
            catch (Exception exc)
            {
                PerfLibErrorCache.AddException(exc);
            }
        }

        // Flushes queued info about counters and sql to db
        protected void SaveToDb(object stateInfo)
        {
            int currentTrack = Interlocked.Increment(ref mSaveToDbGuard);
            try
            {
                if (currentTrack > 1)
                {
                    return;
                }

                {
                    DateTime queuedTime;
                    List<PerformanceCounter> listData;

                    // Batches are saved oldest first, each with its own stamp. An exception ends
                    // this run: the batch already taken from the queue is not put back, and the
                    // SQL queue waits for the next run.
                    while (mPerfCntQue.GetNext(out queuedTime, out listData))
                    {
                        mDatabaseHelper.SaveCounters(mServerID, queuedTime, listData);
                    }
                }

                {
                    DateTime queuedTime;
                    List<SqlLogRecord> listData;
                    while (mSqlQueue.GetNext(out queuedTime, out listData))
                    {
                        // The filter values are read when the batch is saved, not when it was
                        // queued.
                        mDatabaseHelper.SaveSql(mServerID, mAppID, queuedTime, listData, mConfigHelper.FilterSqlDuration, mConfigHelper.FilterSqlCount);
                    }
                }
            }
            catch (Exception exc)
            {
                PerfLibErrorCache.AddException(exc);
            }
            finally
            {
                Interlocked.Decrement(ref mSaveToDbGuard);
            }
        }

        #endregion

        #region System Counters

        public int RegisterSystemPerformanceCounter(string subsystem, string counterCode, string counterDesc, PerformanceCounterType counterType, GetSystemCounterValueDelegate func)
        {
            // The counter is registered like any other first; an ID of 0 or less returns without
            // attaching the delegate.
            int performanceCounterID = RegisterPerformanceCounter(subsystem, counterCode, counterDesc, counterType);
            if (performanceCounterID > 0)
            {
                if (mSystemCounters == null)
                {
                    mSystemCounters = new Dictionary<string, GetSystemCounterValueDelegate>();
                }
                // The flush job enumerates the delegates without a lock, so a copy holding the new
                // one replaces them.
                Dictionary<string, GetSystemCounterValueDelegate> systemCounters = new Dictionary<string, GetSystemCounterValueDelegate>(mSystemCounters);
                // The indexer replaces any delegate already stored under the same code instead of
                // throwing.
                systemCounters[counterCode] = func;
                mSystemCounters = systemCounters;
            }
            return performanceCounterID;
        }


        #endregion
    }

    #region Collection to save
    /// <summary>
    /// First-in, first-out queue of timestamped batches shared by the flush jobs, which add to it,
    /// and SaveToDb, which takes from it.
    /// </summary>
    public class QueueToSave<T> where T : class, new()
    {
        public class QueueItem
        {
            public DateTime QueuedTime;
            public List<T> DataToSave;

            public QueueItem(DateTime queuedTime, List<T> data)
            {
                QueuedTime = queuedTime;
                DataToSave = data;
            }
        }
        /// <summary>
        /// Lock timeout in milliseconds. On timeout, ReaderWriterLock throws ApplicationException;
        /// the catches record it, AddItem drops the batch and GetNext returns false.
        /// </summary>
        private const int QUEUE_LOCK_TIME = 30000;
        private ReaderWriterLock mQueueLock;
        // List of queued items to save
        private List<QueueItem> mQueueToSave;

        public QueueToSave()
        {
            mQueueToSave = new List<QueueItem>();
            mQueueLock = new ReaderWriterLock();
        }

        public void AddItem(DateTime queuedTime, List<T> data)
        {
            try
            {
                // Empty batches are never queued; a null list throws on Count and is recorded.
                if (data.Count == 0)
                {
                    return;
                }
                mQueueLock.AcquireWriterLock(QUEUE_LOCK_TIME);
                try
                {
                    // queue the data which need to be saved to database
                    mQueueToSave.Add(new QueueItem(queuedTime, data));
                }
                finally
                {
                    mQueueLock.ReleaseWriterLock();
                }
            }
            catch (Exception exc)
            {
                PerfLibErrorCache.AddException(exc);
            }
        }

        public bool GetNext(out DateTime queuedTime, out List<T> data)
        {
            queuedTime = DateTime.MinValue;
            data = null;
            try
            {
                // A writer lock is taken even for reading because taking an item also removes it.
                mQueueLock.AcquireWriterLock(QUEUE_LOCK_TIME);
                try
                {
                    if (mQueueToSave.Count == 0)
                    {
                        return false;
                    }
                    // Index 0 holds the oldest batch, since AddItem appends.
                    QueueItem item = mQueueToSave[0];
                    mQueueToSave.RemoveAt(0);
                    queuedTime = item.QueuedTime;
                    data = item.DataToSave;
                }
                finally
                {
                    mQueueLock.ReleaseWriterLock();
                }
            }
            catch (Exception exc)
            {
                PerfLibErrorCache.AddException(exc);
                return false;
            }
            return true;
        }

    }
    #endregion

    /// <summary>
    /// Forwards every IDbConnection member to the inner connection; the only change is that
    /// CreateCommand returns timed commands.
    /// </summary>
    public class DbConnectionWrapper : IDbConnection
    {
        private IDbConnection mConnection;

        public DbConnectionWrapper(IDbConnection connection)
        {
            mConnection = connection;
        }
        public IDbConnection DbConnection
        {
            get
            {
                return mConnection;
            }
        }
        #region IDbConnection Members

        public IDbTransaction BeginTransaction(IsolationLevel il)
        {
            return mConnection.BeginTransaction(il);
        }

        public IDbTransaction BeginTransaction()
        {
            return mConnection.BeginTransaction();
        }

        public void ChangeDatabase(string databaseName)
        {
            mConnection.ChangeDatabase(databaseName);
        }

        public void Close()
        {
            mConnection.Close();
        }

        public string ConnectionString
        {
            get
            {
                return mConnection.ConnectionString;
            }
            set
            {
                mConnection.ConnectionString = value;
            }
        }

        public int ConnectionTimeout
        {
            get { return mConnection.ConnectionTimeout; }
        }

        public IDbCommand CreateCommand()
        {
            // Because the command is wrapped without its Connection being set through a wrapper,
            // its Connection getter returns the inner connection, not this wrapper.
            return new DbCommandWrapper(mConnection.CreateCommand());
        }

        public string Database
        {
            get { return mConnection.Database; }
        }

        public void Open()
        {
            mConnection.Open();
        }

        public ConnectionState State
        {
            get { return mConnection.State; }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Disposes the inner connection.
            mConnection.Dispose();
        }

        #endregion
    }


    #region Low Level Collector

    /// <summary>
    /// Process-wide SQL statistics keyed by command text. A reader lock covers lookups and updates
    /// of existing entries, whose fields change through Interlocked. Inserting a new text upgrades
    /// to the writer lock. Reset swaps the whole cache out under the writer lock.
    /// </summary>
    public static class SqlPerfStats
    {
        /// <summary>
        /// One entry per distinct truncated SQL text, holding its call count, total milliseconds
        /// and longest single duration.
        /// </summary>
        public class SqlDurationCount 
        {
            public string SqlText;
            public int SqlCount;
            public long SqlDuration;
            public long MaxDuration;

            /// <summary>
            /// A count of 1 increments, a count above 1 replaces the stored count, and 0 leaves it
            /// unchanged. For example, IncCurrentValues(0, 7) adds 7 ms and keeps the count.
            /// </summary>
            public void IncCurrentValues(int count, long duration)
            {
                if (count == 1)
                {
                    Interlocked.Increment(ref SqlCount);
                }
                else if (count > 0)
                {
                    Interlocked.Exchange(ref SqlCount, count);
                }
                Interlocked.Add(ref SqlDuration, duration);
                // The maximum is updated only when the new duration is larger.
                if (duration > MaxDuration)
                {
                    Interlocked.Exchange(ref MaxDuration, duration);
                }
            }


            public SqlDurationCount(string sqlText, long duration)
            {
                SqlText = sqlText;
                SqlCount = 1;
                SqlDuration = duration;
                MaxDuration = duration;

            }

            private SqlDurationCount()
            {
                SqlText = null;
                SqlCount = 0;
                SqlDuration = 0;
                MaxDuration = 0;
            }

        }

        /// <summary>
        /// Texts are cut to 500 characters before lookup, so texts that share their first 500
        /// characters share one entry.
        /// </summary>
        public const int MAX_PERF_SQL_LEN = 500;
        /// <summary>
        /// ExecuteReader records only calls of at least this many milliseconds.
        /// </summary>
        public const int MIN_SQL_DURATION_MS = 5;
        /// <summary>
        /// Size of the longest-queries list that TopSql builds.
        /// </summary>
        private const int LONG_SQL_LIST_SIZE = 5;

        private static ReaderWriterLock mLock = new ReaderWriterLock();
        private static Dictionary<string, SqlDurationCount> mSqlCache = new Dictionary<string, SqlDurationCount>();
        
        /// <summary>
        /// Start of the interval measured by AddSql(string); InitTimer, the private AddSql and
        /// Reset all reset it.
        /// </summary>
        private static DateTime mStartTime;
        /// <summary>
        /// Off until CollectData(true); ReadPerfLibConfig sets it from the config on every refresh.
        /// </summary>
        private static bool mCollectData = false;
        /// <summary>
        /// Set at type initialisation and compared with now in Reset.
        /// </summary>
        private static DateTime mExpensiveSqlFlushed = DateTime.Now;

        public static void InitTimer()
        {
            mStartTime = DateTime.Now;
        }

        public static void CollectData(bool collectData)
        {
            mCollectData = collectData;
        }

        public static bool IsCollectingData
        {
            get
            {
                return mCollectData;
            }
        }

        /// <summary>
        /// The duration is the time since mStartTime. For example, 120 ms after the previous AddSql
        /// or InitTimer records 120 ms.
        /// </summary>
        public static void AddSql(string sql)
        {
            if (!mCollectData)
            {
                return;
            }
            DateTime endTime = DateTime.Now;
            TimeSpan tspnQueryExecutionTime = endTime - mStartTime;
            AddSql(sql, 1, (long)tspnQueryExecutionTime.TotalMilliseconds);
        }
        public static void AddSql(string sql, long milliseconds)
        {
            AddSql(sql, 1, milliseconds);
        }

        private static void AddSql(string sql, int count, long milliseconds)
        {

            try
            {
                if (!mCollectData)
                {
                    return;
                }
                // A null text throws here and ends in the general catch below.
                if (sql.Length > MAX_PERF_SQL_LEN)
                {
                    sql = sql.Substring(0, MAX_PERF_SQL_LEN);
                }

                // Restarts the interval for the next AddSql(string) call.
                mStartTime = DateTime.Now;
                //timeout exception will be thrown, it will be cached and logged.
                mLock.AcquireReaderLock(1000);
                try
                {
                    SqlDurationCount tmpElement = null;
                    // Existing entries are updated under the shared reader lock, which
                    // IncCurrentValues allows by using Interlocked.
                    if (mSqlCache.ContainsKey(sql))
                    {
                        tmpElement = mSqlCache[sql];
                        tmpElement.IncCurrentValues(count, milliseconds);
                    }
                    else
                    {
                        // A new entry starts with count 1 even when AddSqlNoIncCount passed 0.
                        tmpElement = new SqlDurationCount(sql, milliseconds);

                        // upgrade to ReaderWriter Lock
                        LockCookie myLock = mLock.UpgradeToWriterLock(5000);
                        try
                        {
                            mSqlCache.Add(sql, tmpElement);
                        }
                        finally
                        {
                            // Downgrading restores the reader lock, so the ReleaseReaderLock in
                            // the outer finally stays balanced.
                            mLock.DowngradeFromWriterLock(ref myLock);
                        }
                    }
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
            catch (ApplicationException exc)
            {
                // No exception shall be thrown from these functions
                PerfLibErrorCache.AddException(exc);
            }
            catch (Exception exc)
            {
                // Lock timeouts arrive as ApplicationException above; anything else is recorded
                // here, so callers never see an exception.
                PerfLibErrorCache.AddException(exc);
            }
        }

        /// <summary>
        /// Adds the duration without counting another call to an existing entry.
        /// </summary>
        public static void AddSqlNoIncCount(string sql, long milliseconds)
        {
            AddSql(sql, 0, milliseconds);
        }

        /// <summary>
        /// Builds two lists from the swapped-out cache: up to 10 entries ordered by total duration
        /// and up to 5 ordered by longest single run.
        /// </summary>
        public static void TopSql(out List<SqlDurationCount> topList, out SqlDurationCount[] longSqlArray)
        {
            topList = new List<SqlDurationCount>();
            longSqlArray = null;

            try
            {
                // With 0 seconds, the cache is swapped whenever any time has passed since
                // mExpensiveSqlFlushed; a null result means no data for this call.
                Dictionary<string, SqlDurationCount> sqlQueue = Reset(0);
                List<SqlDurationCount> longSqlList = new List<SqlDurationCount>();

                if (sqlQueue != null)
                {
                    foreach (SqlDurationCount dur in sqlQueue.Values)
                    {

                        long totalDuration = dur.SqlDuration;
                        // Entries with a total of 0 ms appear in neither list.
                        if (totalDuration != 0)
                        {
                            // Top 10 queries by total duration
                            int nInsertBefore = -1;
                            // The loop ends on the lowest index whose total is less than or equal
                            // to the new one, which keeps the list descending. For example, totals
                            // 90, 50, 20 with a new 60 give index 1 and the order 90, 60, 50, 20.
                            for (int j = topList.Count - 1; j >= 0; j--)
                            {
                                if (totalDuration >= topList[j].SqlDuration)
                                {
                                    nInsertBefore = j;
                                }
                            }

                            if (nInsertBefore == -1)
                            {
                                topList.Add(dur);
                            }
                            else
                            {
                                topList.Insert(nInsertBefore, dur);
                            }

                            // Top LONG_SQL_LIST_SIZE longest queries
                            int nInsertBefore1 = -1;
                            for (int j = longSqlList.Count - 1; j >= 0; j--)
                            {
                                if (dur.MaxDuration >= longSqlList[j].MaxDuration)
                                {
                                    nInsertBefore1 = j;
                                }
                            }

                            // While fewer than 5 entries are held, every entry goes in. Once full,
                            // an entry goes in only if it beats an existing one, and the sixth
                            // (smallest) is dropped; for example, with maxima 50, 40, 30, 20, 10,
                            // a new 35 gives 50, 40, 35, 30, 20.
                            if (longSqlList.Count < LONG_SQL_LIST_SIZE)
                            {
                                if (nInsertBefore1 == -1)
                                {
                                    longSqlList.Add(dur);
                                }
                                else
                                {
                                    longSqlList.Insert(nInsertBefore1, dur);
                                }
                            }
                            else
                            {
                                if (nInsertBefore1 > -1)
                                {
                                    longSqlList.Insert(nInsertBefore1, dur);
                                    // Remove last element
                                    longSqlList.RemoveAt(LONG_SQL_LIST_SIZE);
                                }
                            }
                        }
                    }
                }

                // The top list grows unbounded while it is built and is cut to its first 10
                // entries here.
                if (topList.Count > 10)
                {
                    topList = topList.GetRange(0, 10);
                }
                if (longSqlList.Count > 0)
                {
                    // longSqlArray stays null when there were no non-zero entries; FlushSql and
                    // PrintSql check for that.
                    longSqlArray = longSqlList.ToArray();
                }
            }
            catch (ApplicationException exc)
            {
                // No exception shall be thrown from these functions
                PerfLibErrorCache.AddException(exc);
            }
            catch (Exception exc)
            {
                PerfLibErrorCache.AddException(exc);
            }
        }

        private static Dictionary<string, SqlDurationCount> Reset(long flushExpensiveSqlCacheSec)
        {
            Dictionary<string, SqlDurationCount> ret = null;
            try
            {
                // The elapsed time is read before the lock, so waiting for the lock does not
                // change the decision.
                bool flush = (DateTime.Now - mExpensiveSqlFlushed).TotalSeconds > flushExpensiveSqlCacheSec;
                mLock.AcquireWriterLock(5000);
                try
                {
                    if (flush)
                    {
                        ret = mSqlCache;
                        // Callers own the returned dictionary; new AddSql calls fill the fresh
                        // one.
                        mSqlCache = new Dictionary<string, SqlDurationCount>();
                    }
                }
                finally
                {
                    mLock.ReleaseWriterLock();
                }
            }
            catch (Exception)
            {
                // If timeout happens just ignore it
            }
            // The interval restarts even when no swap happened or the lock timed out.
            mStartTime = DateTime.Now;
            return ret;
        }
    }
    #endregion
}
