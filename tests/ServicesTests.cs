/*
 * Runs the service helpers against a test database opened through DataTests.Open, sharing the
 * hierarchy rows PropertyFixture adds once for the class. The playback test drives
 * PlaybackConfigJob through Init, its cache job and DeInit; the others call the financial
 * calendar, time zone, language, workstation status and BinaryDataStore helpers directly and
 * compare with rows written in the same test.
 */
using System;
using System.Data;
using System.Reflection;
using System.Threading;
using CalnoNia;
using GalbeRia.JobScheduler;
using RENRILIO.Data.Sql;
using SimphonyUtilities.Settings;
using Xunit;

namespace Tests
{
    /// <summary>A property (node 100, Eastern time) with an RVC (node 101) under the enterprise root.</summary>
    public class PropertyFixture
    {
        /// <summary>
        /// Runs once through IClassFixture before the first test; its rows stay for every test in
        /// the class.
        /// </summary>
        public PropertyFixture()
        {
            using (DatabaseConnection db = DataTests.Open())
            {
                db.ExecuteSql("INSERT INTO HIERARCHY_STRUCTURE (HierStrucID, ParentHierStrucID, HierID) VALUES (100, 1, 2)");
                db.ExecuteSql("INSERT INTO HIERARCHY_STRUCTURE (HierStrucID, ParentHierStrucID, HierID) VALUES (101, 100, 3)");
                db.ExecuteSql("INSERT INTO PROPERTY (PropertyID, HierStrucID, TZIndex) VALUES (10, 100, 35)");
            }
        }
    }

    public class ServicesTests : IClassFixture<PropertyFixture>
    {
        /// <summary>
        /// Returns -1 when the query yields no row or NULL, so an absent row is not mistaken for
        /// zero.
        /// </summary>
        private static long Scalar(DatabaseConnection db, string sql)
        {
            using (IDataReader r = db.ExecuteReaderSql(sql))
            {
                return r.Read() && !r.IsDBNull(0) ? db.GetInt64(r, 0) : -1;
            }
        }

        [Fact]
        public void PlaybackConfigurationIsRefreshedAndAnsweredPerClient()
        {
            using (DatabaseConnection db = DataTests.Open())
            {
                db.ExecuteSql("INSERT INTO WORKSTATION (WorkstationID, HierStrucID) VALUES (7, 100)");
                db.ExecuteSql("INSERT INTO WORKSTATION (WorkstationID, HierStrucID) VALUES (8, 300)");
                db.ExecuteSql("INSERT INTO KDS_CONTROLLER (ServiceID, HierStrucID) VALUES (9, 100)");
                // Root node 1 sets PreventOfflineReplay and node 100 sets ForceOffline;
                // workstation 7 and controller 9 on node 100 are expected to report both,
                // workstation 8 on node 300 only the suspension.
                db.ExecuteSql("INSERT INTO PLAYBACK_CONFIG (HierStrucID, MaxWsPlaybackCount, ForceOffline, PreventOfflineReplay) VALUES (1, 5, 0, 1)");
                db.ExecuteSql("INSERT INTO PLAYBACK_CONFIG (HierStrucID, MaxWsPlaybackCount, ForceOffline, PreventOfflineReplay) VALUES (100, 5, 1, 0)");
                // Node 200's scheduled start lies a day in the past; the refresh is expected to
                // apply it, leaving a row with no ScheduledStartTime and both flags off.
                SqlInsert scheduled = new SqlInsert("PLAYBACK_CONFIG", db);
                scheduled.Add("HierStrucID", 200);
                scheduled.Add("ForceOffline", true);
                scheduled.Add("PreventOfflineReplay", true);
                scheduled.Add("ScheduledStartTime", DateTime.Now.AddDays(-1));
                scheduled.RunNoId();
                foreach (int ws in new[] { 7, 8 })
                {
                    SqlInsert session = new SqlInsert("PLAYBACK_WS", db);
                    session.Add("WorkstationID", ws);
                    // Workstation 7's last playback was a day ago, 8's a day ahead; afterwards the
                    // smallest remaining ID is 8, so the older row is removed.
                    session.Add("LastPlaybackTime", DateTime.UtcNow.AddDays(ws == 7 ? -1 : 1));
                    session.RunNoId();
                }

                PlaybackConfigJob.Init(DatabaseSettings.GetDbSettings("default"));
                bool offline = false, suspended = false;
                // Init loads in the background, so the test polls up to 100 times at 50 ms until
                // workstation 7 reads offline.
                for (int i = 0; i < 100 && !offline; i++)
                {
                    Thread.Sleep(50);
                    PlaybackConfigJob.GetConfig(false, 7, out offline, out suspended);
                }
                Assert.True(offline && suspended);
                // With the first argument true the ID is looked up as a KDS controller instead of
                // a workstation.
                PlaybackConfigJob.GetConfig(true, 9, out offline, out suspended);
                Assert.True(offline && suspended);
                PlaybackConfigJob.GetConfig(false, 8, out offline, out suspended);
                Assert.False(offline);
                Assert.True(suspended);
                // With the table renamed, a refresh run fails; controller 9's answer must stay as
                // before, so a failed refresh keeps the cached configuration. The rename is undone
                // in finally.
                db.ExecuteSql("RENAME TABLE KDS_CONTROLLER TO KDS_AWAY");
                try
                {
                    ((Job)PlaybackConfigJob.gCache).Run();
                }
                finally
                {
                    db.ExecuteSql("RENAME TABLE KDS_AWAY TO KDS_CONTROLLER");
                }
                PlaybackConfigJob.GetConfig(true, 9, out offline, out suspended);
                Assert.True(offline && suspended);
                Assert.Equal(0, Scalar(db, "SELECT ForceOffline + PreventOfflineReplay FROM PLAYBACK_CONFIG WHERE ScheduledStartTime IS NULL AND HierStrucID = 200"));
                Assert.Equal("8", Scalar(db, "SELECT MIN(WorkstationID) FROM PLAYBACK_WS").ToString());

                PlaybackConfigJob.DeInit();
                Assert.Null(PlaybackConfigJob.gCache);
                // DeInit also stops the JobProcessor, read through its private mbStarted flag.
                Assert.False((bool)typeof(JobProcessor).GetField("mbStarted", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
            }
        }

        [Fact]
        public void BusinessDaysRunBetweenCalendarOffsetsInThePropertysTimeZone()
        {
            using (DatabaseConnection db = DataTests.Open())
            {
                for (int dow = 1; dow <= 7; dow++)
                {
                    // Every day of the week gets 1320 minutes in the earlier calendar period and
                    // 240 in the later one.
                    db.ExecuteSql("INSERT INTO FINANCIAL_CALENDAR_HIST (HierStrucID, EndDate, EntryType, EntryValue) VALUES (100, DATE '2026-03-31', " + dow + ", 1320)");
                    db.ExecuteSql("INSERT INTO FINANCIAL_CALENDAR_HIST (HierStrucID, EndDate, EntryType, EntryValue) VALUES (100, DATE '2026-04-30', " + dow + ", 240)");
                }
                db.ExecuteSql("INSERT INTO NETVUPOINT_CONFIG (OrganizationID, LocationID, HierStrucID) VALUES (5, 6, 100)");
                // Node 101 has no property row, so its zone comes from property node 100 above it;
                // location 5, 6 maps to node 100 through NETVUPOINT_CONFIG.
                Assert.Equal(35, TimeZoneUtils.PropertyTimeZone(db, 101));
                Assert.Equal(35, TimeZoneUtils.LocationTimeZone(db, 5, 6));

                FinancialCalendarHelper helper = new FinancialCalendarHelper();
                int find = FinancialCalendarHelper.FIND_PROP_HIER_STRUC;
                // 1320 minutes puts the start at 22:00 local on the calendar day before; daylight
                // time is four hours behind UTC, so StartTime is 02:00 UTC on the business date.
                BusinessDateTimes day = helper.GetStartEnd(db, DateTime.MinValue, new DateTime(2026, 3, 28), 101, find, find);
                Assert.Equal(new DateTime(2026, 3, 27, 22, 0, 0), day.LocalStartTime);
                Assert.Equal(new DateTime(2026, 3, 28, 22, 0, 0), day.LocalEndTime);
                Assert.Equal(new DateTime(2026, 3, 28, 2, 0, 0), day.StartTime);

                // On the day clocks move forward the start, 22:00 the evening before, is five
                // hours behind UTC and the end four, giving 03:00 and 02:00 UTC, a 23-hour
                // business day.
                BusinessDateTimes change = helper.GetStartEnd(db, DateTime.MinValue, new DateTime(2026, 3, 8), 101, find, find);
                Assert.Equal(new DateTime(2026, 3, 8, 3, 0, 0), change.StartTime);
                Assert.Equal(new DateTime(2026, 3, 9, 2, 0, 0), change.EndTime);

                // In the later period 240 minutes starts the business date at 04:00 on the same
                // calendar day.
                BusinessDateTimes april = helper.GetStartEnd(db, DateTime.MinValue, new DateTime(2026, 4, 10), 101, find, find);
                Assert.Equal(new DateTime(2026, 4, 10, 4, 0, 0), april.LocalStartTime);

                // 03:00 UTC is 23:00 local the evening before, after that evening's 22:00 start,
                // so it belongs to the following business date.
                DateTime lateEvening = new DateTime(2026, 3, 28, 3, 0, 0);
                Assert.Equal(new DateTime(2026, 3, 28), helper.GetBusDate(db, lateEvening, 101, find, find));
                Assert.Equal(new DateTime(2026, 3, 27, 22, 0, 0), helper.GetBusStruc(db, lateEvening, 101, find, find).LocalStartTime);
            }
        }

        [Fact]
        public void BaseLanguageComesFromTheNodesLanguageRow()
        {
            using (DatabaseConnection db = DataTests.Open())
            {
                // Node 1 has a language row giving base language 1; node 999 has none and yields
                // 0.
                Assert.Equal(1, LangUtils.GetBaseLangID(db, 1));
                Assert.Equal(0, LangUtils.GetBaseLangID(db, 999));
            }
        }

        [Fact]
        public void WorkstationStateIsInsertedFirstAndUpdatedAfterwards()
        {
            using (DatabaseConnection db = DataTests.Open())
            {
                // The first call inserts workstation 12's row and the second updates it, changing
                // Version while the null other state keeps "starting".
                Assert.True(WorkstationUtils.UpdateStatus(db, "1.0", "starting", 12));
                Assert.True(WorkstationUtils.UpdateStatus(db, "2.0", null, 12));
                Assert.Equal(1, Scalar(db, "SELECT COUNT(*) FROM WORKSTATION_STATE WHERE WorkstationID = 12"));
                using (IDataReader r = db.ExecuteReaderSql("SELECT Version, OtherState FROM WORKSTATION_STATE WHERE WorkstationID = 12"))
                {
                    Assert.True(r.Read());
                    Assert.Equal("2.0", db.GetString(r, 0));
                    Assert.Equal("starting", db.GetString(r, 1));
                }
            }
        }

        [Fact]
        public void BinaryDataStoreHoldsAQueryAndItsReaderFilters()
        {
            using (DatabaseConnection db = DataTests.Open())
            {
                db.ExecuteSql("INSERT INTO WORKSTATION (WorkstationID, HierStrucID) VALUES (21, 500)");
                db.ExecuteSql("INSERT INTO WORKSTATION (WorkstationID, HierStrucID) VALUES (22, 501)");
                db.ExecuteSql("INSERT INTO WORKSTATION (WorkstationID, HierStrucID) VALUES (23, 500)");
                BinaryDataStore store = new BinaryDataStore(new[] { "WorkstationID", "HierStrucID" });
                // Fill returns the row count, 3 here in ID order 21, 22, 23; values are read by
                // row and column name or row and column index.
                Assert.Equal(3, store.Fill(db, "SELECT WorkstationID, HierStrucID FROM WORKSTATION WHERE HierStrucID IN (500, 501) ORDER BY WorkstationID"));
                Assert.Equal(22, store.GetInt32(1, "WorkstationID"));
                Assert.Equal(501L, store.GetInt64(1, 1));

                BinaryDataReader reader = new BinaryDataReader(store);
                Assert.True(reader.Read());
                Assert.Equal(21, reader.GetInt32(0));
                // Filtering column 1 on 500 gives a reader that starts at the first row whatever
                // the parent's position, yielding 21 and 23; a value no row holds yields nothing.
                BinaryDataReader filtered = reader.Filter(1, 500);
                Assert.True(filtered.Read());
                Assert.Equal(21, filtered.GetInt32(0));
                Assert.True(filtered.Read());
                Assert.Equal(23, filtered.GetInt32(0));
                Assert.False(filtered.Read());
                Assert.False(reader.Filter(1, 999).Read());
            }
        }
    }
}
