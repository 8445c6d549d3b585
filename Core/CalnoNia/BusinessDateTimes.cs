/*
 * Holds a HierStrucId with a business date and two pairs of start and end times; the constructor
 * sets the id to 0 and every date to DateTime.MinValue.
 */
using System;
using RENRILIO.Data.Sql;
using SimphonyUtilities.Settings;

namespace CalnoNia
{
	public class BusinessDateTimes
	{
		public long HierStrucId;
		public DateTime BusinessDate;
		public DateTime StartTime;
		public DateTime EndTime;
		public DateTime LocalStartTime;
		public DateTime LocalEndTime;

		public BusinessDateTimes()
		{
			HierStrucId = 0;
			BusinessDate = DateTime.MinValue;
			StartTime = DateTime.MinValue;
			EndTime = DateTime.MinValue;
			LocalStartTime = DateTime.MinValue;
			LocalEndTime = DateTime.MinValue;
		}
	}

}
