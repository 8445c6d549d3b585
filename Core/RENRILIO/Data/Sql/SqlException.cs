/*
 * Describes a database failure with an ExceptionType category and, where known, the
 * DatabaseSettings that were in use. Constructors that take no type use DCE_DB_EXCEPTION, and
 * constructors that take no settings leave the settings null. Only the overloads that take a
 * message or an inner exception pass them on to the base Exception.
 */
using System;
using SimphonyUtilities.Settings;

namespace RENRILIO.Data.Sql
{
	/// <summary>
	/// SqlException class
	/// </summary>
	public class SqlException : Exception
	{
		public enum ExceptionType
		{
			DCE_DB_EXCEPTION,
			DCE_WRONG_SETTINGS,
			DCE_UNKNOWN_DB_TYPE,
			DCE_NO_CONNECTION,
			DCE_ERROR_LOAD_HELPER,
		}

		private ExceptionType mType;
		private DatabaseSettings mDbSettings;

		/// <summary>
		/// Private, so every instance has to be created with a type, a message or an inner
		/// exception.
		/// </summary>
		private SqlException()
		{}

		/// <summary>
		/// No message is passed, so Message is the base class's default text.
		/// </summary>
		public SqlException( ExceptionType type )
		{
			mType     = type;
			mDbSettings = null;
		}

		public SqlException( ExceptionType type, string strMessage) : base(strMessage)
		{
			mType     = type;
			mDbSettings = null;
		}

		public SqlException( ExceptionType type, DatabaseSettings dbSettings )
		{
			mType     = type;
			mDbSettings = dbSettings;
		}
		
		public SqlException( string strMessage, DatabaseSettings dbSettings ) : base(strMessage)
		{
			mType     = ExceptionType.DCE_DB_EXCEPTION;
			mDbSettings = dbSettings;
		}

		public SqlException( string strMessage, ExceptionType type, DatabaseSettings dbSettings ) : base(strMessage)
		{
			mType     = type;
			mDbSettings = dbSettings;
		}

		public SqlException( string strMessage, ExceptionType type, DatabaseSettings dbSettings, Exception objInner) : base(strMessage, objInner)
		{
			mType     = type;
			mDbSettings = dbSettings;
		}
		
		/// <summary>
		/// Keeps ex as the inner exception and copies its message.
		/// </summary>
		public SqlException( Exception ex, DatabaseSettings dbSettings ) : base(ex.Message, ex)
		{
			mType    = ExceptionType.DCE_DB_EXCEPTION;
			mDbSettings = dbSettings;
		}
	}
}
