using System;
using System.Data;
using System.Collections;

using SimphonyUtilities.Settings;
using RENRILIO.Data.Sql.DatabaseHelper;

namespace RENRILIO.Data.Sql
{
	/// <summary>
	/// SqlSelect class
	/// </summary>
	/// 
	public class SqlSelect
	{
		private DatabaseConnection m_db;
		private IDbCommand m_cmd;
		private IDbTransaction m_trans;
		private ArrayList m_names;
		private bool m_closeDb;

		/// <summary>
		/// Owns the connection it creates from settings, so the reader Execute returns closes it;
		/// a connection passed in is left open for the caller.
		/// </summary>
		public SqlSelect( DatabaseSettings dbSettings )
		{
			m_closeDb = true;
			Initialize( new DatabaseConnection( dbSettings ), null );
		}

		public SqlSelect( DatabaseConnection db )
		{
			m_closeDb = false;
			Initialize( db, null );
		}
		public SqlSelect( DatabaseConnection db, IDbTransaction trans )
		{
			m_closeDb = false;
			Initialize( db, trans );
		}
		public string CommandText
		{
			get
			{
				return m_cmd.CommandText;
			}
			set
			{
				m_cmd.CommandText = value;
			}
		}
		/// <summary>
		/// The command is bound to the connection and the optional transaction, with the timeout
		/// taken from the connection's settings.
		/// </summary>
		private void Initialize( DatabaseConnection db, IDbTransaction trans )
		{
			m_db = db;
			m_cmd = m_db.GetDbCommand();
			m_cmd.Connection = m_db.Connection;
			m_cmd.Transaction = trans;
			m_cmd.CommandTimeout = db.DbSettings.mCmdTimeout;


			m_trans = trans;
			m_names = new ArrayList();
		}
		public string GetReplaceableParm( string name )
		{
			return m_db.GetReplaceableParm( name );
		}
		public string GetSubstring()
		{
			return m_db.GetSubstring( );
		}

		/// <summary>
		/// The parameter is named after the column, and parameters keep the order in which Add is
		/// called.
		/// </summary>
		public void Add(string sColumn, object obj)
		{
			m_db.AddCmdParam(m_cmd, sColumn, obj);
			m_names.Add(sColumn);
		}
		/// <summary>
		/// Any failure is rethrown as SqlException with the original message and the connection
		/// settings; the original exception is not kept as inner.
		/// </summary>
		public IDataReader Execute()
		{
			DatabaseSourceType source = m_db.DataBaseSource;
			IDataReader reader = null;
			try
			{
				// An owned connection stays open for the reader and closes when it is closed.
				reader = m_closeDb ? m_cmd.ExecuteReader( CommandBehavior.CloseConnection ) : m_db.ExecuteReaderCmd( m_cmd );
			}
			catch (Exception ex) 
			{
				SqlException dce = new SqlException( ex.Message, m_db.DbSettings );
				throw dce;
			}
			finally
			{
				if( m_closeDb && reader == null )
				{
					m_db.Close();
				}
			}
			return reader;
		}
		public bool BindByName
		{
			get 
			{
				return m_db.GetBindByName( m_cmd );
			}
			set
			{
				m_db.SetBindByName( m_cmd, value );
			}
		}
	}
}
