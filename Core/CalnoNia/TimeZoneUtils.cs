/*
 * Looks up the time-zone index stored in PROPERTY.TZIndex, starting from either a hierarchy node
 * or an organization and location pair. Each method runs one parameterised query and reads only
 * the first column of the first row. It returns 0 when no row matches, so callers cannot tell a
 * missing match from a stored index of 0.
 */
using System;
using RENRILIO.Data.Sql;
using System.Data;

namespace CalnoNia
{
	public class TimeZoneUtils
	{
		public static int PropertyTimeZone( DatabaseConnection simconn, long hierStrucID )
		{
			int timeZone = 0;

			// Walks from the given node (v) to its property-level node (vprop, matched through
			// v.PropHierStrucId) and then to that node's PROPERTY row.
			string sql = "SELECT p.TZIndex, v.PropHierStrucId FROM PROPERTY p" + 
							" INNER JOIN V_HIERARCHY vprop ON p.PropertyId = vprop.PropertyId" + 
							" INNER JOIN V_HIERARCHY v ON v.PropHierStrucId = vprop.HierStrucId " +
							" WHERE v.HierStrucId = @hierStrucID";

			using ( IDbCommand dbcmd = DbUtils.CreateCommandWithParam( simconn, sql ))
			{
				DbParams dbParams = new DbParams( simconn.DataBaseSource );
				dbParams.AddAndSet( dbcmd, "hierStrucID", DbType.Int64, hierStrucID );

				using ( IDataReader reader = dbcmd.ExecuteReader(  ))
				{
					// Only the first row is read, so if several rows match, whichever one the
					// database returns first decides the result.
					if ( reader.Read(  ))
					{
						timeZone = DbUtils.GetInt32( reader, 0 );
					}
				}


			}

			return timeZone;
		}

      public static int LocationTimeZone(DatabaseConnection simconn, long orgID, long locID)
      {
         int timeZone = 0;

         // The netvupoint_config row for this organization and location gives a hierarchy node,
         // and that node's PropertyId selects the PROPERTY row.
         string sql = "SELECT p.TZIndex from netvupoint_config c" +
                  " join V_HIERARCHY v ON v.HierStrucId = c.HierStrucId " +
                  " join PROPERTY p ON p.propertyid = v.propertyid" +
                  " where organizationid = @orgID and locationid = @locID";

         using (IDbCommand dbcmd = DbUtils.CreateCommandWithParam(simconn, sql))
         {
            DbParams dbParams = new DbParams(simconn.DataBaseSource);
            dbParams.AddAndSet(dbcmd, "orgID", DbType.Int64, orgID);
            dbParams.AddAndSet(dbcmd, "locID", DbType.Int64, locID);

            using (IDataReader reader = dbcmd.ExecuteReader())
            {
               if (reader.Read())
               {
                  timeZone = DbUtils.GetInt32(reader, 0);
               }
            }


         }

         return timeZone;
      }
   }
}
