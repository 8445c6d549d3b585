using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using RENRILIO.Data.Sql;

namespace CalnoNia
{
    /// <summary>
    /// Command and reader helpers shared by the CalnoNia classes. SQL is written with @name
    /// markers; on Oracle they are rewritten to the :name form that DbParams gives the parameters.
    /// The static getters give the type's default for NULL and convert the provider's numeric types.
    /// </summary>
    public class DbUtils
    {
        public static IDbCommand CreateCommandWithParam(DatabaseConnection conn, string sql)
        {
            IDbCommand cmd = conn.CreateCommand();
            cmd.CommandTimeout = conn.DbSettings.mCmdTimeout;

            // Longest names first, so @id is not replaced inside @idx.
            var names = Regex.Matches(sql, @"@(\w+)").Cast<Match>().Select(m => m.Groups[1].Value)
                             .Distinct().OrderByDescending(n => n.Length);
            foreach (string name in names)
            {
                conn.ReplaceSqlParam(name, ref sql);
            }
            cmd.CommandText = sql;
            return cmd;
        }

        public static IDbCommand CreateCommandWithParam(DatabaseConnection conn, IDbTransaction trans, string sql)
        {
            IDbCommand cmd = CreateCommandWithParam(conn, sql);
            cmd.Transaction = trans;
            return cmd;
        }

        /// <summary>
        /// Runs an insert and returns the id it created in table.
        /// </summary>
        public static long RunCommandWithIdentity(IDbCommand cmd, DatabaseConnection conn, IDbTransaction trans, string table)
        {
            if (trans != null)
            {
                cmd.Transaction = trans;
            }
            cmd.ExecuteNonQuery();
            return conn.GetLastIdentity(trans, table);
        }

        public static int GetInt32(IDataReader reader, int i)
        {
            return reader.IsDBNull(i) ? 0 : Convert.ToInt32(reader.GetValue(i));
        }

        public static long GetInt64(IDataReader reader, int i)
        {
            return reader.IsDBNull(i) ? 0L : Convert.ToInt64(reader.GetValue(i));
        }

        public static bool GetBoolean(IDataReader reader, int i)
        {
            return reader.IsDBNull(i) ? false : Convert.ToBoolean(reader.GetValue(i));
        }

        public static string GetString(IDataReader reader, int i)
        {
            return reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i));
        }

        public static byte[] GetBytes(IDataReader reader, int i)
        {
            return reader.IsDBNull(i) ? null : (byte[])reader.GetValue(i);
        }

        /// <summary>
        /// Returns false, with DateTime.MinValue, for NULL.
        /// </summary>
        public static bool GetDateTime(IDataReader reader, int i, out DateTime value)
        {
            value = reader.IsDBNull(i) ? DateTime.MinValue : Convert.ToDateTime(reader.GetValue(i));
            return !reader.IsDBNull(i);
        }
    }
}
