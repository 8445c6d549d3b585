/*
 * Declares a class that has no state and only a parameterless constructor.
 */
namespace RENRILIO.Data.Sql
{
	public class SqlDeleteException
	{
		public SqlDeleteException()
		{}
	}
}
