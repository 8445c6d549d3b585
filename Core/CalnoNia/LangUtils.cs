/*
 * Looks up the LangID stored for language index 1 of a hierarchy in LANGUAGE_PROPERTY.
 */
using System;
using System.Data;
using System.Text;

using RENRILIO.Data;
using RENRILIO.Data.Sql;

namespace CalnoNia
{
	/// <summary>
	/// Summary description for LangUtils.
	/// </summary>
	public class LangUtils
	{
		private const string m_wszLangIndex   = "LangIndex";
		private const string m_wszHierStrucID = "HierStrucID";
		private const string m_wszLangID  = "LangID";

		/// <summary>
		/// Returns the LangID of the row with LangIndex 1 for nHierStrucID, or 0 when there is no
		/// such row. Only the first row read is used.
		/// </summary>
		public static int GetBaseLangID( DatabaseConnection conn, long nHierStrucID )
		{
			int nLangID; 
	
			SqlSelect sqlSelect = new SqlSelect(conn);
			StringBuilder sb = new StringBuilder( 
				@"SELECT LangID FROM LANGUAGE_PROPERTY WHERE LangIndex = " );
			sb.Append(sqlSelect.GetReplaceableParm(m_wszLangIndex));
			sb.Append(" AND HierStrucID = ");
			sb.Append(sqlSelect.GetReplaceableParm(m_wszHierStrucID));
			sqlSelect.Add(m_wszLangIndex, Convert.ToInt32(1) );
			sqlSelect.Add(m_wszHierStrucID, nHierStrucID );
			sqlSelect.CommandText = sb.ToString();

			// The wrapper reads the column by name, so the query must keep selecting it as LangID.
			DataReader reader = new DataReader( conn, sqlSelect.Execute() );
			if (reader.Reader.Read()) {
				nLangID = reader.GetInt32( m_wszLangID );
			}
			else {
				nLangID = 0;
			}
			reader.Reader.Close();

			return nLangID;
		}
	}
}
