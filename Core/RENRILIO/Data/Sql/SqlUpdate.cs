/*
 * Builds and runs one UPDATE of the collected columns for the row whose id column matches, and
 * optionally its LangId, for SQL Server (@ markers) or Oracle (: markers). Add, AddZ and
 * AddNullImage register a parameter through the connection and record the column name. Run then
 * adds the key parameters and builds the SET list in the same order. The statement's row count is
 * stored in RowsAffected. A connection created from settings is closed after the run or on
 * failure, while one passed in stays open. AfterUpdateHandler is called with a null sender and
 * null arguments once Run finishes.
 */
using System;
using System.Data;
using System.Collections;

using SimphonyUtilities.Settings;

namespace RENRILIO.Data.Sql
{
	/// <summary>
	/// SqlUpdate class
	/// </summary>
	public class SqlUpdate
	{
		/// <summary>
		/// Static, so a handler set here is called after updates from every instance.
		/// </summary>
		public static EventHandler 		AfterUpdateHandler;	// fired after Update statement is executed

		/// <summary>
		/// Stays 0 until a run succeeds, then holds the count returned by ExecuteNonQuery, which is
		/// 0 when no row has the id.
		/// </summary>
		public int			RowsAffected;

		private string		m_sTableName;
		/// <summary>
		/// true only for the settings constructor, which created the connection itself.
		/// </summary>
		private bool		m_dbAllocatedHere;
		private DatabaseConnection m_db;
		private IDbCommand 	m_cmd;
		
		private ArrayList	m_names;

		public SqlUpdate(string sTableName, DatabaseSettings dbSettings)
		{
			m_dbAllocatedHere = true;
			Initialize( new DatabaseConnection( dbSettings ), null, sTableName );
		}
		public SqlUpdate(DatabaseConnection db, string sTableName)
		{
			m_dbAllocatedHere = false;
			Initialize( db, null, sTableName );
		}
		public SqlUpdate( DatabaseConnection db, IDbTransaction trans, string sTableName)
		{
			m_dbAllocatedHere = false;
			Initialize( db, trans, sTableName );
		}
		
		private void Initialize( DatabaseConnection db, IDbTransaction trans, string sTableName )
		{
			m_db = db;
			m_cmd = m_db.GetDbCommand();
			m_cmd.Connection = m_db.Connection;
			m_cmd.CommandTimeout = m_db.DbSettings.mCmdTimeout;
			// Without a transaction, the command's Transaction is left as the provider set it.
			if( trans != null )
			{
				m_cmd.Transaction = trans;
			}
			m_sTableName = sTableName;
			m_names = new ArrayList();			
		}
		public void Add( string sColumn, object obj)
		{
			m_db.AddCmdParam( m_cmd, sColumn, obj );
			m_names.Add( sColumn );
		}
		/// <summary>
		/// The parameter comes from the connection's own AddNullImage; the column is recorded just
		/// as Add records it.
		/// </summary>
		public void AddNullImage( string sColumn)
		{
			m_db.AddNullImage( m_cmd, sColumn );
			m_names.Add( sColumn );
		}
		/// <summary>
		/// A zero is passed to Add as null instead of 0.
		/// </summary>
		public void AddZ( string sColumn, int val)
		{
			if( val == 0 )
			{
				Add(sColumn, null); 
				return;
			}
			Add(sColumn, val); 
		}
		/// <summary>
		/// Both null and "" are passed to Add as null.
		/// </summary>
		public void AddZ( string sColumn, string val)
		{
			if( val == null || val.Length == 0 )
			{
				Add(sColumn, null); 
				return;
			}
			Add(sColumn, val); 
		}

		// add decimal values
		public void AddZ( string sColumn, decimal val)
		{
			if( val == 0 )
			{
				Add(sColumn, null); 
				return;
			}
			Add(sColumn, val); 
		}

		/// <summary>
		/// Int32.Parse runs before the try, so a langId that is not a whole number throws
		/// FormatException, not SqlException, and an owned connection is not closed.
		/// </summary>
		public void Run( string sIdField, long nId, string langId )
		{
			// The key parameters are added after the column parameters, matching the order of the
			// markers in the statement, so positional binding still lines up.
			m_db.AddCmdParam( m_cmd, "SimSqlUpdKey", nId );
			m_db.AddCmdParam( m_cmd, "SimSqlUpdLang", Int32.Parse(langId) );

			if( m_db.DataBaseSource == DatabaseSourceType.SqlServer )
			{
				try 
				{
					string sStmt = "update " + m_sTableName + " set ";
					for(int i = 0; i < m_names.Count; i++)
					{
						if( i > 0 ) sStmt += ",";
						sStmt += m_names[i] + "=@" + m_names[i];						
					}
					// For table T, columns A and B and id field ID: "update T set A=@A,B=@B where
					// ID=@SimSqlUpdKey and LangId=@SimSqlUpdLang".
					sStmt += " where " + sIdField + "=@" + "SimSqlUpdKey and LangId=@SimSqlUpdLang";
					m_cmd.CommandText = sStmt;
					if( DatabaseConnection.SqlLoggingEnabled ) { Common.Log.Write("SqlUpdate: " + sStmt); }
			
					RowsAffected = m_cmd.ExecuteNonQuery();
					if( m_dbAllocatedHere ) 
					{
						m_db.Close();
					}
				}
				catch (Exception ex) 
				{
					// Only the message is kept; an owned connection is closed before the throw,
					// and the handler is not called.
					SqlException dce = new SqlException( ex.Message, m_db.DbSettings );
					if( m_dbAllocatedHere ) 
					{
						m_db.Close();
					}
					throw dce;
				}
			}
			else if( m_db.DataBaseSource == DatabaseSourceType.Oracle )
			{
				try 
				{
					string sStmt = "update " + m_sTableName + " set ";
					for(int i = 0; i < m_names.Count; i++)
					{
						if( i > 0 ) sStmt += ",";
						sStmt += m_names[i] + " = :" + m_names[i];						
					}
					// The Oracle form of the same statement: "update T set A = :A,B = :B where ID
					// = :SimSqlUpdKey and LangId = :SimSqlUpdLang".
					sStmt += " where " + sIdField + " = :" + "SimSqlUpdKey and LangId = :" + "SimSqlUpdLang";
					m_cmd.CommandText = sStmt;
					if( DatabaseConnection.SqlLoggingEnabled ) { Common.Log.Write("SqlUpdate: " + sStmt); }
			
					RowsAffected = m_cmd.ExecuteNonQuery();
					if( m_dbAllocatedHere ) 
					{
						m_db.Close();
					}
				}
				catch (Exception ex) 
				{
					SqlException dce = new SqlException( ex.Message, m_db.DbSettings );
					if( m_dbAllocatedHere ) 
					{
						m_db.Close();
					}
					throw dce;
				}
			}

			// Also reached when the source is neither SqlServer nor Oracle, in which case no
			// statement ran.
			if (AfterUpdateHandler != null) AfterUpdateHandler(null, null);
		}
		/// <summary>
		/// The same as the overload above, but without the LangId condition.
		/// </summary>
		public void Run( string sIdField, long nId )
		{
			m_db.AddCmdParam( m_cmd, "SimSqlUpdKey", nId );

			if( m_db.DataBaseSource == DatabaseSourceType.SqlServer )
			{
				try 
				{
					string sStmt = "update " + m_sTableName + " set ";
					for(int i = 0; i < m_names.Count; i++)
					{
						if( i > 0 ) sStmt += ",";
						sStmt += m_names[i] + "=@" + m_names[i];						
					}
					// For id field ID this ends the statement with "where ID=@SimSqlUpdKey".
					sStmt += " where " + sIdField + "=@" + "SimSqlUpdKey";
					m_cmd.CommandText = sStmt;
					if( DatabaseConnection.SqlLoggingEnabled ) { Common.Log.Write("SqlUpdate: " + sStmt); }
					RowsAffected = m_cmd.ExecuteNonQuery();
					if( m_dbAllocatedHere ) 
					{
						m_db.Close();
					}
				}
				catch (Exception ex) 
				{
					SqlException dce = new SqlException( ex.Message, m_db.DbSettings );
					if( m_dbAllocatedHere ) 
					{
						m_db.Close();
					}
					throw dce;
				}
			}
			else if( m_db.DataBaseSource == DatabaseSourceType.Oracle )
			{
				try 
				{
					string sStmt = "update " + m_sTableName + " set ";
					for(int i = 0; i < m_names.Count; i++)
					{
						if( i > 0 ) sStmt += ",";
						sStmt += m_names[i] + " = :" + m_names[i];						
					}
					sStmt += " where " + sIdField + " = :" + "SimSqlUpdKey";
					m_cmd.CommandText = sStmt;
					if( DatabaseConnection.SqlLoggingEnabled ) { Common.Log.Write("SqlUpdate: " + sStmt); }

					RowsAffected = m_cmd.ExecuteNonQuery();
					if( m_dbAllocatedHere ) 
					{
						m_db.Close();
					}
				}
				catch (Exception ex) 
				{
					SqlException dce = new SqlException( ex.Message, m_db.DbSettings );
					if( m_dbAllocatedHere ) 
					{
						m_db.Close();
					}
					throw dce;
				}
			}

			// Called even when no statement ran because the source type matched neither branch.
			if (AfterUpdateHandler != null) AfterUpdateHandler(null, null);
		}
		/// <summary>
		/// The command is disposed even when Run throws, so the instance is not used again
		/// afterwards.
		/// </summary>
		public void RunDispose( string sIdField, long nId )
		{
			try 
			{
				Run( sIdField, nId );
			}
			finally
			{
				if( m_cmd != null )
				{
					m_cmd.Dispose();
				}
			}
		}
	}
}
