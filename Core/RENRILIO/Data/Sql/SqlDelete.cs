/*
 * Builds and runs a parameterized DELETE on one table through a DatabaseConnection. The
 * constructors decide whether this object owns the connection, when it is made here from settings,
 * or borrows one the caller keeps. Create binds a single command to that connection, its timeout
 * and an optional transaction. Run then builds the WHERE text, adds the key parameters, executes,
 * closes an owned connection and raises the static after-delete handler.
 */
using System;
using System.Data;
using RENRILIO.Common;
using System.Text;
using SimphonyUtilities.Settings;

namespace RENRILIO.Data.Sql
{
	public class SqlDelete
	{
        public static EventHandler AfterDeleteHandler;

		private string		m_tableName;
        private DatabaseConnection m_db;
        private IDbCommand m_cmd;
        /// <summary>
        /// True only when the connection was created from settings. Run then closes it after
        /// executing, whether the delete succeeded or failed.
        /// </summary>
        private bool m_closeDb;

        public SqlDelete(string tableName, DatabaseSettings dbSettings)
        {
            m_closeDb = true;
            Create(tableName, new DatabaseConnection(dbSettings), null);
        }

        public SqlDelete(string tableName, DatabaseConnection db)
        {
            m_closeDb = false;
            Create(tableName, db, null);
        }

        public SqlDelete(string tableName, DatabaseConnection db, IDbTransaction trans)
        {
            m_closeDb = false;
            Create(tableName, db, trans);
        }


        private void Create(string tableName, DatabaseConnection db, IDbTransaction trans)
        {
            m_db = db;
            m_cmd = m_db.GetDbCommand();
            m_cmd.Connection = m_db.Connection;
            m_cmd.CommandTimeout = m_db.DbSettings.mCmdTimeout;
            // A null transaction leaves the command outside any transaction.
            m_cmd.Transaction = trans;

            m_tableName = tableName;
        }


		/// <summary>
		/// run delete sql, specify two ids, and corresponding ID field names
		/// ID field name can be empty string if no ID pairs specified
		/// </summary>
		public void Run(string idField, long id, string idField2, long id2)
		{
            StringBuilder sb = new StringBuilder("DELETE ");

            // Example: Run("Id", 5) gives "DELETE table WHERE Id = " plus the helper's placeholder
            // for Key1, which is bound to 5.
            sb.AppendFormat("{0} WHERE {1} = ", m_tableName, idField);
            sb.Append(m_db.GetReplaceableParm("Key1"));
            m_db.AddCmdParam(m_cmd, "Key1", id);
            // An empty second field name skips the second condition, so id2 is ignored. A null
            // name throws here.
            if (idField2.Length > 0)
            {
                sb.AppendFormat(" AND {0} = ", idField2);
                sb.Append(m_db.GetReplaceableParm("Key2"));
                m_db.AddCmdParam(m_cmd, "Key2", id2);
            }

            m_cmd.CommandText = sb.ToString();

            if (DatabaseConnection.SqlLoggingEnabled)
			    Log.Write("SqlDelete: " + m_cmd.CommandText);

            try
            {
                m_cmd.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                // Only the message is kept, and an owned connection is closed before rethrowing.
                SqlException sqle = new SqlException(e.Message, m_db.DbSettings);
                if (m_closeDb)
                {
                    m_db.Close();
                }
                throw sqle;
            }

            if (m_closeDb)
            {
                m_db.Close();
            }

			// The handler fires only after a successful delete, with null sender and arguments.
			if (AfterDeleteHandler!=null) AfterDeleteHandler(null, null);
		}

		/// <summary>
		/// run delete sql without ID field pairs
		/// </summary>
        public void Run(string idField, long id)
        {
            Run(idField, id, "", 0);
        }
    }
}
