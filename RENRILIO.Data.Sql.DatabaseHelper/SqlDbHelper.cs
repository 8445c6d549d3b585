/*
 * Implements IDbHelper for SQL Server on top of System.Data.SqlClient. CreateConnection opens a
 * SqlConnection built from the database settings and, while SqlPerfStats is collecting, wraps it
 * so that its commands can be timed. CreateConnection also stores the settings' command timeout in
 * mCmdTimeout, which the Execute methods and BulkCopy apply later; calls made before any
 * connection is created use the default. Methods that need features only SqlClient has
 * (AddWithValue, typed parameters, SqlDataAdapter, SqlBulkCopy, pool clearing) first unwrap a
 * wrapped command or connection to the SqlCommand or SqlConnection inside it. The dialect hooks
 * return SQL Server's native forms or do nothing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Elmetor.PerformanceLibrary;
using SIM = SimphonyUtilities;

namespace RENRILIO.Data.Sql.DatabaseHelper
{
    /// <summary>
    /// The SQL Server helper that DbHelperLoader loads from SqlDbHelper.dll: the statements are
    /// written with @name markers, which SQL Server takes as they are.
    /// </summary>
    public class SqlDbHelper : IDbHelper
    {
        /// <summary>
        /// This default of 60 seconds applies until CreateConnection replaces it from the settings.
        /// </summary>
        private int mCmdTimeout = SIM.Settings.DatabaseSettings.COMMAND_TIMEOUT;

        #region Public DB specific methods

        public IDbConnection CreateConnection(SIM.Settings.DatabaseSettings dbSettings)
        {
            // The timeout is kept on the helper, not on the connection, so the connection created
            // last sets it for every later ExecuteSql, ExecuteReaderSql and BulkCopy call,
            // whichever connection those calls are given.
            mCmdTimeout = dbSettings.mCmdTimeout;
            // mTimeout is the connect timeout, in seconds, written into the connection string; it
            // is separate from mCmdTimeout, which limits each command.
            string connectionString = GetConnectionString(dbSettings, dbSettings.mTimeout);

            IDbConnection conn;
            // The wrapper is used only while statistics are being collected, so commands created
            // from it can be timed.
            if (SqlPerfStats.IsCollectingData)
            {
                conn = new DbConnectionWrapper(new SqlConnection(connectionString));
            }
            else
            {
                conn = new SqlConnection(connectionString);
            }
            // Callers receive an open connection and own it from then on, including disposing it.
            conn.Open();
            return conn;
        }

        public void ChangeDatabase(IDbConnection db, string strDB)
        {
            db.ChangeDatabase(strDB);
        }

        private static SqlCommand Unwrap(IDbCommand cmd)
        {
            // Either a DbCommandWrapper holding a SqlCommand or a bare SqlCommand is accepted; any
            // other type fails with InvalidCastException.
            return cmd is DbCommandWrapper ? (SqlCommand)((DbCommandWrapper)cmd).DbCommand : (SqlCommand)cmd;
        }

        private static SqlConnection Unwrap(IDbConnection conn)
        {
            return conn is DbConnectionWrapper ? (SqlConnection)((DbConnectionWrapper)conn).DbConnection : (SqlConnection)conn;
        }

        public IDataReader ExecuteReaderSql(IDbConnection db, string sql)
        {
            return ExecuteReaderSql(db, sql, null);
        }

        public IDataReader ExecuteReaderSql(IDbConnection db, string sql, IDbTransaction trans)
        {
            using (IDbCommand cmd = db.CreateCommand())
            {
                // A null transaction means none. SqlClient rejects a command that lacks the
                // transaction while its connection has a local transaction pending, so a caller
                // inside a transaction must pass it.
                cmd.Transaction = trans;
                cmd.CommandText = sql;
                cmd.CommandTimeout = mCmdTimeout;
                // Disposing the command at the end of the using block leaves the returned reader
                // open. The reader keeps the connection busy until the caller closes it, because
                // GetConnectionString does not enable multiple active result sets.
                return cmd.ExecuteReader();
            }
        }

        public void ExecuteSql(IDbConnection db, string sql)
        {
            ExecuteSql(db, sql, null);
        }

        public void ExecuteSql(IDbConnection db, string sql, IDbTransaction trans)
        {
            using (IDbCommand cmd = db.CreateCommand())
            {
                cmd.Transaction = trans;
                cmd.CommandText = sql;
                cmd.CommandTimeout = mCmdTimeout;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The command has no connection, so the caller must assign one before executing.
        /// </summary>
        public IDbCommand GetDbCommand()
        {
            SqlCommand cmd = new SqlCommand();
            // This wraps under the same condition as CreateConnection, so FillDataSet can
            // recognise the command and time it.
            return SqlPerfStats.IsCollectingData ? (IDbCommand)new DbCommandWrapper(cmd) : cmd;
        }

        public IDbCommand GetDbCommand(IDbConnection db)
        {
            return db.CreateCommand();
        }

        /// <summary>
        /// The last identity created in the table, by any session; -1 when there is none.
        /// </summary>
        public long GetLastIdentity(IDbConnection db, IDbTransaction trans, string table)
        {
            using (IDbCommand cmd = db.CreateCommand())
            {
                cmd.Transaction = trans;
                cmd.CommandText = "SELECT IDENT_CURRENT(@table)";
                AddCmdParam(cmd, "table", table);
                object id = cmd.ExecuteScalar();
                // IDENT_CURRENT returns NULL for a table it cannot see, which arrives as DBNull
                // and becomes -1. A value arrives as a numeric(38,0) decimal, so Convert.ToInt64
                // is used instead of a cast: 42m becomes 42L.
                return (id == null || id == DBNull.Value) ? -1 : Convert.ToInt64(id);
            }
        }

        public void CanConnect(SIM.Settings.DatabaseSettings dbSettings)
        {
            // A 5-second connect timeout keeps the probe short. Open throws if the server cannot
            // be reached.
            using (SqlConnection conn = new SqlConnection(GetConnectionString(dbSettings, 5)))
            {
                conn.Open();
                conn.Close();
            }
        }

        public string GetConnectionString(SIM.Settings.DatabaseSettings dbSettings, int nTimeout)
        {
            // SQL Server authentication is always used, with the user name and password from the
            // settings. The builder quotes values that contain separators, so a password such as
            // a;b stays one value.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = dbSettings.mDatabaseServer;
            builder.InitialCatalog = dbSettings.mDBCatalog;
            builder.UserID = dbSettings.mUsername;
            builder.Password = dbSettings.mPassword;
            // nTimeout is in seconds: CreateConnection passes dbSettings.mTimeout and CanConnect
            // passes 5.
            builder.ConnectTimeout = nTimeout;
            builder.MaxPoolSize = dbSettings.mMaxPoolSize;
            builder.MinPoolSize = dbSettings.mMinPoolSize;
            return builder.ConnectionString;
        }

        /// <summary>
        /// The typed getters pass straight to the reader, with no conversion or NULL handling of
        /// their own.
        /// </summary>
        public bool GetBoolean(IDataReader rs, int colIndex)
        {
            return rs.GetBoolean(colIndex);
        }

        public int GetInt32(IDataReader rs, int colIndex)
        {
            return rs.GetInt32(colIndex);
        }

        public long GetInt64(IDataReader rs, int colIndex)
        {
            return rs.GetInt64(colIndex);
        }

        public Int16 GetInt16(IDataReader rs, int colIndex)
        {
            return rs.GetInt16(colIndex);
        }

        public Guid GetGuid(IDataReader rs, int colIndex)
        {
            return rs.GetGuid(colIndex);
        }

        public void AddCmdParam(IDbCommand cmd, string sColumn, object obj)
        {
            // For example, AddCmdParam(cmd, "table", t) fills the @table marker of
            // GetLastIdentity. A C# null becomes DBNull.Value, because SqlClient does not send a
            // parameter whose Value is null, and the statement then fails for a missing parameter.
            Unwrap(cmd).Parameters.AddWithValue("@" + sColumn, obj ?? DBNull.Value);
        }

        public void AddNullImage(IDbCommand cmd, string sColumn)
        {
            // The type is given explicitly because DBNull.Value carries no type from which one
            // could be inferred.
            Unwrap(cmd).Parameters.Add("@" + sColumn, SqlDbType.Image).Value = DBNull.Value;
        }

        /// <summary>
        /// SQL Server always binds parameters by name.
        /// </summary>
        public bool GetBindByName(IDbCommand cmd)
        {
            return true;
        }

        /// <summary>
        /// The value is ignored, because binding is always by name, as GetBindByName reports.
        /// </summary>
        public void SetBindByName(IDbCommand cmd, bool value)
        {
        }

        /// <summary>
        /// The @name markers are SQL Server's own, so the statement stays as it is.
        /// </summary>
        public void ReplaceSqlParam(string name, ref string sql)
        {
        }

        public string GetReplaceableParm(string name)
        {
            // For example, "qty" gives "@qty", the marker that AddCmdParam(cmd, "qty", v) fills.
            return String.Format("@{0}", name);
        }

        public string GetSubstring()
        {
            return "SUBSTRING";
        }

        public IDbDataAdapter GetAdapter()
        {
            return new SqlDataAdapter();
        }

        /// <summary>
        /// nStart is the zero-based first record to keep and cMax the most records to add. When the
        /// command is wrapped, the fill is timed and recorded in the performance statistics.
        /// </summary>
        public void FillDataSet(DataSet ds, IDbCommand cmd, string strTable, int nStart, int cMax)
        {
            DateTime start = DateTime.Now;
            SqlDataAdapter adapter = new SqlDataAdapter(Unwrap(cmd));
            // The adapter opens the command's connection if it is closed and closes it afterwards.
            // With nStart 20 and cMax 10, it skips 20 records and adds records 21 to 30 to
            // strTable.
            adapter.Fill(ds, nStart, cMax, strTable);
            if (cmd is DbCommandWrapper)
            {
                // The elapsed time covers building the adapter and the fill, truncated to whole
                // milliseconds: 12.7 ms is recorded as 12.
                SqlPerfStats.AddSql(cmd.CommandText, (long)((DateTime.Now - start).TotalMilliseconds));
            }
        }

        public void ClearPool(IDbConnection dbConn)
        {
            // Pools belong to the SqlConnection, so a wrapper is unwrapped first.
            SqlConnection.ClearPool(Unwrap(dbConn));
        }

        public void ClearAllPools()
        {
            SqlConnection.ClearAllPools();
        }

        /// <summary>
        /// SQL Server has no fetch size to set.
        /// </summary>
        public void SetCmdFetchSize(IDbCommand cmd, bool rowsOrSize, int rowsToFetchOrFetchSize)
        {
        }

        #endregion // Public DB specific methods

        #region Bulk Data Interface

        public bool IsBulkInsertSupported()
        {
            return false;
        }

        public bool IsBulkUpdateSupported()
        {
            return false;
        }

        public bool IsBulkDeleteSupported()
        {
            return false;
        }

        public bool IsBulkCopySupported()
        {
            return true;
        }

        public void BulkCopy(IDbConnection conn, string tableName, DataTable dataTable)
        {
            BulkCopy(conn, null, tableName, dataTable);
        }

        public void BulkCopy(IDbConnection conn, string tableName, DataTable dataTable, DataRowState rowState)
        {
            // With no column mappings, SqlBulkCopy matches dataTable's columns to the table's by
            // position, so they must be in the table's order.
            using (SqlBulkCopy bulk = new SqlBulkCopy(Unwrap(conn)))
            {
                bulk.DestinationTableName = tableName;
                // The copy uses the same limit in seconds as commands; SqlBulkCopy treats 0 as no
                // limit.
                bulk.BulkCopyTimeout = mCmdTimeout;
                // Only rows whose RowState equals rowState are written; with DataRowState.Added,
                // only new rows are sent.
                bulk.WriteToServer(dataTable, rowState);
            }
        }

        public void BulkCopy(IDbConnection conn, IDbTransaction trans, string tableName, DataTable dataTable)
        {
            // The cast requires trans to be a SqlTransaction on the unwrapped connection; a null
            // trans runs the copy outside any transaction.
            using (SqlBulkCopy bulk = new SqlBulkCopy(Unwrap(conn), SqlBulkCopyOptions.Default, (SqlTransaction)trans))
            {
                bulk.DestinationTableName = tableName;
                bulk.BulkCopyTimeout = mCmdTimeout;
                bulk.WriteToServer(dataTable);
            }
        }

        public void BulkInsert(IDbConnection conn, IDbTransaction trans, SIM.Settings.BulkTable bulkTable)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public void BulkUpdate(IDbConnection conn, IDbTransaction trans, SIM.Settings.BulkTable bulkTable, string[] whereColumns)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public void BulkDelete(IDbConnection conn, IDbTransaction trans, SIM.Settings.BulkTable bulkTable)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
