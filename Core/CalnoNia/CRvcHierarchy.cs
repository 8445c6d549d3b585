using System;
using System.Data;
using RENRILIO.Data.Sql;

namespace CalnoNia
{
    public class CRvcHierarchy
    {
        /// <summary>
        /// The enterprise root: the HIERARCHY_STRUCTURE row with no parent whose HIERARCHY row has
        /// HierType 1. Returns 0 when there is none.
        /// </summary>
        public static long GetEnterpriseHierStrucID(DatabaseConnection conn)
        {
            string sql = "select hs.HierStrucID from HIERARCHY_STRUCTURE hs"
                       + " join HIERARCHY h on hs.HierID = h.HierID"
                       + " where hs.ParentHierStrucID is null and h.HierType = 1";

            using (IDbCommand cmd = DbUtils.CreateCommandWithParam(conn, sql))
            {
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    return reader.Read() ? DbUtils.GetInt64(reader, 0) : 0L;
                }
            }
        }
    }
}
