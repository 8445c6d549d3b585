/*
 * Loads the password policy from PASSWORD_PARAMETER for the top-level node of the hierarchy with
 * HierType 1. The static Read runs the query and hands the positioned reader to the instance Read,
 * which maps columns by position, so the select list order and the field order must match.
 */
using System.Data;
using RENRILIO.Data.Sql;

namespace Simphony.Common.UserAuthentication
{
	public class PasswordParameter
	{
		public short ValidDays;
		public short MinimumLength;
		public short ReuseCount;
		public bool ReqLetterAndNum;
		public int MaxFailedLogins;

		public static PasswordParameter Read(DatabaseConnection db, IDbTransaction trans)
		{
			PasswordParameter par = new PasswordParameter();
			string sql = 
				@"select ValidDays, MinimumLength, ReuseCount, ReqLetterAndNum, MaxFailedLogins from PASSWORD_PARAMETER 
                              where HierStrucID in 
                                    (select hs.HierStrucID from HIERARCHY_STRUCTURE hs 
                                          join HIERARCHY h on hs.HierID = h.HierID 
                                        where hs.ParentHierStrucID is null and h.HierType=1)";

			IDataReader rs = db.ExecuteReaderSql(sql, trans);
			try
			{
				// If several rows match, only the first is used.
				rs.Read();
				par.Read(rs, db);
			}
			finally
			{
				rs.Close();
			}

			return par;
		}

		/// <summary>
		/// Read in the current PasswordParameter from the first row of rs.
		/// </summary>
		/// <param name="rs"></param>
		/// <param name="db"></param>
		public void Read(IDataReader rs, DatabaseConnection db)
		{
			// Columns are taken in select-list order. A ReuseCount of 0 or less skips the history
			// check in Password.SetCurrentPassword.
			int pos = 0;
			ValidDays = db.GetInt16(rs, pos++);
			MinimumLength = db.GetInt16(rs, pos++);
			ReuseCount = db.GetInt16(rs, pos++);
			ReqLetterAndNum = db.GetBoolean(rs, pos++);
			MaxFailedLogins = db.GetInt32(rs, pos++);
		}
	}
}
