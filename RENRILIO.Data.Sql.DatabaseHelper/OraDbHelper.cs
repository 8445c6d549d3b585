/*
 * Opens Oracle connections and builds ODP.NET commands behind the IDbHelper interface. When
 * SqlPerfStats.IsCollectingData is true, connections and commands come wrapped in
 * DbConnectionWrapper or DbCommandWrapper, so most methods unwrap them to reach the
 * OracleConnection or OracleCommand before setting Oracle-only properties. CreateConnection copies
 * the settings' command timeout into mCmdTimeout, which the Execute and bulk methods then apply,
 * so a connection should be created before those are used. GetConnectionString turns a
 * comma-separated server list into a TNS descriptor, and the bulk methods send one array-bound
 * statement that covers every row.
 */
using System;
using System.Text;
using System.Data;
using Oracle.DataAccess.Client;
using System.Collections.Generic;

using Elmetor.PerformanceLibrary;
using SIM = SimphonyUtilities;

namespace RENRILIO.Data.Sql.DatabaseHelper
{
    public class OraDbHelper : IDbHelper
    {
        /// <summary>
        /// Shared by all calls on this helper instance; it starts at the settings default and is
        /// overwritten by each CreateConnection, so the most recent settings win.
        /// </summary>
        private int mCmdTimeout = SIM.Settings.DatabaseSettings.COMMAND_TIMEOUT;
        public const int PREFETCH_ROW_CNT = 1000;

        #region Public DB specific methods

        /// <summary>
        /// Returns an already opened connection that the caller owns and must dispose;
        /// dbSettings.mTimeout is passed as the nTimeout argument of GetConnectionString.
        /// </summary>
        public IDbConnection CreateConnection(SIM.Settings.DatabaseSettings dbSettings)
        {
            mCmdTimeout = dbSettings.mCmdTimeout;

            string connectionString = GetConnectionString(dbSettings, 
                dbSettings.mTimeout);
            IDbConnection conn;
            // Whether to wrap is decided once, here, so changing the collection flag later does
            // not affect connections that already exist.
            if (SqlPerfStats.IsCollectingData)
            {
                conn = new DbConnectionWrapper(new OracleConnection(connectionString));
            }
            else
            {
                conn = new OracleConnection(connectionString);
            }            
            conn.Open();
            return conn;
        }


        /// <summary>
        /// strDB is ignored because the target is fixed by the SERVICE_NAME that
        /// GetConnectionString builds from mDBCatalog.
        /// </summary>
        public void ChangeDatabase(System.Data.IDbConnection db, string strDB)
        {
            // do nothing for Oracle
            return;
        }

        /// <summary>
        /// The inner OracleCommand is configured but the possibly wrapped cmd is returned, so
        /// timing still applies. A fetch size of -1 makes ODP.NET return whole LONG and LOB values
        /// in the first fetch. BindByName matches ":name" parameters by name, so AddCmdParam may
        /// add them in any order. A non-Oracle connection fails with InvalidCastException.
        /// </summary>
        private static IDbCommand CreateCommand(IDbConnection db)
		{
			IDbCommand cmd = db.CreateCommand();
            OracleCommand oraCmd = cmd is DbCommandWrapper
                ? (OracleCommand)((DbCommandWrapper)cmd).DbCommand : (OracleCommand)cmd;
			oraCmd.InitialLONGFetchSize = -1;
			oraCmd.InitialLOBFetchSize = -1;
			oraCmd.BindByName = true;
			return cmd;
		}

        /// <summary>
        /// The command is disposed when the method returns; the caller owns the returned reader and
        /// must close it.
        /// </summary>
        public IDataReader ExecuteReaderSql(IDbConnection db, string sql)
        {
            using (IDbCommand cmd = CreateCommand(db))
            {
                cmd.CommandText = sql;
                cmd.CommandTimeout = mCmdTimeout;
                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Same as the overload above, but the command is enlisted in trans before it runs.
        /// </summary>
        public IDataReader ExecuteReaderSql(IDbConnection db, string sql, IDbTransaction trans)
        {
            using (IDbCommand cmd = CreateCommand(db))
            {
                cmd.Transaction = trans;
                cmd.CommandText = sql;
                cmd.CommandTimeout = mCmdTimeout;
                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Runs a statement for its side effects; the affected row count from ExecuteNonQuery is
        /// discarded.
        /// </summary>
        public void ExecuteSql(IDbConnection db, string sql)
        {
            using (IDbCommand cmd = CreateCommand(db))
            {
                cmd.CommandTimeout = mCmdTimeout;
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        public void ExecuteSql(IDbConnection db, string sql, IDbTransaction trans)
        {
            using (IDbCommand cmd = CreateCommand(db))
            {
                cmd.CommandText = sql;
                cmd.CommandTimeout = mCmdTimeout;
                cmd.Transaction = trans;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates a command with no connection, so the caller must set Connection (and Transaction
        /// if needed) before running it. It uses the same fetch and bind settings as CreateCommand,
        /// so parameters behave the same either way.
        /// </summary>
        public IDbCommand GetDbCommand()
        {
            OracleCommand cmd = new OracleCommand();
            cmd.InitialLONGFetchSize = -1;
            cmd.InitialLOBFetchSize = -1;
			cmd.BindByName = true;

            return SqlPerfStats.IsCollectingData
                ? (IDbCommand)new DbCommandWrapper(cmd) : cmd;
        }

        public IDbCommand GetDbCommand(IDbConnection db)
        {
            return CreateCommand(db);
        }

        /// <summary>
        /// Reads CURRVAL of a sequence named SEQ_ plus the table name, cut to 26 characters so that
        /// the whole name is at most 30 characters. For example, a 28-character table name keeps
        /// its first 26 characters after "SEQ_". Oracle only allows CURRVAL after NEXTVAL has been
        /// called in the same session, so this must run on the connection that did the insert. It
        /// returns -1 when no row comes back.
        /// </summary>
        public long GetLastIdentity(IDbConnection db, IDbTransaction trans, string table)
        {
            if (table.Length > 26) table = table.Substring(0, 26);
            using (IDbCommand cmd = CreateCommand(db))
            {
                string sequenceName = String.Format("SEQ_{0}", table);
                cmd.CommandText = String.Format("SELECT {0}.CURRVAL as identityCol FROM DUAL", sequenceName);
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    long lIdentity;
                    if (reader.Read())
                    {
                        string sIdentity = reader["identityCol"].ToString();
                        lIdentity = long.Parse(sIdentity);
                    }
                    else
                    {
                        lIdentity = -1;
                    }
                    return lIdentity;
                }
            }
        }


        /// <summary>
        /// Makes a test connection with a 5-second timeout argument; an exception from Open is how
        /// failure is reported, and the connection is never wrapped.
        /// </summary>
        public void CanConnect(SIM.Settings.DatabaseSettings dbSettings)
        {
            string connectionString = GetConnectionString(dbSettings, 5);
            using (OracleConnection conn = new OracleConnection(connectionString))
            {
                conn.Open();
                conn.Close();
            }
        }

        /// <summary>
        /// Builds an ODP.NET connection string with one TCP address on port 1521 for each
        /// comma-separated server. Two or more servers select the load-balancing and failover form.
        /// For example, "db1, db2" becomes "db1,db2", which splits into db1 and db2 and gives two
        /// ADDRESS entries.
        /// </summary>
        public string GetConnectionString(SIM.Settings.DatabaseSettings dbSettings, int nTimeout)
        {
            // Strip spaces from the server list; RAC instances are comma separated
            string strSvr = dbSettings.mDatabaseServer;

            // Removes only space characters by joining the pieces between them; "a b c" builds
            // strConcat "ab" and leaves strSvr "c", so the result is "abc".
            string strConcat = "";
            int nIdx = strSvr.IndexOf(" ");
            while(nIdx != -1)
            {
                strConcat += strSvr.Substring(0,nIdx);
                strSvr = strSvr.Substring(nIdx+1);
                nIdx = strSvr.IndexOf(" ");
            }
            if (strConcat != "")
                strSvr = strConcat + strSvr;

            string strServerOrig = strSvr;

            // Counts the commas to size the array: n commas give n+1 entries, and a trailing comma
            // yields an empty last entry.
            int nCnt = 0;
            int iCommaIdx = strSvr.IndexOf(",");
            while(iCommaIdx != -1)
            {
                nCnt++;
                strSvr = strSvr.Substring(iCommaIdx+1);
                iCommaIdx = strSvr.IndexOf(",");
            }
            // The loop above consumed strSvr, so it is restored before splitting.
            strSvr = strServerOrig;
            // Splits on commas by hand. After the loop nTmp equals nCnt, so it indexes the last
            // slot.
            string[] strInstances = new string[nCnt+1];

            iCommaIdx = strSvr.IndexOf(",");
            int nTmp = 0;
            while(iCommaIdx != -1)
            {
                strInstances[nTmp] = strSvr.Substring(0,iCommaIdx);
                strSvr = strSvr.Substring(iCommaIdx+1);
                iCommaIdx = strSvr.IndexOf(",");
                nTmp++;
            }
            // Holds the text after the last comma, or the whole string when there is no comma.
            strInstances[nTmp] = strSvr;

            string strHost = "";
            // The aliases are matched case-insensitively through ToLower, so "(LOCAL)" also
            // becomes localhost.
            for(int i = 0; i <= nTmp; i++)
            {
                // Map local server aliases to localhost
                if (      strInstances[i].ToLower().Equals(".")
                       || strInstances[i].ToLower().Equals("(local)")
                       || strInstances[i].ToLower().Equals("localhost")
                       || strInstances[i].ToLower().Equals("127.0.0.1")
                   )
                {
                    strInstances[i] = "localhost";
                }
                strHost = strHost + "(ADDRESS=(PROTOCOL=TCP)(HOST=" + strInstances[i] + ")(PORT=1521))";
            }

            // Appended only when a privilege is set, as "DBA Privilege=<value>;"; null or empty
            // adds nothing.
            string strDbaPrivilege = (dbSettings.mDBAPrivilege == null || dbSettings.mDBAPrivilege.Length == 0) ? 
                string.Empty : "DBA Privilege=" + dbSettings.mDBAPrivilege +";";

            // RAC supports load balancing and failover options
            if(nTmp >= 1)
            {
                // Enable load balancing and failover 
                return "Data Source=(DESCRIPTION=(ADDRESS_LIST=" + strHost +
                    "(LOAD_BALANCE=yes)(FAILOVER=yes))" +
                    "(CONNECT_DATA=(SERVICE_NAME=" + dbSettings.mDBCatalog + 
                    ")(FAILOVER_MODE=(TYPE=session)(METHOD=basic))));" +
                    "USER ID=" + dbSettings.mUsername +
		            ";Password=" + dbSettings.mPassword + ";" + strDbaPrivilege;
            }
            else
            {
                // A single address gets a plain descriptor with no LOAD_BALANCE, FAILOVER or
                // FAILOVER_MODE clauses.
                return "Data Source=(DESCRIPTION=(ADDRESS_LIST=" + strHost +  ")" +
                    "(CONNECT_DATA=(SERVICE_NAME=" + dbSettings.mDBCatalog + 
                     ")));" +
                    "USER ID=" + dbSettings.mUsername +
		            ";Password=" + dbSettings.mPassword +";" + strDbaPrivilege;
            }
        }

        /// <summary>
        /// Parses the column's text as Int16, so any nonzero value is true ("1" gives true, "0"
        /// gives false). Non-numeric text, DBNull (which prints as empty) or values outside the
        /// Int16 range throw.
        /// </summary>
        public bool GetBoolean(IDataReader rs, int colIndex)
        {
            int intVal = Int16.Parse(rs[colIndex].ToString());

            return (intVal != 0);
        }

        /// <summary>
        /// Reads the value as Int64 and then narrows it to int.
        /// </summary>
        public int GetInt32(IDataReader rs, int colIndex)
        {
            return (int)rs.GetInt64(colIndex);
        }

        /// <summary>
        /// Converting decimal to long drops any fraction and throws OverflowException when the
        /// value is outside the Int64 range.
        /// </summary>
        public long GetInt64(IDataReader rs, int colIndex)
        {
            // Returns data type decimal because Oracle doesn't have bigint
            return (Int64)rs.GetDecimal(colIndex);
        }

        /// <summary>
        /// Convert.ToInt16 accepts any convertible numeric value, but DBNull throws
        /// InvalidCastException.
        /// </summary>
        public Int16 GetInt16(IDataReader rs, int colIndex)
        {
            return System.Convert.ToInt16(rs[colIndex]);
        }

        /// <summary>
        /// Copies the first 16 raw bytes into a Guid; if fewer are stored, the rest of the array
        /// stays zero. The Guid byte constructor reads its first three groups in little-endian
        /// order.
        /// </summary>
        public Guid GetGuid(IDataReader rs, int colIndex)
        {
            byte[] guidBytes = new byte[16];
            rs.GetBytes(colIndex, 0, guidBytes, 0, guidBytes.Length);
            return new Guid(guidBytes);
        }

        /// <summary>
        /// Prefixes the name with ":" to match the placeholders from ReplaceSqlParam and
        /// GetReplaceableParm. Null and empty strings are both bound as DBNull. A bool is stored as
        /// 1 or 0, which GetBoolean reads back, and a DateTime is bound as OracleDbType.Date, which
        /// has no fractional seconds. Other values leave the type to ODP.NET.
        /// </summary>
        public void AddCmdParam(IDbCommand cmd, string sColumn, object obj)
        {
            OracleCommand lCmd = cmd is DbCommandWrapper
                ? (OracleCommand)((DbCommandWrapper)cmd).DbCommand : (OracleCommand)cmd;
            if (obj == null || (obj is string && ((string)obj).Length == 0))
            {
                lCmd.Parameters.Add(":" + sColumn, DBNull.Value);
                lCmd.Parameters[":" + sColumn].IsNullable = true;
            }
            else if (obj is bool)
            {
                lCmd.Parameters.Add(":" + sColumn, (bool)obj ? 1 : 0);
            }
            else if (obj is DateTime)
            {
                lCmd.Parameters.Add(":" + sColumn, OracleDbType.Date, obj, ParameterDirection.Input);
            }
            else
            {
                lCmd.Parameters.Add(":" + sColumn, obj);
            }
        }

        /// <summary>
        /// Binds DBNull through the null branch of AddCmdParam.
        /// </summary>
        public void AddNullImage(IDbCommand cmd, string sColumn)
        {
            AddCmdParam(cmd, sColumn, null);
        }
        /// <summary>
        /// Reads BindByName from the inner OracleCommand when the command is wrapped.
        /// </summary>
        public bool GetBindByName(IDbCommand cmd)
        { 
            OracleCommand lCmd = cmd is DbCommandWrapper
                ? (OracleCommand)((DbCommandWrapper)cmd).DbCommand : (OracleCommand)cmd;
            return lCmd.BindByName;
        }
        /// <summary>
        /// Switching this off makes ODP.NET bind parameters by position, so they must then be added
        /// in placeholder order.
        /// </summary>
        public void SetBindByName(IDbCommand cmd, bool value)
        {
            OracleCommand lCmd = cmd is DbCommandWrapper
                ? (OracleCommand)((DbCommandWrapper)cmd).DbCommand : (OracleCommand)cmd;
            lCmd.BindByName = value;
        }

        public void ReplaceSqlParam(string name, ref string sql)
        {
            sql = sql.Replace("@" + name, ":" + name);
        }

        /// <summary>
        /// Gives the Oracle placeholder form, so "id" yields ":id".
        /// </summary>
        public string GetReplaceableParm(string name)
        {
            return String.Format(":{0}", name);
        }

        /// <summary>
        /// SUBSTR is Oracle's substring function name for callers that build SQL text.
        /// </summary>
        public string GetSubstring()
        {
            return "SUBSTR";
        }
        public IDbDataAdapter GetAdapter()
        {
            return new OracleDataAdapter();
        }
        /// <summary>
        /// Fill skips nStart rows and keeps at most cMax rows in strTable. Only the wrapped path is
        /// timed: it records the SQL and the elapsed milliseconds with SqlPerfStats.
        /// </summary>
        public void FillDataSet(DataSet ds, IDbCommand cmd, string strTable, int nStart, int cMax)
        {
            if (cmd is DbCommandWrapper)
            {
                DateTime start = DateTime.Now;
                OracleCommand lCmd = (OracleCommand)((DbCommandWrapper)cmd).DbCommand;
                OracleDataAdapter adapter = new OracleDataAdapter(lCmd);
                adapter.Fill(ds, nStart, cMax, strTable);
                SqlPerfStats.AddSql(cmd.CommandText, (long)((DateTime.Now - start).TotalMilliseconds));
            }
            else
            {
                OracleCommand lCmd = (OracleCommand)cmd;
                OracleDataAdapter adapter = new OracleDataAdapter(lCmd);
                adapter.Fill(ds, nStart, cMax, strTable);
            }            
        }

        /// <summary>
        /// Unwraps a DbConnectionWrapper first, because ClearPool needs the real OracleConnection.
        /// </summary>
        public void ClearPool(IDbConnection dbConn)
        {
            if (dbConn is DbConnectionWrapper)
            {
                OracleConnection.ClearPool((OracleConnection)((DbConnectionWrapper)dbConn).DbConnection);
            }
            else
            {
                OracleConnection.ClearPool((OracleConnection)dbConn);
            }
        }
        public void ClearAllPools()
        {
            OracleConnection.ClearAllPools();
        }
        /// <summary>
        /// With rowsOrSize true, the fetch size is rows × RowSize; for example, RowSize 200 and
        /// 1000 rows give 200000 bytes. Otherwise the number is used as bytes. The size only grows:
        /// a value that is not larger than the current FetchSize is ignored, including 0 when
        /// RowSize is 0.
        /// </summary>
        public void SetCmdFetchSize(IDbCommand cmd, bool rowsOrSize, int rowsToFetchOrFetchSize)
        {
            OracleCommand lCmd = cmd is DbCommandWrapper
                ? (OracleCommand)((DbCommandWrapper)cmd).DbCommand : (OracleCommand)cmd;
            long fetchSize = ((rowsOrSize == true) ? (lCmd.RowSize * rowsToFetchOrFetchSize) : rowsToFetchOrFetchSize);
            if(fetchSize > lCmd.FetchSize)
            {
                lCmd.FetchSize = fetchSize;
            }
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
            return false;
        }

        public void BulkCopy(IDbConnection conn, string tableName, DataTable dataTable)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }
        public void BulkCopy(IDbConnection conn, string tableName, DataTable dataTable, DataRowState rowState)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }
        public void BulkCopy(IDbConnection conn, IDbTransaction trans, string tableName, DataTable dataTable)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Builds "INSERT INTO T(A,B) VALUES(:A,:B)" and binds each column's value list as an
        /// array. For example, two columns with three values each give ArrayBindCount 3, and a
        /// single ExecuteNonQuery inserts three rows.
        /// </summary>
        public void BulkInsert(IDbConnection conn,
            IDbTransaction trans, SIM.Settings.BulkTable bulkTable)
        {
            OracleConnection oraConn = (conn is DbConnectionWrapper) 
                ? (OracleConnection)(((DbConnectionWrapper)conn).DbConnection) : (OracleConnection)conn;
      
            StringBuilder colSb = new StringBuilder();
            colSb.AppendFormat("INSERT INTO {0}(", bulkTable.TableName);
            StringBuilder valSb = new StringBuilder();
            valSb.Append("VALUES(");
            SIM.Settings.BulkTable.BulkTableRowDesc btrd;

            using (OracleCommand cmd = oraConn.CreateCommand())
            {
                // The row count comes from column 0, so RowDescList must not be empty and every
                // column's list should have the same length.
                cmd.ArrayBindCount = bulkTable.GetParamvals(0).Count;
                for (int i = 0; i < bulkTable.RowDescList.Count; i++)
                {
                    btrd = bulkTable.RowDescList[i];

                    // Build Column List SQL
                    colSb.AppendFormat("{0}{1}", ((i > 0) ? "," : ""), btrd.ColumnName);

                    // Build Value List SQL
                    valSb.AppendFormat("{0}:{1}", ((i > 0) ? "," : ""), btrd.ColumnName);

                    // Add parameters
                    cmd.Parameters.Add( 
                        ":" + btrd.ColumnName,
                        DbTypeToOracleDbType(btrd.ColumnDbType),
                        bulkTable.GetParamvals(i).ToArray(),                        
                        ParameterDirection.Input);
                }

                // Set command text
                cmd.CommandText = string.Format("{0}) {1})", colSb.ToString(), valSb.ToString());
                cmd.CommandTimeout = mCmdTimeout;
                cmd.BindByName = true;

                // Perform Insert
                cmd.ExecuteNonQuery();
            }
       }

        /// <summary>
        /// Columns named in whereColumns form the WHERE clause joined by AND, and all other columns
        /// form SET. For example, columns A, B, C with whereColumns [A] give "UPDATE T SET
        /// B=:B,C=:C WHERE A=:A", which runs once per bound array row.
        /// </summary>
        public void BulkUpdate(IDbConnection conn, IDbTransaction trans,
            SIM.Settings.BulkTable bulkTable, string[] whereColumns)
        {
            if (whereColumns == null || whereColumns.Length == 0)
            {
                throw new ArgumentNullException("OraDbHelper.BulkUpdate: whereColumns");
            }

            OracleConnection oraConn = (conn is DbConnectionWrapper)
                ? (OracleConnection)(((DbConnectionWrapper)conn).DbConnection) : (OracleConnection)conn;

            StringBuilder setSb = new StringBuilder();
            setSb.AppendFormat("UPDATE {0} SET ", bulkTable.TableName);
            StringBuilder whereSb = new StringBuilder();
            whereSb.Append("WHERE ");

            // Used only for key lookups, with null values; matching against ColumnName is
            // case-sensitive, and a duplicate name in whereColumns makes Add throw
            // ArgumentException.
            Dictionary<string, object> whereColsDict = null;
            if (whereColumns != null && whereColumns.Length > 0)
            {
                whereColsDict = new Dictionary<string, object>(whereColumns.Length);
                for (int i = 0; i < whereColumns.Length; i++)
                {
                    whereColsDict.Add(whereColumns[i], null);
                }
            }

            SIM.Settings.BulkTable.BulkTableRowDesc btrd;
            int iCnt_Set = 0;
            int iCnt_Where = 0;

            using (OracleCommand cmd = oraConn.CreateCommand())
            {
                cmd.ArrayBindCount = bulkTable.GetParamvals(0).Count;
                for (int i = 0; i < bulkTable.RowDescList.Count; i++)
                {
                    btrd = bulkTable.RowDescList[i];

                    // The post-increment counters add a separator before every item except the
                    // first in each list, and every column is bound whichever clause it joins.
                    if (whereColsDict != null && whereColsDict.ContainsKey(btrd.ColumnName))
                    {
                        // Build Where List SQL
                        whereSb.AppendFormat("{0}{1}=:{1}", ((iCnt_Where++ > 0) ? " AND " : ""), btrd.ColumnName);
                    }
                    else
                    {
                        // Build Set List SQL
                        setSb.AppendFormat("{0}{1}=:{1}", ((iCnt_Set++ > 0) ? "," : ""), btrd.ColumnName);
                    }

                    // Add parameters
                    cmd.Parameters.Add(
                        ":" + btrd.ColumnName,
                        DbTypeToOracleDbType(btrd.ColumnDbType),
                        bulkTable.GetParamvals(i).ToArray(),
                        ParameterDirection.Input);
                }

                // Set command text
                cmd.CommandText = string.Format("{0} {1}", setSb.ToString(), whereSb.ToString());
                cmd.CommandTimeout = mCmdTimeout;
                cmd.BindByName = true;

                // Perform Update
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Every column becomes an AND condition, as in "DELETE T WHERE A=:A AND B=:B", run once
        /// for each array-bound row.
        /// </summary>
        public void BulkDelete(IDbConnection conn, IDbTransaction trans, SIM.Settings.BulkTable bulkTable)
        {
            OracleConnection oraConn = (conn is DbConnectionWrapper)
                ? (OracleConnection)(((DbConnectionWrapper)conn).DbConnection) : (OracleConnection)conn;

            StringBuilder colSb = new StringBuilder();
            colSb.AppendFormat("DELETE {0} WHERE ", bulkTable.TableName);
            SIM.Settings.BulkTable.BulkTableRowDesc btrd;

            using (OracleCommand cmd = oraConn.CreateCommand())
            {
                cmd.ArrayBindCount = bulkTable.GetParamvals(0).Count;
                for (int i = 0; i < bulkTable.RowDescList.Count; i++)
                {
                    btrd = bulkTable.RowDescList[i];

                    // Build SQL
                    colSb.AppendFormat("{0}{1}=:{1}", ((i > 0) ? " AND " : ""), btrd.ColumnName);

                    // Add parameters
                    cmd.Parameters.Add(
                        ":" + btrd.ColumnName,
                        DbTypeToOracleDbType(btrd.ColumnDbType),
                        bulkTable.GetParamvals(i).ToArray(),
                        ParameterDirection.Input);
                }

                // Set command text
                cmd.CommandText = colSb.ToString();
                cmd.CommandTimeout = mCmdTimeout;
                cmd.BindByName = true;

                // Perform Delete
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Maps DbType to the OracleDbType used for array binding. Boolean becomes Int16, which
        /// fits the 1/0 storage in AddCmdParam, and unsigned types map to the signed type of the
        /// same width. Currency, Guid and Object throw "Not Supported", and unlisted types such as
        /// SByte or Xml throw "Unknown Type".
        /// </summary>
        private static OracleDbType DbTypeToOracleDbType(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.Binary:
                    return OracleDbType.Raw;
                case DbType.Boolean:
                 case DbType.Int16:
                case DbType.UInt16:
                    return OracleDbType.Int16;
                case DbType.Byte:
                    return OracleDbType.Byte;
                case DbType.Currency:
                    throw new Exception(String.Format("Type {0} Not Supported", dbType.ToString()));
                case DbType.Date:
                case DbType.DateTime:
                    return OracleDbType.Date;
                case DbType.Decimal:
                    return OracleDbType.Decimal;
                case DbType.Double:
                    return OracleDbType.Double;
                case DbType.Int32:
                case DbType.UInt32:
                    return OracleDbType.Int32;                
                case DbType.Int64:
                case DbType.UInt64:
                    return OracleDbType.Int64;
                case DbType.Single:
                    return OracleDbType.Single;
                case DbType.AnsiString:
                case DbType.String:
                    return OracleDbType.Varchar2;
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                    return OracleDbType.Char;
                case DbType.Time:
                    return OracleDbType.TimeStamp;
                case DbType.Guid:
                    throw new Exception(String.Format("Type {0} Not Supported", dbType.ToString()));
                case DbType.Object:
                    throw new Exception(String.Format("Type {0} Not Supported", dbType.ToString()));
            }
            throw new Exception(String.Format("Unknown Type {0}", dbType.ToString()));
        }
        
        #endregion
    }
}
