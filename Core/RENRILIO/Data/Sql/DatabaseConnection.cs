using System;
using System.Data;
using Microsoft.Win32;
using RENRILIO.Common;
using SimphonyUtilities.Settings;
using RENRILIO.Data.Sql.DatabaseHelper;


namespace RENRILIO.Data.Sql
{

	/// <summary>
	/// Wraps one IDbConnection and a database-specific helper chosen from the settings. Most
	/// members run the type check first, and only Oracle and SqlServer settings pass it.
	/// </summary>
	public class DatabaseConnection : IDisposable
	{
        /// <summary>
        /// Null when built from a null shared connection. ExecuteCmd and ExecuteReaderCmd then
        /// return without running anything.
        /// </summary>
        public IDbConnection Connection = null;

        public static bool SqlLoggingEnabled
        {
            get
            {
                // Read from the registry on every access, so a change applies to the next
                // statement. Any positive DWORD turns logging on.
                return RegistryUtils.GetRENRILIOBoolValue("SqlLogging", false);
            }
        }

        private bool isDisposed;

        private DatabaseSettings mDbSettings;
        /// <summary>
        /// Database settings
        /// </summary>
        public DatabaseSettings DbSettings
        {
            get { return mDbSettings; }
            set { mDbSettings = value; }
        }


        public bool IsDisposed
        {
            get
            {
                // Locked so the flag is read consistently with Dispose, which sets it under the
                // same lock.
                lock(this)
                {                                                    
                    return isDisposed;
                }
            }
        }
        

		/// <summary>
		/// The finalizer path passes false, so it only marks the object disposed and never touches
		/// Connection.
		/// </summary>
		~DatabaseConnection()
		{
			Dispose(false);
		}


		/// <summary>
		/// Database type
		/// </summary>
		public DatabaseSourceType DataBaseSource
		{
            // Reads through mDbSettings, so this throws NullReferenceException when the settings
            // are null.
            get { return mDbSettings.mDatabaseType; }
            set { mDbSettings.mDatabaseType = value; }
		}

        private IDbHelper mDbHelper;

        /// <summary>
        /// Loaded on first use from mDbSettings and then kept, so changing DbSettings afterwards
        /// does not switch the helper. The bulk and fetch-size members read mDbHelper directly and
        /// rely on it being loaded already. The settings constructor loads it; the
        /// shared-connection constructor does not.
        /// </summary>
        private IDbHelper DbHelper
        {
            get
            {
                if (mDbHelper == null)
                {
                    mDbHelper = DbHelperLoader.LoadHelper(mDbSettings);
                }
                return mDbHelper;
            }
        }

		#region Constructor
        /// <summary>
        /// Any failure, including a rejected database type, reaches the caller as a SqlException
        /// carrying the settings.
        /// </summary>
        public DatabaseConnection(DatabaseSettings dbSettings)
		{
            mDbSettings = dbSettings;
			try
			{
				VerifyDatabaseType();//check database type, it should be either Oracle or SqlServer
                Connection = DbHelper.CreateConnection(mDbSettings);//open connection according database type
			}
			catch(Exception e)
			{
                SqlException sqle = new SqlException(e,mDbSettings);
                throw sqle;
			}

		}

        /// <summary>
        /// Takes over an existing connection and its settings without checking the type or opening
        /// anything. Dispose closes that connection too, since Cleanup closes Connection whoever
        /// created it.
        /// </summary>
        public DatabaseConnection(GalbeRia.EGateway.SharedDbConnection sharedDbConnection)
        {
            if (sharedDbConnection != null)
            {
                DbSettings = sharedDbConnection.DbSettings;
                Connection = sharedDbConnection.Connection;
            }
        }


		#endregion

		#region Implement IDisposable
		/// <summary>
		/// The check and the flag change happen under one lock, so a second call, or a race with
		/// another thread, closes the connection only once.
		/// </summary>
		public void Dispose() 
		{
            lock (this)
            {
                if (!isDisposed)
                {
                    Dispose(true);
                    GC.SuppressFinalize(this);
                }
            }
		}
		/// <summary>
		/// Only the disposing path closes the connection, because from the finalizer the connection
		/// object may already have been finalized.
		/// </summary>
		protected virtual void Dispose(bool disposing) 
		{
			if (!isDisposed) 
			{
				if (disposing) 
				{
					Cleanup();
				}

				// Indicate that the instance has been disposed.
				isDisposed = true;
			}
		}

		/// <summary>
		/// Override point for subclasses, called only from Dispose(true).
		/// </summary>
		protected virtual void Cleanup() 
		{
            if (Connection != null)
                Connection.Close();
		}
		#endregion

		#region Methods
        /// <summary>
        /// Close database
        /// </summary>
        public void Close()
        {
            // Closing does not mark the object disposed, so later calls pass the disposed check
            // and reach the closed connection.
            if (IsDisposed)
                throw new ObjectDisposedException(this.ToString(), "Object has been disposed");

            Connection.Close();
        }

        /// <summary>
        /// The disposed check sits inside the try, so callers see a SqlException here rather than
        /// ObjectDisposedException. The same holds for both ExecuteReaderSql overloads,
        /// ExecuteReaderCmd and GetLastIdentity.
        /// </summary>
        public void ChangeDatabase(string strDB)
        {
            try
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(this.ToString(), "Object has been disposed");

                VerifyDatabaseType();
                if (Connection == null)
                    return;

                DbHelper.ChangeDatabase(Connection, strDB);
            }
            catch (Exception e)
            {
                SqlException sqle = new SqlException(e,mDbSettings);
                throw sqle;
            }
        }

        /// <summary>
        /// Execute Sql and return a readable Cursor, please remember to call Close() on the caller when the cursor is 
        /// not needed anymore, it will cause connection leakage
        /// </summary>
        /// <param name="sql">Sql string</param>
        /// <returns>cursor</returns>
        public IDataReader ExecuteReaderSql(string sql)
        {
            try
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(this.ToString(), "Object has been disposed");

                VerifyDatabaseType();
                if (Connection == null)
                    return null;
                
                return DbHelper.ExecuteReaderSql(Connection, sql);
            }
            catch (Exception e)
            {
                SqlException sqle = new SqlException(e,mDbSettings);
                throw sqle;
            }

        }
        /// <summary>
        /// Execute Sql and return a readable Cursor, please remember to call Close() on the caller when the cursor is 
        /// not needed anymore, it will cause connection leakage
        /// </summary>
        /// <param name="sql">Sql string</param>
        /// <param name="trans">Database transaction</param>
        /// <returns>cursor</returns>
        public IDataReader ExecuteReaderSql(string sql, IDbTransaction trans)
        {           
           
            try
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(this.ToString(), "Object has been disposed");

                VerifyDatabaseType();
                if (Connection == null)
                    return null;

                return DbHelper.ExecuteReaderSql(Connection, sql, trans);
            }
            catch (Exception e)
            {
                SqlException sqle = new SqlException(e,mDbSettings);
                throw sqle;
            }

        }

        /// <summary>
        /// Execute Sql 
        /// </summary>
        /// <param name="sql">Sql string</param>
        public void ExecuteSql(string sql)
        {           
            
            if (IsDisposed)
                throw new ObjectDisposedException(this.ToString(), "Object has been disposed");

            VerifyDatabaseType();
            if (Connection == null)
                return;

            DbHelper.ExecuteSql(Connection, sql);
        }

        /// <summary>
        /// Execute Sql
        /// </summary>
        /// <param name="sql">Sql sting</param>
        /// <param name="trans">Database transaction</param>
        public void ExecuteSql(string sql, IDbTransaction trans)
        {           
            
            if (IsDisposed)
                throw new ObjectDisposedException(this.ToString(), "Object has been disposed");

            VerifyDatabaseType();
            if (Connection == null)
                return;

            DbHelper.ExecuteSql(Connection, sql, trans);
        }

        /// <summary>
        /// Execute a command against the database, this is the preferred method for performing
        /// all database access, reads and writes - used by the DataAccess class
        /// </summary>
        /// <param name="cmd">database command</param>
		public void ExecuteCmd(IDbCommand cmd)
		{
			if(IsDisposed)
				throw new ObjectDisposedException(this.ToString(), "Object has been disposed");

			if(Connection == null)
				return;

			cmd.Connection = Connection;
            cmd.CommandTimeout = mDbSettings.mCmdTimeout;
			cmd.ExecuteNonQuery();
		}

        /// <summary>
        /// Executes a command against the database and returns the result as a readable cursor
        /// Please remember to call Close() on the caller when the cursor is not needed anymore,
        /// it will cause connection leakage
        /// This is the preferred method for performing all database access, reads and writes - 
        /// used by the DataAccess class
        /// </summary>
        /// <param name="cmd">database command</param>
        /// <returns>returns cursor</returns>
        public IDataReader ExecuteReaderCmd(IDbCommand cmd)
		{
            try
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(this.ToString(), "Object has been disposed");

                if (Connection == null)
                    return null;

                cmd.Connection = Connection;
                cmd.CommandTimeout = mDbSettings.mCmdTimeout;
                return cmd.ExecuteReader();
            }
            catch (Exception e)
            {
                SqlException sqle = new SqlException(e, mDbSettings);
                throw sqle;
            }
		}

        /// <summary>
        /// Gets the last identity created
        /// </summary>
        /// <param name="trans">db transaction</param>
        /// <param name="table">table name</param>
        /// <returns>last identity</returns>
        public long GetLastIdentity(IDbTransaction trans, string table)
        {
            try
            {
                if (isDisposed)
                    throw new ObjectDisposedException(this.ToString(), "Object has been disposed");

                VerifyDatabaseType();

                return DbHelper.GetLastIdentity(Connection, trans, table);
            }
            catch (Exception e)
            {
                SqlException sqle = new SqlException(e, mDbSettings);
                throw sqle;
            }
        }
		#endregion

		#region Static methods
		/// <summary>
		/// Util function, count how many rows satisfying the condition
		/// </summary>
		/// <param name="sCondition">condition</param>
		/// <returns>row count</returns>
        public static int FindRowCount(string sCondition, DatabaseSettings dbSettings)
		{
            try
            {
                using (DatabaseConnection db = new DatabaseConnection(dbSettings))
                {
                    string sFindRows = "select count(*) as totalrows ";

                    IDataReader rs = db.ExecuteReaderSql(sFindRows + sCondition);
                    rs.Read();
                    // Parsing the text form accepts the count whatever numeric type the provider
                    // returns for it.
                    int count = Int32.Parse(rs[0].ToString());
                    rs.Close();
                    db.Close();

                    return count;
                }
            }
            catch (Exception e)
            {
                SqlException sqle = new SqlException(e,dbSettings);
                throw sqle;
            }
		}	

        /// <summary>
        /// Advances past at most nCount rows and stops early at the end of the data. A zero or
        /// negative count skips nothing.
        /// </summary>
        public void SkipRecords(IDataReader data, int nCount)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(this.ToString(), "Object has been disposed");

            while (nCount > 0 && data.Read())
                nCount--;
        }
		/// <summary>
		/// util function, loop to find the first available value
		/// </summary>
		/// <param name="sql">sql to do the searching, must be sorted</param>
		/// <returns></returns>
        public static int FindNextAvailableRecord(string sql, DatabaseSettings dbSettings)
        {
            try
            {
                using (DatabaseConnection db = new DatabaseConnection(dbSettings))
                {
                    int nLast = 0;

                    IDataReader data = db.ExecuteReaderSql(sql);

                    // loop util cannot be read any more or find available record
                    while (data.Read())
                    {
                        int nCur = Int32.Parse(data["ObjectNumber"].ToString());

                        // if find available record, quit
                        if (nCur > nLast + 1)
                        {
                            db.Close();
                            return nLast + 1;
                        }
                        nLast = nCur;
                    }

                    // always find a number
                    db.Close();
                    return nLast + 1;
                }
            }
            catch (Exception e)
            {
                SqlException sqle = new SqlException(e, dbSettings);
                throw sqle;
            }
        }

        /// <summary>
        /// util function, loop to find the first available value starting from a give value
        /// </summary>
        /// <param name="sql">sql to do the searching, must be sorted</param>
        /// <param name="start">starting value</param>
        /// <returns></returns>
        public static int FindNextAvailableRecord(string sql, int start, DatabaseSettings dbSettings)
        {
            try
            {
                using (DatabaseConnection db = new DatabaseConnection(dbSettings))
                {
                    int nLast = start;

                    IDataReader data = db.ExecuteReaderSql(sql);

                    int ndx = data.GetOrdinal("ObjectNumber");
                    // loop util cannot be read any more or find available record
                    while (data.Read())
                    {
                        // A NULL ObjectNumber counts as 0, so it is ignored whenever start is
                        // above 0.
                        int nCur = 0;

                        if(!data.IsDBNull(ndx))
                            nCur = Int32.Parse(data[ndx].ToString());

                        // only consider if bigger then start
                        if (nCur >= start)
                        {

                            // if finding available record, quit
                            if (nCur > nLast)
                            {
                                db.Close();
                                return nLast;
                            }

                            // nLast holds the next candidate rather than the last value seen, so
                            // duplicates just reassign the same candidate.
                            nLast = nCur + 1;

                        }
                    }

                    // always find a number
                    db.Close();
                    return nLast;
                }
            }
            catch (Exception e)
            {
                SqlException sqle = new SqlException(e, dbSettings);
                throw sqle;
            }
        }
		
        /// <summary>
        /// find the next available object number based on a table, return it if is starting from a given start value
        /// </summary>
        /// <param name="table">table name</param>
        /// <param name="start">start value</param>
        /// <returns>valid object number</returns>
        public static int FindNextAvailableObjectNumber(string table, int start, DatabaseSettings dbSettings)
		{
			// The order by supplies the ascending order FindNextAvailableRecord depends on.
			string sql = "select ObjectNumber from " + table + " order by ObjectNumber";
			return FindNextAvailableRecord(sql, start,dbSettings);
		}

        /// <summary>
        /// find the next available object number based on a table, return it if is starting from a given start value
        /// </summary>
        /// <param name="table">table name</param>
        /// <param name="start">start value</param>
        /// <param name="hierStrucID">HierarchyStructure ID</param>
        /// <returns>valid object number</returns>
        public static int FindNextAvailableObjectNumber(string table, int start, long hierStrucID, DatabaseSettings dbSettings)
        {
            // Only numbers within the given hierarchy structure are considered, so a number can be
            // free in one structure and taken in another.
            string sql = "select ObjectNumber from " + table + " where hierStrucId=" + hierStrucID + " order by ObjectNumber";
            return FindNextAvailableRecord(sql, start,dbSettings);
        }

        /// <summary>
        /// find out if an object number already exists in a given table
        /// </summary>
        /// <param name="table">table name</param>
        /// <param name="objectNumber">object number</param>
        /// <returns>true, exists, false, otherwise</returns>
        public static bool ObjectNumberExists(string table, int objectNumber, DatabaseSettings dbSettings)
        {
            // Starts at "from" because FindRowCount supplies the select part.
            string sql = "from " + table + " where ObjectNumber=" + objectNumber;
            return FindRowCount(sql, dbSettings) > 0 ? true : false;
        }

        /// <summary>
        /// find out if an object number already exists in a given table
        /// </summary>
        /// <param name="table">table name</param>
        /// <param name="objectNumber">object number</param>
        /// <param name="hierStrucID">hierarchy structure id</param>
        /// <returns>true, exists, false, otherwise</returns>
        public static bool ObjectNumberExists(string table, int objectNumber, long hierStrucID, DatabaseSettings dbSettings)
        {
            string sql = "from " + table + " where hierStrucId=" + hierStrucID + " and ObjectNumber=" + objectNumber;
            return FindRowCount(sql, dbSettings) > 0 ? true : false;
        }
		#endregion

		#region API Specific
        /// <summary>
        /// get a database command object
        /// </summary>
        /// <returns>database command object</returns>
        public IDbCommand GetDbCommand()
		{
			VerifyDatabaseType();
            return DbHelper.GetDbCommand();
		}

        /// <summary>
        /// check if the info provided via constructor has is validate
        /// </summary>
        /// <param name="causeException">throw connect exception</param>
        /// <returns>if can connect to database</returns>
        public bool CanConnect(bool causeException)
        {
            VerifyDatabaseType();

            try
            {
                DbHelper.CanConnect(mDbSettings);
                return true;
            }
            catch (Exception e)
            {
                if (causeException)
                    throw e;
                return false;
            }
        }

        public bool CanConnect()
        {
            return CanConnect(false);
        }

       
        /// <summary>
        /// Loads a fresh helper and uses mTimeout, not the command timeout mCmdTimeout.
        /// </summary>
        public static string GetConnectionString(DatabaseSettings dbSettings)
        {
            VerifyDatabaseType(dbSettings);

            IDbHelper dbHelper = DbHelperLoader.LoadHelper(dbSettings);

            return dbHelper.GetConnectionString(dbSettings,dbSettings.mTimeout);

        }
      
		/// <summary>
		/// Verify Database type
		/// </summary>
		private void VerifyDatabaseType()
		{
            VerifyDatabaseType(mDbSettings);
		}

        /// <summary>
        /// A null settings object and any type other than Oracle or SqlServer are rejected with
        /// distinct SqlException types.
        /// </summary>
        private static void VerifyDatabaseType(DatabaseSettings dbSettings)
        {
            if (dbSettings == null)
                throw new SqlException(SqlException.ExceptionType.DCE_WRONG_SETTINGS);

            if (dbSettings.mDatabaseType != DatabaseSourceType.Oracle
            && dbSettings.mDatabaseType != DatabaseSourceType.SqlServer)
                throw new SqlException(SqlException.ExceptionType.DCE_UNKNOWN_DB_TYPE, dbSettings);
        }
		#endregion

		#region Value type functions
		/// <summary>
		/// The typed getters map database NULL to a fixed value: false, 0, DateTime.MinValue,
		/// Guid.Empty, "", or null for bytes. A stored NULL therefore cannot be told apart from
		/// those values. Bool, integer and Guid conversions go through the helper for the
		/// provider's column types.
		/// </summary>
		public bool GetBoolean(IDataReader rs, int colIndex)
		{
			if(rs.IsDBNull(colIndex))
				return false;


            return DbHelper.GetBoolean(rs, colIndex);


		}
		public bool GetBool(IDataReader rs, int colIndex)
		{		
            return this.GetBoolean(rs, colIndex);
		}
		/// <summary>
		/// Returns the first character of the string column, or dflt when the value is NULL or
		/// empty.
		/// </summary>
		public char GetChar(IDataReader rs, int colIndex, char dflt)
		{
			if(rs.IsDBNull(colIndex))
				return dflt;


            string tmp = rs.GetString(colIndex);

			if(tmp.Length == 0)
				return dflt;
			return tmp[0];		
		}


		public int GetInt32(IDataReader rs, int colIndex)
		{
			if(rs.IsDBNull(colIndex))
				return 0;

            return DbHelper.GetInt32(rs, colIndex);				
		}

        public long GetInt64(IDataReader rs, int colIndex)
        {
            if (rs.IsDBNull(colIndex))
                return 0L; 

            return DbHelper.GetInt64(rs, colIndex);				
        }

        public short GetInt16(IDataReader rs, int colIndex)
        {
            if (rs.IsDBNull(colIndex))
                return 0;

            return DbHelper.GetInt16(rs, colIndex);				
        }

        public DateTime GetDateTime(IDataReader rs, int colIndex)
        {
            if (rs.IsDBNull(colIndex))
                return DateTime.MinValue;

            return rs.GetDateTime(colIndex);
        }

        public Guid GetGuid(IDataReader rs, int colIndex)
        {
            if (rs.IsDBNull(colIndex))
                return Guid.Empty;

            return DbHelper.GetGuid(rs, colIndex);
        }

        public decimal GetDecimal(IDataReader rs, int colIndex)
        {
            if (rs.IsDBNull(colIndex))
                return 0;

            return rs.GetDecimal(colIndex);
        }

        public string GetString(IDataReader rs, int colIndex)
        {
            if (rs.IsDBNull(colIndex))
                return "";

            return rs.GetString(colIndex);
        }

        public byte[] GetBytes(System.Data.IDataReader rs, int colIndex)
        {
            if (rs.IsDBNull(colIndex))
                return null;

            return (Byte[])rs[colIndex];
        }

        public void AddNullImage(IDbCommand cmd, string sColumn)
        {
            DbHelper.AddNullImage(cmd, sColumn);
        }

        public void AddCmdParam(IDbCommand cmd, string sColumn, object obj)
        {
            DbHelper.AddCmdParam(cmd, sColumn, obj);
        }

        public bool GetBindByName(IDbCommand cmd)
        {
            return DbHelper.GetBindByName(cmd);
        }

        public void SetBindByName(IDbCommand cmd, bool value)
        {
            DbHelper.SetBindByName(cmd, value);
        }

        /// <summary>
        /// Replace Sql Parm
        /// </summary>
        /// <param name="sql">sql</param>
        /// <param name="name">param name</param>
        /// <returns></returns>
        public bool ReplaceSqlParam(string name, ref string sql)
        {
            string replaceStr = "@" + name;
            if (sql.IndexOf(replaceStr) == -1)
                return false;

            DbHelper.ReplaceSqlParam(name, ref sql);

            return true;
        }

        /// <summary>
        /// Return Replaceable Param
        /// </summary>
        /// <param name="name">GetReplaceableParm</param>
        /// <returns></returns>
        public string GetReplaceableParm(string name)
        {
            return DbHelper.GetReplaceableParm(name);
        }
        /// <summary>
        /// return substring
        /// </summary>
        /// <returns></returns>
        public string GetSubstring()
        {
            return DbHelper.GetSubstring();
        }

        /// <summary>
        /// return database adapter according different database
        /// </summary>
        /// <returns></returns>
        public IDbDataAdapter GetAdapter()
        {            
            return DbHelper.GetAdapter();
        }
        /// <summary>
        /// fill data into dataset
        /// </summary>
        /// <param name="ds">return dataset</param>
        /// <param name="cmd">command</param>
        /// <param name="strTable">table name</param>
        /// <param name="nStart">Start</param>
        /// <param name="cMax">Max</param>
        /// <returns></returns>
        public void FillDataSet(DataSet ds, IDbCommand cmd, string strTable, int nStart, int cMax)
        {
            DbHelper.FillDataSet(ds, cmd, strTable, nStart, cMax);
        }

        /// <summary>
        /// create command from connection
        /// </summary>
        /// <returns></returns>
        public IDbCommand CreateCommand()
        {
            return DbHelper.GetDbCommand(Connection);
        }

		#endregion
        /// <summary>
        /// clear the database connection pool
        /// </summary>
        public void ClearPool()
        {
            DbHelper.ClearPool(Connection);
        }
        /// <summary>
        /// clear all the connection pool
        /// </summary>
        public void ClearAllPools()
        {
            DbHelper.ClearAllPools();
        }

        /// <summary>
        /// Single quotes in the table name are doubled so it stays inside the string literal.
        /// Column names are compared upper-cased, so that match ignores case, while the table name
        /// is matched by the catalog as given. Any type other than SqlServer uses the Oracle
        /// catalog query.
        /// </summary>
        public bool ColumnExistsInTable(string tableName, string columnName)
        {
            string sql;
            string safeTableName = tableName == null ? null : tableName.Replace("'", "''");
            if (DatabaseSourceType.SqlServer == DbSettings.mDatabaseType)
            {
                sql = String.Format("select c.name col from sys.columns c where c.object_id = object_id('{0}')", safeTableName);
            }
            else
            {
                sql = String.Format("select column_name from all_tab_cols where table_name = '{0}'", safeTableName);
            }
            using (IDataReader reader = ExecuteReaderSql(sql))
            {
                while (reader.Read())
                {
                    var curColumnName = Convert.ToString(reader[0]).ToUpper();
                    if (curColumnName == columnName.ToUpper()) return true;
                }
            }

            return false;
        }

        public void SetCmdFetchSize(IDbCommand cmd, bool rowsOrSize, int rowsToFetchOrFetchSize)
        {
            DbHelper.SetCmdFetchSize(cmd, rowsOrSize, rowsToFetchOrFetchSize);
        }

        public bool IsBulkCopySupported()
        {
            return DbHelper.IsBulkCopySupported();
        }

        /// <summary>
        /// No transaction is passed to the helper here; the overload taking trans passes one.
        /// </summary>
        public void BulkCopy(string tableName, DataTable dataTable)
        {
            DbHelper.BulkCopy(Connection, tableName, dataTable);
        }

        /// <summary>
        /// Copy data from given dataTable to database tableName.
        /// Only copy rows satisfying condition rowState.
        /// </summary>
        /// <param name="tableName">Target table name</param>
        /// <param name="dataTable">Data table to be copied</param>
        /// <param name="rowState">Data table row state</param>
        public void BulkCopy(string tableName, DataTable dataTable, DataRowState rowState)
        {
            DbHelper.BulkCopy(Connection, tableName, dataTable, rowState);
        }

        public void BulkCopy(IDbTransaction trans, string tableName, DataTable dataTable)
        {
            DbHelper.BulkCopy(Connection, trans, tableName, dataTable);
        }

        public bool IsBulkUpdateSupported()
        {
            return DbHelper.IsBulkUpdateSupported();
        }

        public void BulkUpdate(
            IDbTransaction trans,
            BulkTable bulkTable,
            string[] whereColumns
            )
        {
            DbHelper.BulkUpdate(Connection, trans, bulkTable, whereColumns);
        }

        /// <summary>
        /// Supports bulk delete or not
        /// </summary>
        public bool IsBulkDeleteSupported()
        {
            return DbHelper.IsBulkDeleteSupported();
        }

        /// <summary>
        /// Perform bulk delete
        /// </summary>
        /// <param name="trans">Database transaction</param>
        /// <param name="bulkTable">
        /// Takes table name and where columns need to be conjuncted, data row containing where params 
        /// should be in table.Rows[0]
        /// </param>
        public void BulkDelete(IDbTransaction trans, BulkTable bulkTable)
        {
            DbHelper.BulkDelete(Connection, trans, bulkTable);
        }

        public bool IsBulkInsertSupported()
        {
            return DbHelper.IsBulkInsertSupported();
        }

        public void BulkInsert(
            IDbTransaction trans,
            BulkTable bulkTable
            )
        {
            DbHelper.BulkInsert(Connection, trans, bulkTable);
        }
	}
}
