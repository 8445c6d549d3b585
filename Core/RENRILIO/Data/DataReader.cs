/*
 * Reads columns of the current row by name from a wrapped IDataReader, and gives a fixed default
 * instead of failing when the value is database NULL: 0, "", false, DateTime.MinValue or character
 * 0. The connection passed in is used only to check the database source. For Oracle, the Int32,
 * Int16 and bool getters parse the value's text. GetInt8 and GetInt64 parse text for every source.
 * The caller positions Reader, for example with Read, before calling any getter.
 */
using System;
using System.Data;
using RENRILIO.Data.Sql;

namespace RENRILIO.Data
{
	/// <summary>
	/// Summary description for DataReader.
	/// </summary>
	public class DataReader
	{
		/// <summary>
		/// Public so that callers can advance it themselves; every getter reads whatever row it is
		/// on at the time.
		/// </summary>
		public IDataReader Reader;

		/// <summary>
		/// The column is looked up by name first, so an unknown name fails before the NULL test is
		/// reached.
		/// </summary>
		public bool IsFieldNull( string columnName )
		{
			int ord = Reader.GetOrdinal( columnName );
			return Reader.IsDBNull( ord );
		}

		/// <summary>
		/// Read only to compare DataBaseSource with Oracle in the integer and bool getters.
		/// </summary>
		RENRILIO.Data.Sql.DatabaseConnection m_db;


		public DataReader( DatabaseConnection db, IDataReader reader )
		{
			m_db = db;
			Reader = reader;
		}


		public Int32 GetInt32( string columnName )
		{
			int ord = Reader.GetOrdinal(columnName);
			if (Reader.IsDBNull(ord)) 
			{
				return 0;
			}
			// On Oracle the value's text form is parsed, so the provider's own type for the column
			// need not be Int32; text with a fraction, or outside the Int32 range, makes Parse
			// throw.
			if( m_db.DataBaseSource == SimphonyUtilities.Settings.DatabaseSourceType.Oracle )
			{
				string reader = Reader[columnName].ToString();
				return System.Int32.Parse( reader );
			}
			return Reader.GetInt32(ord);
		}

		public Int16 GetInt16( string columnName )
		{
			int ord = Reader.GetOrdinal(columnName);
			if (Reader.IsDBNull(ord)) 
			{
				return 0;
			}
			if( m_db.DataBaseSource == SimphonyUtilities.Settings.DatabaseSourceType.Oracle )
			{
				string reader = Reader[columnName].ToString();
				return System.Int16.Parse( reader );
			}
			return Reader.GetInt16(ord);
		}

		/// <summary>
		/// Parses the text for every source: the text must fit Int16 (for example "12" gives 12)
		/// before it is cast to byte.
		/// </summary>
		public Byte GetInt8( string columnName )
		{
			int ord = Reader.GetOrdinal(columnName);
			if (Reader.IsDBNull(ord)) 
			{
				return 0;
			}
			string reader = Reader[columnName].ToString();
			return (byte)(System.Int16.Parse( reader ));
		}


		/// <summary>
		/// Parses the text form for every source; "123" gives 123, and text that is not a whole
		/// number makes Parse throw.
		/// </summary>
		public Int64 GetInt64( string columnName )
		{
			int ord = Reader.GetOrdinal(columnName);
			if (Reader.IsDBNull(ord)) 
			{
				return 0;
			}
			string reader = Reader[columnName].ToString();
			return Int64.Parse( reader );
		}

		public string GetString( string columnName )
		{
			int ord = Reader.GetOrdinal(columnName);
			if (Reader.IsDBNull(ord)) 
			{
				return "";
			}
			return Reader.GetString(ord);
		}

		public DateTime GetDateTime( string columnName )
		{
			int ord = Reader.GetOrdinal(columnName);
			if (Reader.IsDBNull(ord)) 
			{
				// A default DateTime is DateTime.MinValue, midnight of 1 January of year 1.
				return new DateTime(); // 0
			}
			return Reader.GetDateTime(ord);
		}

		public bool GetBool( string columnName )
		{
			int ord = Reader.GetOrdinal(columnName);
			if (Reader.IsDBNull(ord)) 
			{
				return false;
			}
			// On Oracle the text is parsed as Int32: 0 gives false and any other number gives
			// true, so "1" and "-1" both give true.
			if( m_db.DataBaseSource == SimphonyUtilities.Settings.DatabaseSourceType.Oracle )
			{
				string strReader = Reader[columnName].ToString();
				int iReader = System.Int32.Parse( strReader );
				return (iReader == 0 ? false : true );
			}
			return Reader.GetBoolean(ord);
		}

		public char GetChar( string columnName )
		{
			int ord = Reader.GetOrdinal(columnName);
			if (Reader.IsDBNull(ord)) 
			{
				return (char)0;
			}
			return Reader.GetChar( ord );
		}

		public double GetDouble( string columnName )
		{
			int ord = Reader.GetOrdinal(columnName);
			if (Reader.IsDBNull(ord)) 
			{
				return 0;
			}
			return Reader.GetDouble( ord );
		}
		/// <summary>
		/// Reads a float and widens it to double.
		/// </summary>
		public double GetFloat( string columnName )
		{
			int ord = Reader.GetOrdinal(columnName);
			if (Reader.IsDBNull(ord)) 
			{
				return 0;
			}
			return Reader.GetFloat( ord );
		}

		public decimal GetDecimal( string columnName )
		{
			int ord = Reader.GetOrdinal(columnName);
			if (Reader.IsDBNull(ord)) 
			{
				return 0;
			}
			return Reader.GetDecimal( ord );
		}

		/// <summary>
		/// For a NULL column it reports 0 bytes copied and leaves the buffer unchanged.
		/// </summary>
		public long GetBytes( string columnName, long dataIndex, byte[] buffer, int bufferIndex, int length )
		{
			int ord = Reader.GetOrdinal(columnName);
			if (Reader.IsDBNull(ord)) 
			{
				return 0;
			}
			return Reader.GetBytes( ord, dataIndex, buffer, bufferIndex, length );
		}

	}
}
