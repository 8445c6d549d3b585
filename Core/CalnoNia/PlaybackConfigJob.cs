namespace CalnoNia
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading;
    using System.Configuration;
    using System.Data;
    using SimphonyUtilities.Settings;
    using GalbeRia.JobScheduler;
    using RENRILIO.Data.Sql;

    /*****************************************************************************
     *  PlaybackConfigJob
     *
     *  Provides a single cache for playback configuration information and provides 
     *  synchronized read/write access to the cache.  The class is designed to only
     *  provide a single instance of the cache, and the cache will be periodically 
     *  refreshed as long as the module containing this capability is loaded.
     *****************************************************************************/
    public class PlaybackConfigJob : Job, IPlaybackConfigCache
    {
        // The PLAYBACK_WS entry must remain valid in the database for the PlaybackWS handler the equivalent amount of
        // time of one handler polling cycle (how often the handler expects to send valid messages).
        private const int PLAYBACK_SESSION_EXPIRATION_TIME = 2;  // In minutes

        // For methods that attempt to obtain a reader lock, this is the amount of time that a method will wait
        // for the lock before failing.  The assumption is that callers of these methods want the information 
        // these methods return and will make further decisions based upon whether or not that information is
        // available.  The only method that updates the internal data structure of this class is the Run method, 
        // which is only called from the shared invocation job. 
        private const int CACHE_READ_TIMEOUT = 1000;  // In milliseconds

        // This is a relatively lengthy amount of time to wait for a writer lock (i.e. when data is updated),
        // but if an update cannot be completed quickly a number of listeners may need to block waiting for
        // configuration information, assuming that failure to get a reader lock prohibits their operation.
        // Making this lengthy is done with the belief that if up-to-date information cannot be retrieved quickly,
        // the workstation will not be able to go online and the logic to wait for up to 10 seconds hopefully
        // won't be too detrimental for KDS operation.
        private const int CACHE_WRITE_TIMEOUT = 10000;  // In milliseconds

        /// <summary>
        /// Read as seconds from the PlaybackControlRefreshInterval app setting. This default
        /// applies when the setting is missing, empty or not an integer.
        /// </summary>
        private const int DEFAULT_REFRESH_RATE = 30;       // seconds
        /// <summary>
        /// Floor for the refresh recurrence, in milliseconds. Shorter configured intervals are
        /// raised to this value.
        /// </summary>
        private const int MIN_REFRESH_RATE = 30000;       // 30 seconds
        /// <summary>
        /// The first refresh is queued with no delay, so the cache is filled as soon as the first
        /// Init creates the job.
        /// </summary>
        private const int INITIAL_RUN_WAIT_TIME = 0;      // In milliseconds.

        // instance members
        private JobQueueItem mJobItem;                     // the queued refresh job
        private DatabaseSettings mDbSettings;              // database connection settings
        /// <summary>
        /// Zero means the last refresh found no enterprise PLAYBACK_CONFIG row. Readers then skip
        /// enterprise settings, and GetEnterpriseConfig returns false.
        /// </summary>
        private long mEntHierStrucId;                      // enterprise hierarchy structure id (0 if not configured)

        /// <summary>
        /// Guards the three cache fields below and mEntHierStrucId. Only
        /// UpdatePlaybackConfigurationCache takes the writer lock, and it replaces each collection
        /// with a freshly built one instead of editing it in place.
        /// </summary>
        private ReaderWriterLock mLock = new ReaderWriterLock();
        private PlaybackCfg mEntConfig = new PlaybackCfg();
        private Dictionary<long, PlaybackCfg> mPropertyConfigs = new Dictionary<long, PlaybackCfg>();
        /// <summary>
        /// Keys are packed client ids: a workstation id is used as is, and a KDS service id is
        /// shifted left 32 bits. Values are property hierarchy structure ids.
        /// </summary>
        private Dictionary<long, long> mClientIdToPropHierStruc = new Dictionary<long, long>();

        // static members
        public static IPlaybackConfigCache gCache = null;
        /// <summary>
        /// gSyncRoot guards only the counter. Creating and tearing down gCache happen after the
        /// lock is released.
        /// </summary>
        private static object gSyncRoot = new object();  // sync root object for our reference counted Init/DeInit
        private static int gRefCount = 0;       	// reference count for our singleton management

        /*****************************************************************************
         * PlaybackConfigJob.Init
         * Initializes the playback configuration cache, which will be auto-refreshed
         * as a shared job if necessary.  If this is the first call to Init, the cache will
         * be created.  Otherwise, the reference count to the cache is incremented.
         *
         *  params:   DatabaseSettings   dbSettings    Database settings
         *****************************************************************************/
        public static void Init(DatabaseSettings dbSettings)
        {
            int nRefCount;

            // lock the gRefCount counter across threads
            lock (gSyncRoot)
            {
                // Post-increment captures the count before the increment, so only the caller that
                // moves it from 0 to 1 creates the cache.
                nRefCount = gRefCount++;
            }

            if (nRefCount == 0)
            {
                gCache = new PlaybackConfigJob(dbSettings);
            }
        }


        /*****************************************************************************
         * PlaybackConfigJob.DeInit
         * De-initializes the playback configuration cache.  When this method is called, 
         * the internal reference counter is decremented.  This method ignores extra 
         * calls (i.e. calls in which the counter equals 0).  If the counter is 
         * decremented to 0 after the method call, the cache will be cleaned up and the 
         * refresh job, if running, will be terminated.
         *****************************************************************************/
        public static void DeInit()
        {
            // Starts at 1 so that a call made while the count is already 0 skips the teardown
            // below.
            int nRefCount = 1;

            // lock the gRefCount counter across threads
            lock (gSyncRoot)
            {
                if (gRefCount > 0)
                {
                    nRefCount = --gRefCount;
                }
            }

            // Only the caller that brings the count to exactly 0 stops the job and drops the
            // cache.
            if (nRefCount == 0)
            {
                // Stop the job that refreshes the cache
                ((PlaybackConfigJob)gCache).Stop();

                // Do the following in case the caller neglected to check for valid
                // cache references before calling methods that involve the cache.
                gCache = null;
            }
        }

        /*****************************************************************************
         * PlaybackConfigJob.GetConfig
         * Indicates whether or not a workstation is configured to operate offline or
         * not.  A potentially offline configuration is one that indicates that either
         * all workstations are configured as offline (i.e. at the enterprise level) 
         * or that just the workstation is.
         *
         * params:   bool   fKDS     true, if checking if a KDS is to work offline
         *           int    nClientID    the workstation or kds id the check is for
         *           bool   fOffline     returns true if the entity is to built offline
         *                               if false, this indicates either offline is configured
         *                               off or the cache was unavailable to be read, the
         *                               caller will have to handle it.
         *           bool   fReplaySuspended returns whether [Prevent Offline Replay] is enabled.
         *                               If false is returned with 
         *                               fOffline, invalid data was returned.  This can happen 
         *                               if this method was unable to get a lock or find the 
         *                               entity in the cache.
         *****************************************************************************/
        public static void GetConfig(bool fKDS, int nClientID, out bool fOffline, out bool fReplaySuspended)
        {
            // Both outputs default to false, which callers read as "not forced offline, replay
            // allowed". Callers also get this result when no cache exists or a lookup fails.
            // GetConfigInternal only ORs into these values, so they must start false.
            fOffline = fReplaySuspended = false;

            if (gCache == null)
            {
                return;
            }

            ((PlaybackConfigJob)gCache).GetConfigInternal(fKDS, nClientID, ref fOffline, ref fReplaySuspended);
        }

        /*****************************************************************************
         * PlaybackConfigJob Constructor
         * Initializes the playback cache refresh job in the JobScheduler.  The first
         * job will be run after a certain amount of time has expired.  The periodicity
         * of refreshing the cache is determined by a configuration element.
         *
         * params:   DatabaseSettings  dbSettings     The database connection to use
         *****************************************************************************/
        private PlaybackConfigJob(DatabaseSettings dbSettings) : base(null)
        {
            // Use the refresh rate to determine how often the cache should be refreshed
            int nRefreshRate = DEFAULT_REFRESH_RATE;
            string sRefreshRate = System.Configuration.ConfigurationManager.AppSettings["PlaybackControlRefreshInterval"];

            if (!String.IsNullOrEmpty(sRefreshRate))
            {
                // TryParse sets the out value to 0 on failure, so the default has to be restored
                // explicitly.
                if (!Int32.TryParse(sRefreshRate, out nRefreshRate))
                {
                    nRefreshRate = DEFAULT_REFRESH_RATE;
                }
            }

            mDbSettings = dbSettings;
            mFirstTimeMs = INITIAL_RUN_WAIT_TIME;
            // CACHE_READ_TIMEOUT is 1000, so the product turns seconds into milliseconds. For
            // example, a setting of 45 gives 45000 ms, while 10, 0 or a negative value all give
            // the 30000 ms floor.
            mRecurrTimeMs = ((nRefreshRate * CACHE_READ_TIMEOUT) < MIN_REFRESH_RATE) ? MIN_REFRESH_RATE : (nRefreshRate * CACHE_READ_TIMEOUT);

            LogUtils.LogAlways(String.Format("Playback Control State Update Job: First execution is in {0} milliseconds.  Job recurrence is {1} milliseconds.", mFirstTimeMs, mRecurrTimeMs));

            // The processor is started before the job is queued. The returned item is kept so that
            // Stop can cancel it.
            JobProcessor.Start();
            mJobItem = JobProcessor.QueueJob(this);
        }


        /*****************************************************************************
         * PlaybackConfigJob.Stop
         * Stops the job that refreshes the playback configuration cache, cancelling
         * the next invocation before it runs if possible.
         *****************************************************************************/
        void Stop()
        {
            if (mJobItem != null)
            {
                JobProcessor.CancelJob(mJobItem);
                // Clearing the item makes a second Stop call a no-op.
                mJobItem = null;
                // Balances the Start in the constructor, so the dispatcher thread can end.
                JobProcessor.Stop();
            }
        }

        /*****************************************************************************
         * PlaybackConfigJob.Run
         * This method is called to indicate the cache should be updated with any
         * available playback configuration information.
         * 
         * Invokes the shared method to update the playback configuration cache.
         *****************************************************************************/
        public override void Run()
        {
            // The job itself serves as the monitor. A refresh that fires while the previous one is
            // still running is skipped, not queued, and the skip is only logged.
            if (Monitor.TryEnter(this))
            {
                try
                {
                    UpdatePlaybackControlState();
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
            else
            {
                LogUtils.LogAlways("Failed to run Playback Control State Update Job.  Job is already running.");
            }
        }

        /*****************************************************************************
         * PlaybackConfigJob.GetWsPropHierStrucId
         * 
         * This method gets the property hierarchy structure id associated with the given 
         * workstation id, if workstation playback is configured at the property level.
         *
         * params: int      wkstationId     The workstation id
         *         long    [out]hierStrucId The hierarchy structure ID
         *
         * returns: bool    True if the hierarchy ID was found for the workstation 
         *                  id, false otherwise.
         *****************************************************************************/
        public bool GetWsPropHierStrucId(int wsId, out long hierStrucId)
        {
            // Passing 0 as the KDS id makes the lookup key the workstation id alone.
            return GetClientPropHierStrucId(wsId, 0, out hierStrucId);
        }

        /*****************************************************************************
         * PlaybackConfigJob.GetKdsPropHierStrucId
         * 
         * This method gets the property hierarchy structure id associated with the given 
         * KDS id, if KDS playback is configured at the property level.
         *
         * params: int      kdsId           The KDS id 
         *         long    [out]hierStrucId The hierarchy structure ID
         *
         * returns: bool    True if the hierarchy ID was found for the KDS id, false 
         *                  otherwise.
         *****************************************************************************/
        public bool GetKdsPropHierStrucId(int kdsId, out long hierStrucId)
        {
            // Passing 0 as the workstation id makes the lookup key kdsId << 32.
            return GetClientPropHierStrucId(0, kdsId, out hierStrucId);
        }

        /*****************************************************************************
         * PlaybackConfigJob.GetEnterpriseConfig
         * 
         * This method retrieves the playback configuration for the enterprise.
         * 
         * params: PlaybackCfg[out]  config  The playback configuration associated with 
         *                                   the enterprise.
         * 
         * returns: bool    True if we were able to obtain the config, false otherwise.
         *****************************************************************************/
        public bool GetEnterpriseConfig(out PlaybackCfg config)
        {
            bool fSuccess = false;
            // Whenever false is returned, callers still get a default config rather than an
            // unassigned one.
            config = new PlaybackCfg();

            try
            {
                // AcquireReaderLock throws on timeout. The catch below turns that into a logged
                // false result.
                this.mLock.AcquireReaderLock(CACHE_READ_TIMEOUT);

                // A zero id means the enterprise row was absent at the last refresh, so there is
                // no enterprise config to report.
                if (this.mEntHierStrucId != 0)
                {
                    fSuccess = true;
                    config = this.mEntConfig;
                }
                    
            }
            catch (Exception ex)
            {
                LogException(ex, "Reading enterprise playback configuration settings.");
            }
            finally
            {
                // ReleaseReaderLock throws if the lock is not held, which is the case after a
                // timed-out acquire. This check keeps the finally block from throwing.
                if (this.mLock.IsReaderLockHeld)
                {
                    this.mLock.ReleaseReaderLock();
                }
            }

            return fSuccess;
        }

        /*****************************************************************************
         * PlaybackConfigJob.GetPropertyConfig
         * 
         * This method retrieves the playback configuration for a property level 
         * hierarchy structure.
         * 
         * params: long              hierStrucId {in]  The hierarchy structure for the 
         *                                             property
         *         PlaybackCfg[out]  config            The playback configuration associated with 
         *                                             the hierarchy structure
         * 
         * returns: bool    True if we were able to obtain the config, false otherwise.
         *****************************************************************************/
        public bool GetPropertyConfig(long hierStrucId, out PlaybackCfg config)
        {
            bool fSuccess = false;
            config = new PlaybackCfg();

            try
            {
                this.mLock.AcquireReaderLock(CACHE_READ_TIMEOUT);

                // Property configs are keyed by hierarchy structure id. The enterprise row is
                // stored here too, under the enterprise id.
                if (this.mPropertyConfigs.ContainsKey(hierStrucId))
                {
                    fSuccess = true;
                    config = this.mPropertyConfigs[hierStrucId];
                }

            }
            catch (Exception ex)
            {
                LogException(ex, "Reading property playback configuration settings.");
            }
            finally
            {
                if (this.mLock.IsReaderLockHeld)
                {
                    this.mLock.ReleaseReaderLock();
                }
            }

            return fSuccess;
        }

        /*****************************************************************************
         * PlaybackConfigJob Private Methods
         *****************************************************************************/
        private void UpdatePlaybackControlState()
        {
            // Get playback configuration details from the database and cache the 
            // information as needed.
            try
            {
                using (DatabaseConnection conn = new DatabaseConnection(mDbSettings))
                {
                    // Order matters here. Scheduled options are reset before the cache is rebuilt,
                    // so a schedule that has just expired is already cleared in the data that
                    // UpdatePlaybackConfigurationCache reads.
                    ClearPlaybackOptions(conn);
                    // This step has no catch of its own. If it throws, the outer catch logs the
                    // error, the cache refresh below is skipped for this cycle, and the previous
                    // cache stays in place.
                    ClearExpiredPlaybackSessions(conn);
                    UpdatePlaybackConfigurationCache(conn);
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "Updating Playback Control State");
            }

            return;
        }

        /*****************************************************************************
         * ClearPlaybackOptions
         * Once a scheduled playback configuration start time has passed, the control
         * and its associated system column need to be cleared.  This method exists to
         * perform that activity on a periodic basis.
         *
         * params:   DatabaseConnection:    conn   An open connection to the database
         *****************************************************************************/
        private void ClearPlaybackOptions(DatabaseConnection conn)
        {
            // Reset the options of all properties and the enterprise whose scheduled start time has passed
            try
            {
                // Local time is used, so ScheduledStartTime values are compared as local times.
                // Rows whose ScheduledStartTime is NULL never match the condition.
                DateTime dtNow = DateTime.Now;

                // ScheduledStartTime is set to NULL in the same statement, so each scheduled row
                // is reset once rather than on every cycle.
                string cmdTxt = "UPDATE PLAYBACK_CONFIG SET ForceOffline = 0, PreventOfflineReplay = 0, ScheduledStartTime = NULL"
                              + " WHERE ScheduledStartTime <= @limit";

                using (IDbCommand cmd = DbUtils.CreateCommandWithParam(conn, cmdTxt))
                {
                    DbParams pr = new DbParams(conn.DataBaseSource);

                    pr.AddAndSet(cmd, "limit", DbType.DateTime, dtNow);
                    int nCount = cmd.ExecuteNonQuery();

                    if (nCount > 0)
                    {
                        // The count covers property rows and the enterprise row together.
                        LogUtils.LogAlways(String.Format("{0} properties and/or enterprise have been updated to allow workstations to enter ONLINE mode and to replay transactions.", nCount));
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "Modification of enterprise and property configuration to enable ONLINE mode and transaction replay for workstations.");
            }

            return;
        }

        /*****************************************************************************
         * ClearExpiredPlaybackSessions
         * Once a PlaybackWS handler has been forcibly stopped (i.e. the machine crashed), 
         * orphaned PLAYBACK_WS entries will remain and be considered permanently active.
         * To counter that, this method exists to remove stale sessions.
         *
         * params:   DatabaseConnection:    conn   An open connection to the database
         *****************************************************************************/
        private void ClearExpiredPlaybackSessions(DatabaseConnection conn)
        {
            // UTC minus two minutes, so LastPlaybackTime is compared as a UTC value. For example,
            // at 12:00:00 UTC every session last seen before 11:58:00 is deleted.
            DateTime dtNow = DateTime.UtcNow.AddMinutes(PLAYBACK_SESSION_EXPIRATION_TIME * -1);

            string cmdTxt = "DELETE FROM PLAYBACK_WS"
                          + " WHERE LastPlaybackTime < @limit";

            using (IDbCommand cmd = DbUtils.CreateCommandWithParam(conn, cmdTxt))
            {
                DbParams pr = new DbParams(conn.DataBaseSource);

                pr.AddAndSet(cmd, "limit", DbType.DateTime, dtNow);
                int nCount = cmd.ExecuteNonQuery();

                if (nCount > 0)
                {
                    LogUtils.LogAlways(String.Format("[Playback Control Update Job]: {0} expired workstation replay sessions purged.", nCount));
                }
            }

            return;
        }

        /*****************************************************************************
         * GetClientPropertyHierInfo
         * This method queries the database to determine the property hierarchy for 
         * all workstations and KDS.  Based upon the client id, the method returns 
         * the hierarchy structure id of its property.
         * 
         * The Workstation and KDS tables are queried and combined with a union so that 
         * the code can create a dictionary of client ids to hierarchy structure ids.
         * This allows other methods to quickly update and access the information.
         * 
         * workstation id == [ wksid ]
         * kds id == [ hierlevel | kdsid ]
         *
         * params:  DatabaseConnection: conn    The open database connection to query 
         *                                      the database with.
         *
         * returns: Dictionary(long, long)      The dictionary of client ids to 
         *                                      hierarchy structure ids
         *****************************************************************************/
        private Dictionary<long, long> GetClientPropertyHierInfo(DatabaseConnection conn)
        {
            try
            {
                Dictionary<long, long> clientHierDict = new Dictionary<long, long>();

                // We need to create the query string for the cached dictionary of 
                // client ids to hierarchy structure ids.
                SqlSelect sqlClientHierQuery = new SqlSelect(conn);

                // UNION removes duplicate rows. Workstation rows carry 0 in the second column and
                // KDS rows carry 0 in the first, so each row fills only one half of the packed
                // key. KDS rows without a ServiceID are left out.
                sqlClientHierQuery.CommandText = "SELECT WorkstationID, 0, HierStrucID FROM WORKSTATION UNION"
                                               + " SELECT 0, ServiceID, HierStrucID FROM KDS_CONTROLLER"
                                               + " WHERE ServiceID IS NOT NULL";

                using (IDataReader reader = sqlClientHierQuery.Execute())
                {
                    while (reader.Read())
                    {
                        // Packs the KDS service id into the high 32 bits and the workstation id
                        // into the low 32 bits. For example, KDS service 5 becomes 21474836480 (5
                        // << 32) while workstation 5 stays 5, so the two keys never collide.
                        long clientId = (DbUtils.GetInt64(reader, 1) << 32) + DbUtils.GetInt32(reader, 0);

                        // If one client maps to several hierarchy ids, the first row returned
                        // wins.
                        if (!clientHierDict.ContainsKey(clientId))
                        {
                            clientHierDict.Add(clientId, DbUtils.GetInt64(reader, 2));
                        }
                    }
                }

                return clientHierDict;
            }
            catch (Exception ex)
            {
                LogException(ex, "Reading Client Hierarchy Information");
            }

            // Null is returned on any failure. The caller then keeps its previous client map.
            return null;
        }

        /*****************************************************************************
         * PlaybackConfigJob.UpdatePlaybackConfigurationCache
         * Gets details on all playback configuration for the enterprise and for all
         * configured properties.  The configuration cache is updated with the results
         * obtained during the process, replacing existing information in the 
         * configuration cache.
         *****************************************************************************/
        private void UpdatePlaybackConfigurationCache(DatabaseConnection conn)
        {
            PlaybackCfg entCfg = new PlaybackCfg();
            Dictionary<long, PlaybackCfg> propCfg = new Dictionary<long, PlaybackCfg>();
            Dictionary<long, long> clientHierInfo;
            bool fEntConfigFound = false;
            long entHierStrucId;

            try
            {
                // We need the enterprise hierarchy structure ID from the database if we
                // don't already have it.  It will help us differentiate enterprise level
                // configuration from property level configuration.
                entHierStrucId = mEntHierStrucId;

                // The enterprise id is looked up only when it is not already known. It stays
                // cached across refreshes until a refresh finds no enterprise row and resets it to
                // 0.
                if (entHierStrucId == 0)
                {
                    entHierStrucId = CRvcHierarchy.GetEnterpriseHierStrucID(conn);
                }
            
                string entryCmd = "SELECT pc.HierStrucID, pc.MaxWsPlaybackCount, pc.ForceOffline, pc.PreventOfflineReplay"
                                + " FROM PLAYBACK_CONFIG pc";

                // All database reads finish before the writer lock is taken. Readers are therefore
                // blocked only during the reference swaps, not during the queries.
                using (IDbCommand cmd = DbUtils.CreateCommandWithParam(conn, entryCmd))
                {
                    // Get details on all properties and the enterprise
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        
                        while (reader.Read())
                        {
                            PlaybackCfg cfg = new PlaybackCfg();
                            long hierStruc = DbUtils.GetInt64(reader, 0);

                            cfg.MaxWsPlayback = DbUtils.GetInt32(reader, 1);
                            cfg.ForceOffline = DbUtils.GetBoolean(reader, 2);
                            cfg.PreventOfflineReplay = DbUtils.GetBoolean(reader, 3);

                            // There is no else branch, so the enterprise row is also added to
                            // propCfg below.
                            if (hierStruc == entHierStrucId) 
                            {
                                // This is configuration at the enterprise level, so set it aside
                                fEntConfigFound = true;
                                entCfg = cfg;
                            }

                            // When a HierStrucID repeats, propCfg keeps the first row, while
                            // entCfg ends up holding the last matching enterprise row.
                            if (!propCfg.ContainsKey(hierStruc))
                            {
                                propCfg.Add(hierStruc, cfg);
                            }
                        }
                    }
                }

                // Get the client hierarchy information
                clientHierInfo = GetClientPropertyHierInfo(conn);

                // Lock the cache before we insert our most recently acquired states
                // to ensure all valid elements of the cache are updated.
                this.mLock.AcquireWriterLock(CACHE_WRITE_TIMEOUT);
                
                // Check to see if we found the enterprise hierarchy structure ID
                if (fEntConfigFound)
                {
                    // If we had to obtain entHierStrucId, set the data in the cache.
                    this.mEntHierStrucId = entHierStrucId;
                    // The id found during this refresh is committed together with its config, so
                    // the two always describe the same row.
                    this.mEntConfig = entCfg;
                }
                else
                {
                    // Without an enterprise row the id drops to 0. Readers then ignore enterprise
                    // settings, and the id is looked up again on the next cycle.
                    this.mEntHierStrucId = 0;
                    this.mEntConfig = new PlaybackCfg();
                }

                // The new collections replace the old references outright, so readers never see a
                // partly built map.
                this.mPropertyConfigs = propCfg;
                if (clientHierInfo != null)
                    this.mClientIdToPropHierStruc = clientHierInfo;
            }
            catch (Exception ex)
            {
                // If an exception is thrown before the swap, including a writer-lock timeout after
                // 10 seconds, it is logged and the previous cache contents stay in place.
                LogException(ex, "Reading and updating playback configuration cache");
            }
            finally
            {
                // This check stops a timed-out AcquireWriterLock from leading to the release of a
                // lock that is not held.
                if (this.mLock.IsWriterLockHeld)
                {
                    this.mLock.ReleaseLock();
                }
            }

            return;
        }

        /*****************************************************************************
         * PlaybackConfigJob.GetClientPropHierStrucId
         * 
         * This method gets the property hierarchy structure id associated with the given 
         * client id, if playback is configured at the property level.
         *
         * params: int      wkstationId     The client id of the workstation.  Set to 0
         *                                  if checking the validity of a KDS client.
         *
         *         int      kdsId           The client id to check for validity.  Set to 0 if
         *                                  checking a workstation client.
         *                                  NOTE:  Either wkstationId or kdsId must be 0, but
         *                                         both cannot be 0.        
         *
         *         long    [out]hierStrucId The hierarchy structure ID.
         *
         * returns: bool    True if the hierarchy ID was found for the given client id, 
         *                  false otherwise.
         *****************************************************************************/
        private bool GetClientPropHierStrucId(int wsId, int kdsId, out long hierStrucId)
        {
            bool fSuccess = false;
            hierStrucId = 0;

            try
            {
                // Same packing as in GetClientPropertyHierInfo. Exactly one of wsId and kdsId is
                // expected to be nonzero; if both are 0, the key is 0.
                long clientId = (((long)kdsId) << 32) + wsId;

                this.mLock.AcquireReaderLock(CACHE_READ_TIMEOUT);

                if (this.mClientIdToPropHierStruc.ContainsKey(clientId))
                {
                    hierStrucId = this.mClientIdToPropHierStruc[clientId];
                    fSuccess = true;
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "Reading client's property hierarchy structure ID");
            }
            finally
            {
                if (this.mLock.IsReaderLockHeld)
                {
                    this.mLock.ReleaseReaderLock();
                }
            }

            return fSuccess;
        }

        /*****************************************************************************
         * PlaybackConfigJob.GetConfigInternal
         * Indicates whether or not a workstation is configured to operate offline or
         * not.  A potentially offline configuration is one that indicates that either
         * all workstations are configured as offline (i.e. at the enterprise level) 
         * or that just the workstation is.
         *
         * params:   bool   fKDS     true, if checking if a KDS is to work offline
         *           int    nClientID    the workstation or kds id the check is for
         *           bool   fOffline     returns true if the entity is to built offline
         *                               if false, this indicates either offline is configured
         *                               off or the cache was unavailable to be read, the
         *                               caller will have to handle it.
         *           bool   fReplaySuspended returns whether [Prevent Offline Replay] is enabled.
         *                               Callers are expected to set this variable to false before
         *                               calling this method.  If false is returned with 
         *                               fOffline, invalid data was returned.  This can happen 
         *                               if this method was unable to get a lock or find the 
         *                               entity in the cache.
         *****************************************************************************/
        private void GetConfigInternal(bool fKDS, int nClientID, ref bool fOffline, ref bool fReplaySuspended)
        {
            try
            {
                // If this times out, the exception is logged below and the results keep the values
                // the caller passed in.
                this.mLock.AcquireReaderLock(CACHE_READ_TIMEOUT);

                // First, check the enterprise level settings to see if playback
                // is fully enabled.
                if (this.mEntHierStrucId != 0)
                {
                    // Enterprise flags seed the result and property flags are ORed in afterwards.
                    // A property can therefore add restrictions but never lift an enterprise one.
                    fOffline = this.mEntConfig.ForceOffline;
                    fReplaySuspended = this.mEntConfig.PreventOfflineReplay;

                    // If both are enabled (true), the property level settings
                    // cannot change the result, so there is nothing to check.
                    if (fOffline && fReplaySuspended)
                    {
                        // Returning inside try still runs finally, so the reader lock is released.
                        return;
                    }
                }

                // Form the appropriate key, if the entity is a kds, workstations
                // have their client id formed differently.
                long lKey;
                if (fKDS)
                {
                    // Must match the packing in GetClientPropertyHierInfo: KDS ids live in the
                    // high 32 bits and workstation ids in the low 32 bits.
                    lKey = ((long)nClientID) << 32;
                }
                else
                {
                    lKey = nClientID;
                }

                // If the client is not in the cache, we really have no data to look up to 
                // exclude false positives.
                if (!(this.mClientIdToPropHierStruc.ContainsKey(lKey)))
                {
                    // An unknown client keeps only the enterprise values.
                    return;
                }

                // Obtain the property hierarchy structure from the client list of properties
                long lHierStruc = this.mClientIdToPropHierStruc[lKey];

                // only attempt to obtain the configuration setting if we have the hierarchy structure id  
                // cached               
                if (!(this.mPropertyConfigs.ContainsKey(lHierStruc)))
                {
                    // A property without a PLAYBACK_CONFIG row also keeps only the enterprise
                    // values.
                    return;
                }

                // Determine whether or not the workstation is to be OFFLINE.
                fOffline = fOffline || this.mPropertyConfigs[lHierStruc].ForceOffline;

                // Determine whether or not replay is suspended.
                fReplaySuspended = fReplaySuspended || this.mPropertyConfigs[lHierStruc].PreventOfflineReplay;
            }
            catch (Exception ex)
            {
                LogException(ex, "Determining offline status.");
            }
            finally
            {
                if (this.mLock.IsReaderLockHeld)
                {
                    this.mLock.ReleaseReaderLock();
                }
            }
        }

        /*****************************************************************************
         * LogException
         * Creates an event log entry for the caught exception helping to provide some
         * context for the problem.  Exceptions encountered are  intended to be reported 
         * to aid the calling method, but be handled at the point of catch and are 
         * therefore not rethrown.
         * 
         * params:   Exception   ex    The exception to log
         * params:   String      op    The operation being conducted when the exception was caught.
         *****************************************************************************/
        void LogException(Exception ex, string operation)
        {
            // Every failure path in this class ends here, so logging must not throw back into the
            // job. Any exception raised while building or writing the message is discarded.
            try
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendFormat("[Playback Control Update Job]: Exception caught during [{0}]", operation);
                sb.AppendLine();
                sb.AppendLine(String.Format("Exception Message: {0}", ex.Message));
                sb.AppendLine(String.Format("Exception Stack Trace: {0}", ex.StackTrace));
                sb.AppendLine(String.Format("Exception Source: {0}", ex.Source));

                LogUtils.LogAlways(sb.ToString());       // LogAlways to be consistent with JobScheduler logging
            }
            catch (Exception)
            {
                // don't care...catch here to avoid shutting down the shared job if for some reason we 
                // cannot log our internal error.
            }
        }
    }    
}
