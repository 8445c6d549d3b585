/*
 * Records that a workstation has checked in by upserting its row in WORKSTATION_STATE. It first
 * tries an update keyed on WorkstationID and inserts a new row only when no row was changed. Any
 * exception is logged, and the method then returns false instead of throwing.
 */
using System;
using System.Data;
using RENRILIO.Data.Sql;

namespace CalnoNia
{
   public class WorkstationUtils
   {
      public static bool UpdateStatus(DatabaseConnection conn, String strVersion, string strOtherState, int nWorkstation)
      {
         try
         {
            SqlUpdate sqlUpdate = new SqlUpdate(conn, "WORKSTATION_STATE");
            // Stamped with local server time, not UTC.
            sqlUpdate.Add("LastContactTime", DateTime.Now);
            // A null version or other-state leaves the existing column untouched on update and is
            // left out of the insert.
            if (strVersion != null)
            {
               sqlUpdate.Add("Version", strVersion);
            }
            if (strOtherState != null)
            {
               sqlUpdate.Add("OtherState", strOtherState);
            }
            // Both fields are cleared to null on every check-in.
            sqlUpdate.Add("MessageQueueCount", null);
            sqlUpdate.Add("PlaybackRejectedTime", null);
            
            sqlUpdate.Run("WorkstationID", nWorkstation);
            // Zero affected rows means this workstation has no state row yet, so the same values
            // are inserted together with its ID.
            if (sqlUpdate.RowsAffected == 0)
            {
               SqlInsert sqlInsert = new SqlInsert("WORKSTATION_STATE", conn);
               sqlInsert.Add("WorkstationID", nWorkstation);
               sqlInsert.Add("LastContactTime", DateTime.Now);
               sqlInsert.Add("MessageQueueCount", null);
               sqlInsert.Add("PlaybackRejectedTime", null);
               if (strVersion != null)
               {
                  sqlInsert.Add("Version", strVersion);
               }
               if (strOtherState != null)
               {
                  sqlInsert.Add("OtherState", strOtherState);
               }
               sqlInsert.RunNoId();
            }
            return true;
         }
         catch (Exception e)
         {
            LogUtils.Log("Exception in WorkstationUtils.UpdateStatus : {0}", e.Message);
         }
         return false;
      }
   }
}
