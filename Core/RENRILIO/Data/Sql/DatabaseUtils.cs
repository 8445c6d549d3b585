/*
 * Adds optional filters to an SqlSelect. Each helper appends an "and" condition with a positional
 * ? marker, plus the matching parameter, only when a value is given. Empty strings and ints of
 * zero or less add nothing.
 */
namespace RENRILIO.Data.Sql
{
	/// <summary>
	/// DatabaseUtils class
	/// </summary>
	public class DatabaseUtils
	{
		public static void AddEqualsClause( SqlSelect select, string name, string val)
		{
			// val must not be null, or Length throws.
			if( val.Length > 0 )
			{
				select.CommandText += " and " + name + " = ? ";
				select.Add( name, val );
			}
		}
		public static void AddEqualsClause( SqlSelect select, string name, int val)
		{
			if( val > 0 )
			{
				select.CommandText += " and " + name + " = ? ";
				select.Add( name, val );
			}
		}
		public static void AddLikeClause( SqlSelect select, string name, string val)
		{
			if( val.Length > 0 )
			{
				select.CommandText += " and " + name + " like ? ";
				// The value is wrapped for a contains match, so "ab" becomes "%ab%".
				select.Add( name, "%" + val + "%" );
			}
		}
	}
}
