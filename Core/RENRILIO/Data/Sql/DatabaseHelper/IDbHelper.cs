using System;
using System.Data.Common;

using GalbeRia.Utilities;

namespace RENRILIO.Data.Sql.DatabaseHelper
{
    /// <summary>
    /// Interface for classes that provide utilities for database operations using ADO.NET.
    /// </summary>
    public interface IDbHelper
    {
        /// <summary>
        /// Create a connection to the database using database settings
        /// </summary>
        /// <param name="dbSettings"></param>
        /// <returns></returns>
        System.Data.IDbConnection CreateConnection(SimphonyUtilities.Settings.DatabaseSettings dbSettings);

        /// <summary>
        /// Changes the current database for an open connection.
        /// </summary>
        /// <param name="db">The connection the change database request should be applied to</param>
        /// <param name="strDB">the name of the database to change to</param>
        void ChangeDatabase(System.Data.IDbConnection db, string strDB);

        /// <summary>
        /// Creates and prepares a command based on the provided IDbConnection, executes the command, builds an IDataReader, 
        /// and closes the connection.
        /// </summary>
        /// <param name="db">The database connection to use for the command</param>
        /// <param name="sql">The command string to use.</param>
        /// <returns></returns>
        System.Data.IDataReader ExecuteReaderSql(System.Data.IDbConnection db, string sql);
        /// <summary>
        /// Overload that also takes the transaction the command runs under.
        /// </summary>
        System.Data.IDataReader ExecuteReaderSql(System.Data.IDbConnection db, string sql, System.Data.IDbTransaction trans);

        /// <summary>
        /// Creates, prepares, and executes a command.  Closes the connection when done.
        /// </summary>
        /// <param name="db">The connection to use to prepare the command</param>
        /// <param name="sql">The command string to use</param>
        void ExecuteSql(System.Data.IDbConnection db, string sql);
        /// <summary>
        /// Overload that also takes the transaction the command runs under.
        /// </summary>
        void ExecuteSql(System.Data.IDbConnection db, string sql, System.Data.IDbTransaction trans);

        /// <summary>
        /// Gets the currently available generic command from the DataAdapter.
        /// </summary>
        /// <returns>An IDbCommand object with only some properties set.</returns>
        /// <remarks>Only valid for the lifetime of the DataAdapter</remarks>
        System.Data.IDbCommand GetDbCommand();

        /// <summary>
        /// Overload that takes the connection the command is tied to, unlike the parameterless form
        /// above.
        /// </summary>
        System.Data.IDbCommand GetDbCommand(System.Data.IDbConnection db);

        /// <summary>
        /// Get the the value of the identity column of the last inserted row for the connected session.
        /// </summary>
        /// <param name="db">The database connection for the session to be checked for the identity value</param>
        /// <returns></returns>
        long GetLastIdentity(System.Data.IDbConnection db, System.Data.IDbTransaction trans, string table);

        /// <summary>
        /// Check whether a connection to a database can be made using the provided credentials
        /// </summary>
        /// <param name="dbSettings"></param>
        void CanConnect(SimphonyUtilities.Settings.DatabaseSettings dbSettings);

        /// <summary>
        /// Builds the connection string for the given settings, with nTimeout applied.
        /// </summary>
        string    GetConnectionString(SimphonyUtilities.Settings.DatabaseSettings dbSettings, int nTimeout);


        /// Extraction methods for retrieving the value for various types from a data response.

        bool    GetBoolean(System.Data.IDataReader rs, int colIndex);
        /// <summary>
        /// colIndex is the zero-based column ordinal, as with IDataReader's own getters.
        /// </summary>
        int     GetInt32(System.Data.IDataReader rs, int colIndex);
        long    GetInt64(System.Data.IDataReader rs, int colIndex);
        short   GetInt16(System.Data.IDataReader rs, int colIndex);
        Guid    GetGuid(System.Data.IDataReader rs, int colIndex);


        /// <summary>
        /// Used to add a parameter to the specified command.  The command must
        /// exist.  Database connections are ignored.
        /// </summary>
        /// <param name="cmd">The command to add the parameter to.</param>
        /// <param name="sColumn">The column the parameter is for.</param>
        /// <param name="obj">The value of the parameter.</param>
        void AddCmdParam(System.Data.IDbCommand cmd, string sColumn, object obj);

        /// <summary>
        /// Used to add parameter with SQL type image, and add the parameter value
        /// of null to the specified command.  The command must
        /// exist.  Database connections are ignored.
        /// </summary>
        /// <param name="cmd">The command to add the parameter to.</param>
        /// <param name="sColumn">The column the parameter is for.</param>
        void AddNullImage(System.Data.IDbCommand cmd, string sColumn);

        /// <summary>
        /// Gets the BindByName property of the passed command
        /// </summary>
        /// <param name="cmd">The command to query</param>
        /// <returns></returns>
        bool GetBindByName(System.Data.IDbCommand cmd);

        /// <summary>
        /// Sets the BindByName property of the passed command
        /// </summary>
        /// <param name="cmd">The command to set</param>
        /// <param name="value">The new value of BindByName</param>
        void SetBindByName(System.Data.IDbCommand cmd, bool value);

        /// <summary>
        /// Replace the parameter in a sql command string.
        /// </summary>
        /// <param name="name">The name of the parameter to replace</param>
        /// <param name="sql">The SQL string</param>
        void ReplaceSqlParam(string name, ref string sql);

        /// <summary>
        /// Gets the string used for substituting parameters.
        /// </summary>
        /// <param name="name">The name of the parameter to substitute</param>
        /// <returns></returns>
        string   GetReplaceableParm(string name);

        /// <summary>
        /// Gets the substring function syntax that should be used.
        ///
        /// For SQL, substring(), for Oracle, substr()
        /// </summary>
        /// <returns></returns>
        string   GetSubstring();

        /// <summary>
        /// Gets the data adapter that should be used for this database.
        /// </summary>
        /// <returns></returns>
        System.Data.IDbDataAdapter GetAdapter();


        /// <summary>
        /// Loads a number of rows into a passed data set.
        /// </summary>
        /// <param name="ds">The dataset to fill</param>
        /// <param name="cmd">The command to use for the number of rows</param>
        /// <param name="strTable">The name of the table to create (if necessary)</param>
        /// <param name="nStart">The index of the first row to return</param>
        /// <param name="cMax">The number of rows to return.</param>
        void FillDataSet(System.Data.DataSet ds, System.Data.IDbCommand cmd, string strTable, int nStart, int cMax);

        /// <summary>
        /// Clears all connection pools for the current database type.
        /// </summary>
        void ClearAllPools();

        /// <summary>
        /// Clears the connection pool for the specified connection.
        /// </summary>
        /// <param name="dbConn">The connection to clear the pool.</param>
        void ClearPool(System.Data.IDbConnection dbConn);

        /// <summary>
        ///  Set fetching size for a command.
        /// </summary>
        /// <param name="cmd">The command to set fetchsize</param>
        /// <param name="rowsOrSize">true if rowsToFetchOrFetchSize mean rows, false if it means size</param>
        /// <param name="rowsToFetchOrFetchSize">Number of rows or size to fetch per round trip to the server</param>
        void SetCmdFetchSize(System.Data.IDbCommand cmd, bool rowsOrSize, int rowsToFetchOrFetchSize);

        /// <summary>
        /// Each bulk operation is paired with an Is...Supported query. Check it before calling the
        /// matching Bulk method, because an implementation may not offer that path.
        /// </summary>
        bool IsBulkCopySupported();
        void BulkCopy(System.Data.IDbConnection conn, string tableName, System.Data.DataTable dataTable);
        /// <summary>
        /// The rowState overload copies only the DataTable rows in that state, as with DataRowState
        /// filtering in ADO.NET.
        /// </summary>
        void BulkCopy(System.Data.IDbConnection conn, string tableName, System.Data.DataTable dataTable, System.Data.DataRowState rowState);
        /// <summary>
        /// Overload that runs the copy inside the given transaction.
        /// </summary>
        void BulkCopy(System.Data.IDbConnection conn, System.Data.IDbTransaction trans, string tableName, System.Data.DataTable dataTable);

        bool IsBulkInsertSupported();
        void BulkInsert(System.Data.IDbConnection conn, System.Data.IDbTransaction trans, SimphonyUtilities.Settings.BulkTable bulkTable);

        bool IsBulkUpdateSupported();
        /// <summary>
        /// whereColumns names the columns used to match each row of bulkTable to the row it
        /// updates.
        /// </summary>
        void BulkUpdate(System.Data.IDbConnection conn, System.Data.IDbTransaction trans, SimphonyUtilities.Settings.BulkTable bulkTable, string[] whereColumns);

        bool IsBulkDeleteSupported();
        void BulkDelete(System.Data.IDbConnection conn, System.Data.IDbTransaction trans, SimphonyUtilities.Settings.BulkTable bulkTable);

    } // End interface IDbHelper

} // End namespace RENRILIO.Data.Sql.DatabaseHelper
