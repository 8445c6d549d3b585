/*
 * Writes flushed performance counters to PERF_COUNTER_LOG and SQL statistics to PERF_SQL_LOG in
 * the database named by the settings. Each save opens its own connection. It uses a bulk insert
 * when the connection supports one, and otherwise runs a parameterized INSERT once per row. Every
 * row of a call shares the same server ID and collection start time. SaveSql also shares an app ID
 * and drops records that fail its duration and count filters. Failures are logged to
 * PerfLibErrorCache and reported as false rather than thrown.
 */
using System;
using System.Collections.Generic;
using CalnoNia;
using SimphonyUtilities.Settings;

namespace Elmetor.PerformanceLibrary.Simphony
{
    public class SimphonyPerfLibDatabaseHelper : IPerfLibDatabaseHelper
    {
        private DatabaseSettings  mDbSettings;
        /// <summary>
        /// Built for the configured database type and used only in the row-by-row path to add and
        /// set command parameters.
        /// </summary>
        private DbParams mDbParams;
        private RENRILIO.Data.Sql.DatabaseHelper.IDbHelper mDbHelper; 

        public SimphonyPerfLibDatabaseHelper(DatabaseSettings dbSettings)
        {
            mDbSettings = dbSettings;
            mDbParams = new DbParams(dbSettings.mDatabaseType);
            mDbHelper = RENRILIO.Data.Sql.DbHelperLoader.LoadHelper(dbSettings);
        }

        /// <summary>
        /// Returns true once every counter is written, including when the list is empty. Each
        /// counter contributes its ID, value, interval and base.
        /// </summary>
        public bool SaveCounters(int serverID, DateTime collectStartTime, List<PerformanceCounter> perfCountersList)
        {
            try
            { 
                using (RENRILIO.Data.Sql.DatabaseConnection cn = new RENRILIO.Data.Sql.DatabaseConnection(mDbSettings))
                {
                    if (cn.IsBulkInsertSupported())
                    {
                        // The second argument tells the bulk table whether the connection is
                        // Oracle.
                        BulkTable bulkTable = new BulkTable("PERF_COUNTER_LOG", cn.DataBaseSource == DatabaseSourceType.Oracle);
                        // The columns are described in the same order as the values passed to
                        // AddParams below. Changing one without the other shifts values into the
                        // wrong columns.
                        bulkTable.AddRowDesc("ServerID", System.Data.DbType.Int32);
                        bulkTable.AddRowDesc("CollectStartTime", System.Data.DbType.DateTime);
                        bulkTable.AddRowDesc("CounterID", System.Data.DbType.Int32);
                        bulkTable.AddRowDesc("CntValue", System.Data.DbType.Int64);
                        bulkTable.AddRowDesc("CntInterval", System.Data.DbType.Int32);
                        bulkTable.AddRowDesc("CntBase", System.Data.DbType.Int64);

                        //Generate bulk rows
                        for (int i = 0; i < perfCountersList.Count; i++)
                        {
                            bulkTable.AddParams(serverID, collectStartTime, perfCountersList[i].mCounterID, perfCountersList[i].mCounterValue, perfCountersList[i].mIntervalInSec, perfCountersList[i].mCounterBase);
                        }

                        //Insert bulk rows
                        cn.BulkInsert(null, bulkTable);
                    }
                    else
                    {
                        //Generate INSERT command
                        string commandText = @"INSERT INTO PERF_COUNTER_LOG(CounterID, CntValue, CntInterval, CntBase, ServerID, CollectStartTime)
                            VALUES(@CounterID, @CntValue, @CntInterval, @CntBase, @ServerID, @CollectStartTime)";
                        // The INSERT lists columns in a different order from the bulk path;
                        // parameters are added and set by name, so only the names must match. The
                        // command is disposed after the loop, and the connection at the end of the
                        // outer using, on success or failure.
                        using (System.Data.IDbCommand insertCmd = DbUtils.CreateCommandWithParam(cn, commandText))
                        {
                            //Create command's parameters
                            mDbParams.Add(insertCmd, "CounterID", System.Data.DbType.Int32);
                            mDbParams.Add(insertCmd, "CntValue", System.Data.DbType.Int64);
                            mDbParams.Add(insertCmd, "CntInterval", System.Data.DbType.Int32);
                            mDbParams.Add(insertCmd, "CntBase", System.Data.DbType.Int64);
                            // ServerID and CollectStartTime are the same for every row, so they
                            // are set once; the other four are set again on each pass.
                            mDbParams.AddAndSet(insertCmd, "ServerID", System.Data.DbType.Int32, serverID);
                            mDbParams.AddAndSet(insertCmd, "CollectStartTime", System.Data.DbType.DateTime, collectStartTime);

                            //Execute SQL INSERT query
                            for (int i = 0; i < perfCountersList.Count; i++)
                            {
                                mDbParams.Set(insertCmd, "CounterID", perfCountersList[i].mCounterID);
                                mDbParams.Set(insertCmd, "CntValue", perfCountersList[i].mCounterValue);
                                mDbParams.Set(insertCmd, "CntInterval", perfCountersList[i].mIntervalInSec);
                                mDbParams.Set(insertCmd, "CntBase", perfCountersList[i].mCounterBase);
                                // One statement per counter. If a later one fails, the method
                                // returns false, but rows already executed are not removed here.
                                insertCmd.ExecuteNonQuery();
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                PerfLibErrorCache.AddException(ex);
                return false;
            }
        }

        /// <summary>
        /// Uses the same bulk-or-row-by-row scheme as SaveCounters, applied to SQL records with an
        /// extra filter deciding which records are written.
        /// </summary>
        public bool SaveSql(int serverID, int appID, DateTime collectStartTime, List<SqlLogRecord> list, int filterSqlDuration, int filterSqlCount)
        {
            try
            {
                using (RENRILIO.Data.Sql.DatabaseConnection cn = new RENRILIO.Data.Sql.DatabaseConnection(mDbSettings))
                {
                    if (cn.IsBulkInsertSupported())
                    {
                        BulkTable bulkTable = new BulkTable("PERF_SQL_LOG", cn.DataBaseSource == DatabaseSourceType.Oracle);
                        bulkTable.AddRowDesc("ServerID", System.Data.DbType.Int32);
                        bulkTable.AddRowDesc("AppID", System.Data.DbType.Int32);
                        bulkTable.AddRowDesc("CollectStartTime", System.Data.DbType.DateTime);
                        bulkTable.AddRowDesc("LongOrExpensive", System.Data.DbType.Boolean);
                        bulkTable.AddRowDesc("SqlCount", System.Data.DbType.Int32);
                        bulkTable.AddRowDesc("SqlDuration", System.Data.DbType.Int64);
                        bulkTable.AddRowDesc("SqlText", System.Data.DbType.String);

                        //Generate bulk rows
                        for (int i = 0; i < list.Count; i++)
                        {
                            // Since && binds tighter than ||, a record is kept when it meets an
                            // active duration threshold, an active count threshold, or when
                            // neither threshold is active. With filterSqlDuration 1000 and
                            // filterSqlCount 50, a record at 200 ms run 60 times is kept by count,
                            // and one at 200 ms run 10 times is dropped. With both filters at 0,
                            // every record is kept.
                            if (filterSqlDuration > 0 && list[i].SqlDuration >= filterSqlDuration ||
                                filterSqlCount > 0 && list[i].SqlCount >= filterSqlCount ||
                                filterSqlDuration <= 0 && filterSqlCount <= 0)
                            {
                                bulkTable.AddParams(serverID, appID, collectStartTime, list[i].LongOrExpensive, list[i].SqlCount, list[i].SqlDuration, list[i].SqlText);
                            }
                        }

                        //Insert bulk rows
                        cn.BulkInsert(null, bulkTable);
                    }
                    else
                    {
                        //Generate insert command
                        string commandText = @"INSERT INTO PERF_SQL_LOG(ServerID, AppID, CollectStartTime, LongOrExpensive, SqlCount, SqlDuration, SqlText)
                            VALUES(@ServerID, @AppID, @CollectStartTime, @LongOrExpensive, @SqlCount, @SqlDuration, @SqlText)";
                        using (System.Data.IDbCommand insertCmd = DbUtils.CreateCommandWithParam(cn, commandText))
                        {
                            //Create command's parameters
                            mDbParams.AddAndSet(insertCmd, "ServerID", System.Data.DbType.Int32, serverID);
                            mDbParams.AddAndSet(insertCmd, "AppID", System.Data.DbType.Int32, appID);
                            mDbParams.AddAndSet(insertCmd, "CollectStartTime", System.Data.DbType.DateTime, collectStartTime);
                            mDbParams.Add(insertCmd, "LongOrExpensive", System.Data.DbType.Boolean);
                            mDbParams.Add(insertCmd, "SqlCount", System.Data.DbType.Int32);
                            mDbParams.Add(insertCmd, "SqlDuration", System.Data.DbType.Int64);
                            // SqlText gets a size of 500 only on this path; the bulk path declares
                            // no size for the column.
                            mDbParams.Add(insertCmd, "SqlText", System.Data.DbType.String, 500);

                            for (int i = 0; i < list.Count; i++)
                            {
                                // Must stay identical to the bulk path's filter so that both paths
                                // write the same records.
                                if (filterSqlDuration > 0 && list[i].SqlDuration >= filterSqlDuration ||
                                    filterSqlCount > 0 && list[i].SqlCount >= filterSqlCount ||
                                    filterSqlDuration <= 0 && filterSqlCount <= 0)
                                {
                                    mDbParams.Set(insertCmd, "LongOrExpensive", list[i].LongOrExpensive);
                                    mDbParams.Set(insertCmd, "SqlCount", list[i].SqlCount);
                                    mDbParams.Set(insertCmd, "SqlDuration", list[i].SqlDuration);
                                    mDbParams.Set(insertCmd, "SqlText", list[i].SqlText);
                                    insertCmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }

                // Also true when the filters drop every record and nothing is written.
                return true;
            }
            catch (Exception ex)
            {
                PerfLibErrorCache.AddException(ex);
                return false;
            }
        }
    }
}
