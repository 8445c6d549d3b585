/*
 * Works out business-day boundaries from a financial calendar. Each hierarchy's weekday start
 * offsets are loaded from FINANCIAL_CALENDAR_HIST into an in-memory cache, and FindMinutes turns
 * them into a minute offset for a date. GetStartEnd joins the offsets of a date and of the next
 * day into local and UTC start and end times. FindStucForDate tests the local date and its
 * neighbours to find the business day that holds a UTC instant, which GetBusDate and GetBusStruc
 * return. A second cache maps a hierarchy to its property hierarchy and time zone index, and each
 * cache is read and written only inside its own lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using RENRILIO.Data;
using RENRILIO.Data.Sql;
using System.Text;

namespace CalnoNia
{
    public class FinancialCalendarHelper
    {
        /// <summary>
        /// Offsets of 720 or more are treated as the start of the business day on the previous
        /// calendar day.
        /// </summary>
        public const int NOON_MINUTES = 720;
        public const int MINUTES_IN_DAY = 1440;
        /// <summary>
        /// FindMinutes loads calendar rows whose EndDate is no more than this many days before the
        /// first date it searches for a hierarchy.
        /// </summary>
        public const int DEFAULT_DAYS_TO_SEARCH_FIN_CAL = 90;
        public const int BUSDATE_REFRESH_INTERVAL = 10;

        
        /// <summary>
        /// One calendar row: DOW comes from the EntryType column, numbered 1 for Monday to 7 for
        /// Sunday, and Minutes from EntryValue, which is minutes after midnight.
        /// </summary>
        private class FinancialCalendar
        {
            public DateTime EndDate;
            public int DOW;
            public int Minutes;
            public FinancialCalendar()
            {
                this.EndDate = DateTime.MinValue;
                this.DOW = 0;
                this.Minutes = 0;
            }
        }

        // parameter to Find* functions to have it retrieve PropHierStrucId
        public const int FIND_PROP_TIME_ZONE = -1;
        /// <summary>
        /// Both sentinels are -1, and the callers treat either one as a request to look up the
        /// property hierarchy and time zone through GetPropertyInfo.
        /// </summary>
        public const int FIND_PROP_HIER_STRUC = -1;

        /// <summary>
        /// Keyed by hierarchy id. The same list can be stored under both a hierarchy and its
        /// property hierarchy.
        /// </summary>
        Dictionary<long, List<FinancialCalendar> > mFinCalCache;
        object mFinCalLock = new object();
        /// <summary>
        /// Maps a hierarchy id to a RvcHier with its property hierarchy and time zone index.
        /// </summary>
        Hashtable mRvcCache = null;
        object mRvcLock = new object();

        public FinancialCalendarHelper() 
        {
            this.mFinCalCache = new Dictionary<long, List<FinancialCalendar>>();
            this.mRvcCache = new Hashtable();
        }

        //-------------------------------------------------------------------------
        // internal function call on the context of webservice
        public void InitCache(DatabaseConnection conn, long hierStrucId, long propHierStrucId, DateTime dtSearch)
        {
            int tzIndex;

            if (propHierStrucId == FIND_PROP_TIME_ZONE)
            {
                tzIndex = 0;
                this.GetPropertyInfo(conn, hierStrucId, out propHierStrucId, out tzIndex);
            }

            List<FinancialCalendar> list = new List<FinancialCalendar>();  
            
            SqlSelect select = new SqlSelect(conn);
            StringBuilder sb = new StringBuilder(
                @"SELECT 
                        EndDate,
                        EntryType,
                        EntryValue
                    FROM 
                        FINANCIAL_CALENDAR_HIST
                    WHERE 
                        EndDate >= ");
            sb.Append(select.GetReplaceableParm("endDate"));
            sb.Append(" AND HierStrucId = ");
            sb.Append(select.GetReplaceableParm("hsid"));
            sb.Append(" ORDER BY EndDate DESC");
            select.CommandText = sb.ToString();
            // Parameters are added after CommandText is set, so the same text in sb can be reused
            // with new values by the fallback query below.
            select.Add("endDate", dtSearch);
            select.Add("hsid", hierStrucId);

            using (IDataReader reader = select.Execute())
            {
                while (reader.Read())
                {
                    FinancialCalendar fc = new FinancialCalendar();
                    DbUtils.GetDateTime(reader, 0, out fc.EndDate);
                    fc.DOW = DbUtils.GetInt32(reader, 1);
                    fc.Minutes = DbUtils.GetInt32(reader, 2);
                    list.Add(fc);
                }
            }

            // Falls back to the property hierarchy's calendar, running the same SQL with a
            // different hsid.
            if (list.Count == 0)
            {
                select = new SqlSelect(conn);
                select.CommandText = sb.ToString();
                select.Add("endDate", dtSearch);
                select.Add("hsid", propHierStrucId);

                using (IDataReader reader = select.Execute())
                {
                    while (reader.Read())
                    {
                        FinancialCalendar fc = new FinancialCalendar();
                        DbUtils.GetDateTime(reader, 0, out fc.EndDate);
                        fc.DOW = DbUtils.GetInt32(reader, 1);
                        fc.Minutes = DbUtils.GetInt32(reader, 2);
                        list.Add(fc);
                    }
                }

                if (list.Count == 0)
                {
                    throw new Exception("Financial calendar not found for HSID " + propHierStrucId.ToString());
                }
                else
                {
                    // Also caches the list under the property hierarchy, so lookups made directly
                    // for it skip the query.
                    lock (this.mFinCalLock)
                    {
                        this.mFinCalCache[propHierStrucId] = list;
                    }
                }
            }

            lock(this.mFinCalLock)
            {
                this.mFinCalCache[hierStrucId] = list;
            }
        }

        //-------------------------------------------------------------------------
        // internal function call on the context of webservice
        private int FindMinutes(DatabaseConnection conn, long hierStrucId, long propHierStrucId, DateTime dtSearch)
        {
            // Returns the start offset in minutes for the business date dtSearch. Among cached
            // rows for its weekday whose EndDate is on or after it, the earliest EndDate
            // wins. With no match the result is 0, which is midnight.
            int tzIndex;

            if (propHierStrucId == FIND_PROP_TIME_ZONE)
            {
                tzIndex = 0;
                this.GetPropertyInfo(conn, hierStrucId, out propHierStrucId, out tzIndex); 
            }

            int minutes = 0;

            List<FinancialCalendar> list = null;

            bool bInitNeeded = false;
            lock (this.mFinCalLock)
            {
                // A list is loaded only once per hierarchy, the first time it is missing; shown
                // code never reloads it.
                bInitNeeded = (this.mFinCalCache.ContainsKey(hierStrucId) == false);
            }

            if (bInitNeeded)
            {
                this.InitCache(conn, hierStrucId, propHierStrucId, dtSearch.AddDays(-FinancialCalendarHelper.DEFAULT_DAYS_TO_SEARCH_FIN_CAL));
            }
            lock (this.mFinCalLock)
            {
                // The key is present here, because InitCache either stores a list for hierStrucId
                // or throws.
                list = this.mFinCalCache[hierStrucId];
            }

            // DayOfWeek numbers Sunday as 0, so Sunday is moved to 7 to match the 1 to 7 numbering
            // of the DOW column.
            int tempDOW = (int)(dtSearch.DayOfWeek);
            if (tempDOW == 0) //sunday
            {
                tempDOW = 7;
            }

            List<FinancialCalendar> cache = new List<FinancialCalendar>();
            foreach (FinancialCalendar fcEntry in list)
            {
                if (fcEntry.DOW == tempDOW)
                {
                    // For example, an EndDate of the 20th qualifies for a search date of the 20th
                    // or earlier, but not the 21st.
                    if (dtSearch.Date <= fcEntry.EndDate.Date)
                    {
                        cache.Add(fcEntry);
                    }
                }
            }
            DateTime maxDate = DateTime.MaxValue;
            for(int i=0; i < cache.Count; i++)
            {
                FinancialCalendar fcEntry = cache[i];
                // With <=, a later row with the same EndDate replaces an earlier one.
                if (fcEntry.EndDate <= maxDate)
                {
                    maxDate = fcEntry.EndDate;
                    minutes = fcEntry.Minutes;
                    }
                }

            // For example, a stored 1320 (22:00) becomes -120, so the business day starts at 22:00
            // on the previous calendar day. A stored 360 (06:00) stays 360.
            if (minutes >= NOON_MINUTES)
            {
                minutes -= MINUTES_IN_DAY;
            }

            return minutes;
        }

        //-------------------------------------------------------------------------
        // internal function call on the context of webservice
        public BusinessDateTimes GetStartEnd(DatabaseConnection conn, DateTime dtUTCIn, DateTime dtBusIn, long hierStrucId, int tzIndex, long propHierStrucId)
        {
            if ((propHierStrucId == FIND_PROP_TIME_ZONE) || (tzIndex == FIND_PROP_HIER_STRUC))
            {
                this.GetPropertyInfo(conn, hierStrucId, out propHierStrucId, out tzIndex); 
            }

            try
            {
                BusinessDateTimes bdt = new BusinessDateTimes();

                bdt.HierStrucId = hierStrucId;

                if (dtBusIn == DateTime.MinValue)
                {
                    // Without a business date, the local calendar date of the UTC time is used.
                    dtBusIn = (TimeZoneInformation.FromUniversalTime(tzIndex, dtUTCIn)).Date;
                }
                bdt.BusinessDate = dtBusIn;

                int offset = FindMinutes(conn, hierStrucId, propHierStrucId, dtBusIn);
                bdt.LocalStartTime = dtBusIn.AddMinutes(offset);
                bdt.StartTime = TimeZoneInformation.ToUniversalTime(tzIndex, bdt.LocalStartTime);

                DateTime tomorrow = dtBusIn.AddDays(1);
                offset = FindMinutes(conn, hierStrucId, propHierStrucId, tomorrow);
                bdt.LocalEndTime = tomorrow.AddMinutes(offset);
                bdt.EndTime = TimeZoneInformation.ToUniversalTime(tzIndex, bdt.LocalEndTime);
                return bdt;
            }
            catch (Exception e)
            {
                // Only the message of the inner exception is kept in the new one.
                throw new Exception("Error during FinancialCalendarHelper.GetStartEnd: " + e.Message);
            }
            
        }

        //-------------------------------------------------------------------------
        // internal function call on the context of webservice
        public DateTime GetBusDate(DatabaseConnection conn, DateTime dtUTCIn, long hierStrucId, int tzIndex, long propHierStrucId)
        {
            if ((propHierStrucId == FIND_PROP_TIME_ZONE) || (tzIndex == FIND_PROP_HIER_STRUC))
            {
                this.GetPropertyInfo(conn, hierStrucId, out propHierStrucId, out tzIndex);
            }

            // Returns the business date of the day that contains dtUTCIn, or throws when none of
            // the three days tried contains it.
            BusinessDateTimes bdt = this.FindStucForDate(conn, dtUTCIn, hierStrucId, tzIndex, propHierStrucId);

            if (bdt == null)
            {
                throw new Exception("Could not find BusinessDateTimes: " + dtUTCIn.ToString());
            }
            return bdt.BusinessDate;
        }

        //-------------------------------------------------------------------------
        // internal function call on the context of webservice
        public BusinessDateTimes GetBusStruc(DatabaseConnection conn, DateTime dtUTCIn, long hierStrucId, int tzIndex, long propHierStrucId)
        {
            if ((propHierStrucId == FIND_PROP_TIME_ZONE) || (tzIndex == FIND_PROP_HIER_STRUC))
            {
                this.GetPropertyInfo(conn, hierStrucId, out propHierStrucId, out tzIndex);
            }

            // Same lookup as GetBusDate, but returns the whole start and end structure.
            BusinessDateTimes bdt = this.FindStucForDate(conn, dtUTCIn, hierStrucId, tzIndex, propHierStrucId);

            if (bdt == null)
            {
                throw new Exception("Could not find BusinessDateTimes: " + dtUTCIn.ToString());
            }
            return bdt;
        }

        //-------------------------------------------------------------------------
        // internal function call on the context of webservice
        // due to how we compute busdate then calculate local time,
        // sometimes previous day will be returned if server time is close to midnight
        private BusinessDateTimes FindStucForDate(DatabaseConnection conn, DateTime dtUTCIn, long hierStrucId, int tzIndex, long propHierStrucId)
        {
            if ((propHierStrucId == FIND_PROP_TIME_ZONE) || (tzIndex == FIND_PROP_HIER_STRUC))
            {
                this.GetPropertyInfo(conn, hierStrucId, out propHierStrucId, out tzIndex);
            }

            try
            {
                DateTime dtTimeIn = TimeZoneInformation.FromUniversalTime(tzIndex, dtUTCIn);
                DateTime dtHalfLocal = dtTimeIn.Date;
                //--------------------
                BusinessDateTimes bdt = this.GetStartEnd(conn, DateTime.MinValue, dtHalfLocal, hierStrucId, tzIndex, propHierStrucId);
                if (bdt != null)
                {
                    if ((dtTimeIn > bdt.LocalStartTime) && (dtTimeIn <= bdt.LocalEndTime))
                    {
                        return bdt;
                    }
                }
                //--------------------
                DateTime dtHalfLocalPlusOne = dtHalfLocal.AddDays(1.0);
                // Needed when the next day's business day starts before local midnight, for
                // example at 22:00.
                BusinessDateTimes bdtPlusOne = this.GetStartEnd(conn, DateTime.MinValue, dtHalfLocalPlusOne, hierStrucId, tzIndex, propHierStrucId);
                if (bdtPlusOne != null)
                {
                    if ((dtTimeIn > bdtPlusOne.LocalStartTime) && (dtTimeIn <= bdtPlusOne.LocalEndTime))
                    {
                        return bdtPlusOne;
                    }
                }
                //--------------------
                DateTime dtHalfLocalMinusOne = dtHalfLocal.AddDays(-1.0);
                // Needed when the business day starts after midnight, for example at 06:00, so
                // early-morning times belong to the previous date.
                BusinessDateTimes bdtMinusOne = this.GetStartEnd(conn, DateTime.MinValue, dtHalfLocalMinusOne, hierStrucId, tzIndex, propHierStrucId);
                if (bdtMinusOne != null)
                {
                    if ((dtTimeIn > bdtMinusOne.LocalStartTime) && (dtTimeIn <= bdtMinusOne.LocalEndTime))
                    {
                        return bdtMinusOne;
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error during FinancialCalendarHelper.GetStartEnd: " + e.Message);
            }
            return null;
        }

        //-------------------------------------------------------------------------
        private class RvcHier
        {
            public long propHier;
            public int tzIndex;
            public RvcHier() { }
        }

        //-------------------------------------------------------------------------
        // internal function call on the context of webservice
        private void GetPropertyInfo(DatabaseConnection conn, long nHier, out long nPropHier, out int tzIndex)
        {
            RvcHier rvc = null;
            nPropHier = 0;
            tzIndex = 0;

            // check cache first
            lock (this.mRvcLock)
            {
                if (this.mRvcCache.ContainsKey(nHier))
                {
                    rvc = (RvcHier)this.mRvcCache[nHier];
                    nPropHier = rvc.propHier;
                    tzIndex = rvc.tzIndex;
                    return;
                }
            }

            SqlSelect select = new SqlSelect(conn);
            // Finds the V_HIERARCHY row of nHier, then the hierarchy row of its property, and then
            // PROPERTY by PropertyId, to read the property's TZIndex.
            StringBuilder sb = new StringBuilder(
                @"SELECT v.PropHierStrucId, p.TZIndex
                FROM PROPERTY p
                INNER JOIN V_HIERARCHY vprop ON
                    p.PropertyId = vprop.PropertyId
                INNER JOIN V_HIERARCHY v ON
                    v.PropHierStrucId = vprop.HierStrucId AND
                    v.HierStrucId = ");
            sb.Append(select.GetReplaceableParm("hsid"));
            select.Add("hsid", nHier);
            select.CommandText = sb.ToString();

            // assume, HSID which is child of rvc hier exists in Property table
            // no error handling needed
            rvc = null;
            IDataReader reader = select.Execute();
            if (reader.Read())
            {
                nPropHier = conn.GetInt64(reader, 0);
                tzIndex = conn.GetInt32(reader, 1);

                rvc = new RvcHier();
                rvc.propHier = nPropHier;
                rvc.tzIndex = tzIndex;
            }
            reader.Close();
            reader.Dispose();

            // store cache
            if(rvc != null)
            {
                lock (this.mRvcLock)
                {
                    // Another thread may have stored the same hierarchy meanwhile.
                    this.mRvcCache[nHier] = rvc;
                }
            }
        }

    }
}
