/*
 * Collects column and value pairs, then builds and runs one INSERT for SQL Server or Oracle,
 * optionally returning the new row's id. Each Add registers a parameter on the command through the
 * connection and records the column name. RunCmd builds the column list and value markers in the
 * same order the columns were added. An instance built from settings opens its own connection and
 * closes it after the run or on error; one given a connection leaves that connection open. After a
 * successful run the static AfterInsertHandler is called with a null sender and null arguments.
 */
using System;
using System.Data;
using System.Collections;

using SimphonyUtilities.Settings;

namespace RENRILIO.Data.Sql
{
	/// <summary>
	/// SqlInsert class
	/// </summary>
	public class SqlInsert
	{
		/// <summary>
		/// Static, so a handler set here is called after successful inserts from every instance.
		/// </summary>
		public static EventHandler 		AfterInsertHandler;	// fired after Insert statement is executed

		private string		m_tableName;
		private DatabaseConnection m_db;
		private IDbCommand 	m_cmd;
		private IDbTransaction m_trans;
		private ArrayList	m_names;
		/// <summary>
		/// true only for the settings constructor, which created the connection itself.
		/// </summary>
		private bool m_closeDb;

		public SqlInsert(string tableName, DatabaseSettings dbSettings)
		{
			m_closeDb = true;
			Create(tableName, new DatabaseConnection( dbSettings ), null);
		}
		public SqlInsert( string tableName, DatabaseConnection db )
		{
			m_closeDb = false;
			Create(tableName, db, null);
		}
		public SqlInsert( string tableName, DatabaseConnection db, IDbTransaction trans )
		{
			m_closeDb = false;
			Create(tableName, db, trans);
		}
		private void Create( string tableName, DatabaseConnection db, IDbTransaction trans )
		{
			m_db = db;
			m_cmd = m_db.GetDbCommand();
			m_cmd.Connection = m_db.Connection;
			// A null transaction runs the command outside any transaction.
			m_cmd.Transaction = trans;
			m_cmd.CommandTimeout = m_db.DbSettings.mCmdTimeout;


			// Kept so that the Oracle id query can run in the same transaction as the insert.
			m_trans = trans;
			m_tableName = tableName;
			m_names = new ArrayList();
		}
		public void Add(string sColumn, object obj)
		{
			m_db.AddCmdParam( m_cmd, sColumn, obj );
			m_names.Add( sColumn );
		}

		/// <summary>
		/// A zero is passed to Add as null rather than 0, so AddZ("Qty", 0) is the same as
		/// Add("Qty", null).
		/// </summary>
		public void AddZ(string sColumn, int val)
		{
			if( val == 0 )
			{
				Add( sColumn, null ); 
				return;
			}
			Add( sColumn, val ); 
		}

		public void AddZ( string sColumn, long val)
		{
			if( val == 0 )
			{
				Add( sColumn, null ); 
				return;
			}
			Add( sColumn, val ); 
		}

		// add decimal values
		public void AddZ( string sColumn, decimal val)
		{
			if( val == 0 )
			{
				Add( sColumn, null ); 
				return;
			}
			Add( sColumn, val ); 
		}

		/// <summary>
		/// Both null and "" are passed to Add as null.
		/// </summary>
		public void AddZ(string sColumn, string val)
		{
			if( val == null || val.Length == 0 )
			{
				Add( sColumn, null ); 
				return;
			}
			Add(sColumn, val); 
		}
		/// <summary>
		/// Returns the new id, or -1 when no id comes back.
		/// </summary>
		public long Run()
		{
			long id = RunCmd( true, null );
			if( m_closeDb )
			{
				m_db.Close();
			}
			return id;
		}

        public long Run(string strSeq)
        {
            long id = RunCmd(true, strSeq);
			if( m_closeDb )
			{
				m_db.Close();
			}
			return id;
        }

		/// <summary>
		/// Passes false, so SQL Server gets no identity select and Oracle runs no sequence query.
		/// </summary>
		public void RunNoId()
		{
			RunCmd( false, null );
			if( m_closeDb )
			{
				m_db.Close();
			}
		}
		/// <summary>
		/// The command is disposed even when the insert throws, so the instance is not used again
		/// afterwards.
		/// </summary>
		public void RunNoIdDispose()
		{
			try 
			{
				RunNoId();
			}
			finally
			{
				if( m_cmd != null )
				{
					m_cmd.Dispose();
				}
			}
		}
        public long RunDispose(string strSeq)
        {
			try 
			{
				return Run(strSeq);
			}
			finally
			{
                if (m_cmd != null)
                {
                    m_cmd.Dispose();
                }
			}
		}
		/// <summary>
		/// If the source is neither SqlServer nor Oracle, nothing runs, the handler still fires and
		/// -1 is returned.
		/// </summary>
		private long RunCmd( bool fReturnID, string strSeq )
		{
			long id = -1;
			try
			{
				if( m_db.DataBaseSource == DatabaseSourceType.SqlServer )
				{
					// Build command text
				
					// Create populated param value list
					System.Text.StringBuilder paramValues = new System.Text.StringBuilder();

					// Create column names
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					// For table T with columns A and B this builds "insert T (A,B) values
					// (@A,@B)", with the identity select appended when an id is wanted.
					sb.AppendFormat("insert {0} (", m_tableName);

					// Create insert values
					paramValues.Append("values (");
					for (int i = 0; i < m_names.Count; ++i)
					{
						if (i > 0)
						{
							sb.Append(",");
							paramValues.Append(",");
						}
						sb.Append(m_names[i]);
						paramValues.AppendFormat("@{0}", m_names[i]); //Insert parameter markers
					}
					sb.AppendFormat(") {0})", paramValues.ToString());
					// scope_identity gives the identity value generated in the same scope, and
					// ExecuteScalar returns the first column of the first row, which is that id.
					if (fReturnID) 
					{
						// Returns LastInsertId depends of its Definition
						sb.Append("; select scope_identity() as last_id");
					}
					m_cmd.CommandText = sb.ToString();
					if( DatabaseConnection.SqlLoggingEnabled ) { 
						Common.Log.Write("SqlInsert: " + sb); }
			
					object retObj = m_cmd.ExecuteScalar();
					// Without the identity select, or for a table with no identity column, there
					// is no usable value, so the id is -1.
					if (retObj == null || retObj == System.DBNull.Value)
					{
						id = -1;
					}
					else
					{
						id = Convert.ToInt64( retObj );
					}
				}
				else if( m_db.DataBaseSource == DatabaseSourceType.Oracle )
				{
					// Build command text
					string sStmt = "insert into " + m_tableName + " (";
					string sValues = "values (";

					//adding our columns 
					for (int i = 0; i < m_names.Count; i++) 
					{
						if (i > 0) 
						{
							sStmt += ",";
							sValues += ",";
						}
						sStmt += m_names[i];
						sValues += ":" + m_names[i];
					}
					// For table T with columns A and B this gives "insert into T (A,B) values
					// (:A,:B)".
					sStmt += ") " + sValues + ")";

					m_cmd.CommandText = sStmt;
					if( DatabaseConnection.SqlLoggingEnabled ) { Common.Log.Write("SqlInsert: " + sStmt); }
					
					m_cmd.ExecuteNonQuery();

					if( fReturnID )
					{
						string sName;
						// The default sequence is "SEQ_" plus the table name cut to 26 characters,
						// so the sequence name stays within 30 characters.
						if( strSeq == null || strSeq.Length == 0 ) 
						{
							sName = m_tableName;
							if( sName.Length > 26 ) 
							{
								sName = sName.Substring( 0, 26 );
							}
							strSeq = "SEQ_" + sName;
						}

						// A fresh command on the same connection and transaction is needed because
						// CURRVAL returns this session's last NEXTVAL of the sequence; if the
						// session has not called NEXTVAL, Oracle raises an error.
						m_cmd = m_db.GetDbCommand();
						m_cmd.Connection = m_db.Connection;
						m_cmd.Transaction = m_trans;
						m_cmd.CommandText = "SELECT " + strSeq + ".CURRVAL as identityCol FROM DUAL";

						IDataReader dr = m_cmd.ExecuteReader();
						if( dr.Read() )
						{
							string tempString = dr["identityCol"].ToString();
							id = System.Int64.Parse( tempString );
						} 
						else 
						{
							id = -1;
						}

						dr.Close();
					}
				}
			}
			catch (Exception ex) 
			{
				// Only the message is kept. An owned connection is closed before the throw, and
				// the handler is not called.
				SqlException dce = new SqlException( ex.Message, m_db.DbSettings );
                if (m_closeDb)
                {
                    m_db.Close();
                }
				throw dce;
			}
					
			if (AfterInsertHandler != null) AfterInsertHandler(null, null);

			return id;
		}
	}
}
