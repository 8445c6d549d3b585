/*
 * Stores and reads performance-library settings for one application on one server in database
 * tables, implementing IPerfLibConfigHelper. RegisterApplication must run first: it finds or
 * creates the application, server and per-server configuration rows, records their ids in
 * mAppConfig and then calls RefreshConfig. RefreshConfig reloads the frequencies, flags, filters
 * and enabled counter codes into a fresh AppConfig that replaces mAppConfig. The property getters
 * and IsPerformanceCounterEnabled read from that shared object. RegisterPerformanceCounter uses
 * the stored application id and a lazily filled code-to-id cache to return or create counter type
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using CalnoNia;
using RENRILIO.Data.Sql;
using SimphonyUtilities.Settings;

namespace Elmetor.PerformanceLibrary.Simphony
{
    /// <summary>
    /// SimphonyPerfLibConfigHelper
    /// Class that helps using perf library in Simphony sub-systems.
    /// </summary>
    public class SimphonyPerfLibConfigHelper : IPerfLibConfigHelper
    {
        /// <summary>
        /// Written as 1 or 0 straight into the SQL text of the config and counter-type inserts, so
        /// new rows start with every flag off while this stays false.
        /// </summary>
        private const bool ENABLE_PERF_BY_DEFAULT = false;
        /// <summary>
        /// Connection settings; each public method opens its own DatabaseConnection from these
        /// rather than holding one open.
        /// </summary>
        private DatabaseSettings mDbSettings;
        /// <summary>
        /// Current settings snapshot; its ids are set by RegisterApplication and the whole object
        /// is replaced by each RefreshConfig.
        /// </summary>
        private AppConfig mAppConfig;
        /// <summary>
        /// Maps counter code to PERF_COUNTER_TYPES ID for the registered application; stays null
        /// until the first RegisterPerformanceCounter call loads it.
        /// </summary>
        private Dictionary<string, int> mRegisteredCountersList;

        public SimphonyPerfLibConfigHelper(DatabaseSettings dbSettings)
        {
            mDbSettings = dbSettings;
        }

        /// <summary>
        /// Finds or creates, in this order, the application row by code, the server row by name and
        /// the config row for that pair, all on one connection, then loads the settings. Returns
        /// true on success. Any exception is printed through PerfLibErrorCache and false is
        /// returned; appID and serverID then hold whatever was resolved before the failure.
        /// </summary>
        public bool RegisterApplication(string appCode, string appDesc, string serverName, out int appID, out int serverID)
        {
            appID = serverID = 0;

            DbParams lDbParam = new DbParams(mDbSettings.mDatabaseType);

            try
            {
                using (DatabaseConnection dbConn = new DatabaseConnection(mDbSettings))
                {
                    string query = "SELECT ID FROM PERF_APPLICATIONS WHERE AppCode = @appcode";

                    using (IDbCommand sqlCmd = DbUtils.CreateCommandWithParam(dbConn, query))
                    {
                        lDbParam.AddAndSet(sqlCmd, "appcode", DbType.AnsiString, appCode);
                        // ExecuteScalar gives null when no row matches and Convert.ToInt32 turns
                        // null into 0, which is the not-found signal tested next.
                        appID = Convert.ToInt32(sqlCmd.ExecuteScalar());
                    }

                    if (appID == 0)
                    {
                        query = "INSERT INTO PERF_APPLICATIONS(AppCode, AppDesc) VALUES(@appcode, @appdesc)";

                        using (IDbCommand sqlCmd = DbUtils.CreateCommandWithParam(dbConn, query))
                        {
                            lDbParam.AddAndSet(sqlCmd, "appcode", DbType.AnsiString, appCode);
                            lDbParam.AddAndSet(sqlCmd, "appdesc", DbType.String, appDesc);
                            // RunCommandWithIdentity runs the insert and returns the identity
                            // generated for PERF_APPLICATIONS, which becomes the new appID.
                            appID = (int)DbUtils.RunCommandWithIdentity(sqlCmd, dbConn, null, "PERF_APPLICATIONS");
                        }
                    }

                    query = "SELECT ID FROM PERF_SERVERS WHERE ServerName = @servername";

                    using (IDbCommand sqlCmd = DbUtils.CreateCommandWithParam(dbConn, query))
                    {
                        lDbParam.AddAndSet(sqlCmd, "servername", DbType.String, serverName);
                        serverID = Convert.ToInt32(sqlCmd.ExecuteScalar());
                    }

                    if (serverID == 0)
                    {
                        query = "INSERT INTO PERF_SERVERS(ServerName) VALUES(@servername)";

                        using (IDbCommand sqlCmd = DbUtils.CreateCommandWithParam(dbConn, query))
                        {
                            lDbParam.AddAndSet(sqlCmd, "servername", DbType.String, serverName);
                            serverID = (int)DbUtils.RunCommandWithIdentity(sqlCmd, dbConn, null, "PERF_SERVERS");
                        }
                    }

                    bool recordExists = false;

                    //Check whether config for this client exists in PERF_SRV_APP_CFG table
                    query = "SELECT ServerID FROM PERF_SRV_APP_CFG WHERE ServerID = @ServerID AND AppID = @AppID";

                    using(IDbCommand sqlCmd = DbUtils.CreateCommandWithParam(dbConn, query))
                    {
                        lDbParam.AddAndSet(sqlCmd, "ServerID", DbType.Int32, serverID);
                        lDbParam.AddAndSet(sqlCmd, "AppID", DbType.Int32, appID);

                        // Only the existence of a matching row matters here, so the reader is read
                        // once and then closed.
                        using (IDataReader sqlReader = sqlCmd.ExecuteReader())
                        {
                            recordExists = sqlReader.Read();
                        }
                    }

                    if (recordExists == false)
                    {
                        // The default flag is formatted into the SQL text rather than bound as a
                        // parameter. With the default false, the four enable columns get 0, so
                        // collection stays off until the row is changed. The frequency and filter
                        // columns are not set by this insert.
                        query = 
                            String.Format(
                            @"INSERT INTO PERF_SRV_APP_CFG(ServerID,AppID, EnableSaveSql, EnablePrintSql, EnableSavePerfCnt, EnablePrintPerfCnt) 
                                VALUES(@ServerID,@AppID,{0},{0},{0},{0})",
                            ENABLE_PERF_BY_DEFAULT ? 1 : 0);


                        using (IDbCommand sqlCmd = DbUtils.CreateCommandWithParam(dbConn, query))
                        {
                            lDbParam.AddAndSet(sqlCmd, "ServerID", DbType.Int32, serverID);
                            lDbParam.AddAndSet(sqlCmd, "AppID", DbType.Int32, appID);
                            sqlCmd.ExecuteNonQuery();
                        }
                    }

                    // The ids must be stored before RefreshConfig, which queries with
                    // mAppConfig.ServerID and AppId. The counter list starts empty here.
                    mAppConfig.ServerID = serverID;
                    mAppConfig.AppId = appID;
                    mAppConfig.AppCode = appCode;
                    mAppConfig.AppDesc = appDesc;
                    mAppConfig.EnabledPerfCounters = new List<string>();

                    RefreshConfig();

                    return true;
                }
            }
            catch (Exception ex)
            {
                PerfLibErrorCache.PrintError("SimphonyPerfLibConfigHelper.RegisterApplication", ex);
            }

            return false; 
        }

        /// <summary>
        /// Rereads the config row for the stored server and application ids. If counter saving or
        /// printing is on, it also reads the codes of enabled counters, then swaps the new object
        /// into mAppConfig. Unlike RegisterApplication, exceptions are not caught here and reach
        /// the caller.
        /// </summary>
        public void RefreshConfig()
        {
            string query =
                @"SELECT CollectSqlFrq, CollectPerfCntFrq, EnableSaveSql, EnablePrintSql, EnableSavePerfCnt, EnablePrintPerfCnt, FilterSqlDuration, FilterSqlCount
                            FROM PERF_SRV_APP_CFG WHERE ServerID = @ServerID AND AppID = @AppID";

            AppConfig lNewConfig = new AppConfig();

            using (DatabaseConnection dbConn = new DatabaseConnection(mDbSettings))
            {
                DbParams lDbParam = new DbParams(dbConn.DataBaseSource);
                using (IDbCommand sqlCmd = DbUtils.CreateCommandWithParam(dbConn, query))
                {
                    lDbParam.AddAndSet(sqlCmd, "ServerID", DbType.Int32, mAppConfig.ServerID);
                    lDbParam.AddAndSet(sqlCmd, "AppID", DbType.Int32, mAppConfig.AppId);

                    using (IDataReader reader = sqlCmd.ExecuteReader())
                    {
                        // The ids are copied across only when a row is found; otherwise the new
                        // config keeps its constructed values.
                        if (reader.Read())
                        {
                            lNewConfig.ServerID = mAppConfig.ServerID;
                            lNewConfig.AppId = mAppConfig.AppId;
                            lNewConfig.AppCode = mAppConfig.AppCode;
                            lNewConfig.AppDesc = mAppConfig.AppDesc;

                            lNewConfig.CollectSqlFrq = DbUtils.GetInt32(reader, 0);
                            lNewConfig.CollectPerfCntFrq = DbUtils.GetInt32(reader, 1);
                            lNewConfig.EnableSaveSql = DbUtils.GetBoolean(reader, 2);
                            lNewConfig.EnablePrintSql = DbUtils.GetBoolean(reader, 3);
                            lNewConfig.EnableSavePerfCnt = DbUtils.GetBoolean(reader, 4);
                            lNewConfig.EnablePrintPerfCnt = DbUtils.GetBoolean(reader, 5);

                            lNewConfig.FilterSqlDuration = DbUtils.GetInt32(reader, 6);
                            lNewConfig.FilterSqlCount = DbUtils.GetInt32(reader, 7);
                        }
                    }
                }

                // A positive AppId here means the config row was read, so the counter list is only
                // loaded for a found configuration.
                if (lNewConfig.AppId > 0)
                {
                    // With both counter flags off the list is not queried, leaving
                    // EnabledPerfCounters as the new object holds it. IsPerformanceCounterEnabled
                    // then returns false if that is null.
                    if ((lNewConfig.EnablePrintPerfCnt || lNewConfig.EnableSavePerfCnt))
                    {
                        lNewConfig.EnabledPerfCounters = new List<string>();

                        query = "SELECT CntCode FROM PERF_COUNTER_TYPES WHERE\tAppID = @appID AND CntEnabled = 1";

                        lDbParam = new DbParams(dbConn.DataBaseSource);
                        using (IDbCommand sqlCmd = DbUtils.CreateCommandWithParam(dbConn, query))
                        {
                            lDbParam.AddAndSet(sqlCmd, "appID", DbType.Int32, mAppConfig.AppId);

                            using (IDataReader reader = sqlCmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    lNewConfig.EnabledPerfCounters.Add(DbUtils.GetString(reader, 0));
                                }
                            }
                        }
                    }
                }

                // The object is replaced as a whole rather than field by field, so nothing from
                // the previous config survives, including its counter list.
                mAppConfig = lNewConfig;

                // This has to be refreshed too, because it
                // is not known at application startup, whether the user
                // has disabled SQL collection or not
                SqlPerfStats.CollectData(IsCollectingSqlEnabled);
            }
        }

        /// <summary>
        ///  Reads the list of registered counter types from the database
        /// </summary>
        /// <param name="appID"></param>
        private void ReadRegisteredCounters(int appID)
        {
            // Rebuilt from scratch on each call; the indexer assignment means a code appearing
            // twice keeps the ID of the last row read.
            mRegisteredCountersList = new Dictionary<string, int>();

            DbParams lDbParam = new DbParams(mDbSettings.mDatabaseType);

            using (DatabaseConnection dbConn = new DatabaseConnection(mDbSettings))
            {
                string query = "SELECT CntCode, ID FROM PERF_COUNTER_TYPES WHERE AppID = @appID";

                using (IDbCommand sqlCmd = DbUtils.CreateCommandWithParam(dbConn, query))
                {
                    lDbParam.AddAndSet(sqlCmd, "appID", DbType.Int32, appID);

                    using (IDataReader reader = sqlCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            mRegisteredCountersList[DbUtils.GetString(reader, 0)] = DbUtils.GetInt32(reader, 1);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns the PERF_COUNTER_TYPES ID for counterCode under the registered application,
        /// creating the row when absent. Depends on RegisterApplication having set
        /// mAppConfig.AppId, since both the cache load and the lookup filter by it.
        /// </summary>
        public int RegisterPerformanceCounter(string subsystem, string counterCode, string counterDesc, PerformanceCounterType counterType)
        {
            // A null code, or one longer than 10 characters, throws a plain Exception before any
            // database work.
            if (counterCode == null || counterCode.Length > 10)
            {
                throw new Exception("RegisterPerformanceCounter. Counter code length must be between 1 and 10 characters: " + counterCode);
            }

            // Longer descriptions are cut to their first 128 characters, for example 150
            // characters become 128; a null description throws here.
            if (counterDesc.Length > 128)
            {
                counterDesc = counterDesc.Substring(0, 128);
            }

            // The cache is loaded once, on the first call, for the current application id.
            if (mRegisteredCountersList == null)
            {
                ReadRegisteredCounters(mAppConfig.AppId);
            }

            // A cache hit returns without touching the database. Codes found or inserted below are
            // not added to the cache, so later calls with such a code repeat the lookup.
            if (mRegisteredCountersList.ContainsKey(counterCode))
            {
                return mRegisteredCountersList[counterCode];
            }

            int lCntTypeID = 0;

            DbParams lDbParam = new DbParams(mDbSettings.mDatabaseType);

            using (DatabaseConnection dbConn = new DatabaseConnection(mDbSettings))
            {
                string query = "SELECT ID FROM PERF_COUNTER_TYPES WHERE AppID = @appID AND CntCode = @counterCode";

                using (IDbCommand sqlCmd = DbUtils.CreateCommandWithParam(dbConn, query))
                {
                    lDbParam.AddAndSet(sqlCmd, "appID", DbType.Int32, mAppConfig.AppId);
                    lDbParam.AddAndSet(sqlCmd, "counterCode", DbType.AnsiString, counterCode);

                    lCntTypeID = Convert.ToInt32(sqlCmd.ExecuteScalar());
                }

                // Zero means there is no row for this app and code, so a new counter type is
                // inserted with CntEnabled taken from the default flag, which leaves it disabled
                // while that flag is false.
                if (lCntTypeID == 0)
                {
                    query = 
                        String.Format(
                        @"INSERT INTO PERF_COUNTER_TYPES(AppID, CntType, CntCode, CntDesc, Subsystem, CntEnabled) 
                            VALUES(@appID, @counterType, @counterCode, @counterDesc, @subsystem, {0})",
                        ENABLE_PERF_BY_DEFAULT ? 1 : 0);

                    using (IDbCommand sqlCmd = DbUtils.CreateCommandWithParam(dbConn, query))
                    {
                        lDbParam.AddAndSet(sqlCmd, "appID", DbType.Int32, mAppConfig.AppId);
                        lDbParam.AddAndSet(sqlCmd, "counterType", DbType.Int32, (int)counterType);
                        lDbParam.AddAndSet(sqlCmd, "counterCode", DbType.AnsiString, counterCode);
                        lDbParam.AddAndSet(sqlCmd, "counterDesc", DbType.AnsiString, counterDesc);

                        // If subsystem not defined, pass DBNULL
                        lDbParam.Add(sqlCmd, "subsystem", DbType.String);
                        lDbParam.SetZ(sqlCmd, "subsystem", subsystem);

                        lCntTypeID = (int)DbUtils.RunCommandWithIdentity(sqlCmd, dbConn, null, "PERF_COUNTER_TYPES");
                    }
                }
            }

            return lCntTypeID;
        }

        /// <summary>
        /// Uses an exact, case-sensitive match against the codes loaded by the last RefreshConfig;
        /// codes enabled in the database after that are not seen until the next refresh.
        /// </summary>
        public bool IsPerformanceCounterEnabled(string counterCode)
        {
            if (mAppConfig.EnabledPerfCounters == null)
            {
                return false;
            }

            return mAppConfig.EnabledPerfCounters.Contains(counterCode);
        }

        /// <summary>
        /// This getter and the ones below return values from the last loaded config and change only
        /// when RefreshConfig replaces it.
        /// </summary>
        public int CollectSqlFrq
        {
            get
            {
                return mAppConfig.CollectSqlFrq;
            }
        }

        public bool EnableSaveSql
        {
            get
            {
                return mAppConfig.EnableSaveSql;
            }
        }

        public bool EnablePrintSql
        {
            get
            {
                return mAppConfig.EnablePrintSql;
            }
        }

        public int CollectPerfCntFrq
        {
            get
            {
                return mAppConfig.CollectPerfCntFrq;
            }
        }

        public bool EnableSavePerfCnt
        {
            get
            {
                return mAppConfig.EnableSavePerfCnt;
            }
        }

        public bool EnablePrintPerfCnt
        {
            get
            {
                return mAppConfig.EnablePrintPerfCnt;
            }
        }

        /// <summary>
        /// True only when a positive frequency is set and at least one of saving or printing is on;
        /// for example, CollectSqlFrq 0 with both flags on gives false. RefreshConfig passes this
        /// value to SqlPerfStats.CollectData.
        /// </summary>
        public bool IsCollectingSqlEnabled
        {
            get
            {
                return (mAppConfig.CollectSqlFrq > 0 && (mAppConfig.EnableSaveSql || mAppConfig.EnablePrintSql));
            }
        }

        /// <summary>
        /// Counters follow the same rule: CollectPerfCntFrq 5 with only EnablePrintPerfCnt on gives
        /// true, while a frequency of 0 disables collection whatever the flags.
        /// </summary>
        public bool IsCollectingCountersEnabled
        {
            get
            {
                return (mAppConfig.CollectPerfCntFrq > 0 && (mAppConfig.EnableSavePerfCnt || mAppConfig.EnablePrintPerfCnt));
            }
        }


        /// <summary>
        /// FilterSqlDuration and FilterSqlCount come straight from the last two columns of the
        /// config row, with no conversion.
        /// </summary>
        public int FilterSqlDuration
        {
            get
            {
                return mAppConfig.FilterSqlDuration;
            }
        }

        public int FilterSqlCount
        {
            get
            {
                return mAppConfig.FilterSqlCount;
            }
        }
    }
}
