/*
 * Drives the performance library end to end against the database named by the default settings
 * alias. Each test creates the process-wide manager through Create, edits its configuration rows
 * with plain SQL, then polls with WaitFor until the library's background jobs have picked up the
 * change and written, or stopped writing, log rows. Every test calls PerformanceLibaryManager.Stop
 * in finally so the next Create does not meet a running instance. The shared LogHelper and job
 * helper let assertions see what was logged and which job types run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Elmetor.PerformanceLibrary;
using Elmetor.PerformanceLibrary.Simphony;
using RENRILIO.Data.Sql;
using SimphonyUtilities.Settings;
using Xunit;

namespace Tests
{
    public class PerformanceTests
    {
        /// <summary>The log helper the calling application supplies.</summary>
        private class LogHelper : IPerfLibLogHelper
        {
            /// <summary>
            /// Every access locks Lines, because the library logs from its own job threads while
            /// the test thread reads through Contains.
            /// </summary>
            public readonly List<string> Lines = new List<string>();
            public void PrintInfo(string msg) { lock (Lines) Lines.Add(msg); }
            public void PrintError(string msg) { lock (Lines) Lines.Add(msg); }
            public void PrintError(string moduleName, Exception ex) { lock (Lines) Lines.Add(moduleName + ex.Message); }
            public void PrintAlwaysInfo(string msg) { lock (Lines) Lines.Add(msg); }
            public bool Contains(string text) { lock (Lines) return Lines.Exists(l => l.Contains(text)); }
        }

        private static DatabaseSettings Settings { get { return DatabaseSettings.GetDbSettings("default"); } }
        private readonly LogHelper mLog = new LogHelper();
        /// <summary>
        /// Handed to every manager, so IsJobRunning on it tells which job types the library has
        /// started or stopped.
        /// </summary>
        private readonly SimphonyPerfLibJobHelper mJobs = new SimphonyPerfLibJobHelper();

        /// <summary>
        /// Returns the first column of the first row, or 0 when there is no row or the value is
        /// NULL, so a SUM or MAX over no log rows compares as 0.
        /// </summary>
        private static long Scalar(string sql)
        {
            using (DatabaseConnection db = new DatabaseConnection(Settings))
            using (IDataReader r = db.ExecuteReaderSql(sql))
            {
                return r.Read() && !r.IsDBNull(0) ? db.GetInt64(r, 0) : 0;
            }
        }

        private static void Execute(string sql)
        {
            using (DatabaseConnection db = new DatabaseConnection(Settings))
                db.ExecuteSql(sql);
        }

        /// <summary>
        /// Polls up to 100 times at 100 ms, about ten seconds, then asserts once more, so a
        /// condition that never holds fails the test.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        private PerformanceLibaryManager Create(string app)
        {
            PerformanceLibaryManager manager = PerformanceLibaryManager.CreatePerformanceLibaryManager(app, app + " description", "PERFHOST",
                mJobs, new SimphonyPerfLibDatabaseHelper(Settings), new SimphonyPerfLibConfigHelper(Settings), mLog);
            Assert.NotNull(manager);
            return manager;
        }

        /// <summary>
        /// Yields 0 when no application with that code exists, which is why the first test checks
        /// for a positive ID.
        /// </summary>
        private static long AppId(string app) { return Scalar("SELECT ID FROM PERF_APPLICATIONS WHERE AppCode = '" + app + "'"); }

        [Fact]
        public void ManagerRegistersItsApplicationAndServerAndStops()
        {
            PerformanceLibaryManager manager = Create("PerfStart");
            try
            {
                // Creation also installs the instance that GetInstance and the static counter
                // calls use.
                Assert.Same(manager, PerformanceLibaryManager.GetInstance());
                long app = AppId("PerfStart");
                Assert.True(app > 0);
                Assert.Equal(1, Scalar("SELECT COUNT(*) FROM PERF_SRV_APP_CFG c JOIN PERF_SERVERS s ON s.ID = c.ServerID WHERE s.ServerName = 'PERFHOST' AND c.AppID = " + app));
                Assert.True(mJobs.IsJobRunning(JOB_TYPE.CONFIG));
                Assert.True(mLog.Contains("initialized successfully"));
            }
            finally
            {
                PerformanceLibaryManager.Stop();
            }
            // After Stop, GetInstance is null, the config job is gone and IncPerformanceCounter
            // reports false instead of throwing.
            Assert.Null(PerformanceLibaryManager.GetInstance());
            Assert.False(mJobs.IsJobRunning(JOB_TYPE.CONFIG));
            Assert.False(PerformanceLibaryManager.IncPerformanceCounter("ANY", 1));
        }

        [Fact]
        public void EnabledCountersAreSavedEveryPeriodAndPrintedWhileDisabledOnesAreNot()
        {
            PerformanceLibaryManager manager = Create("PerfCnt");
            try
            {
                int on = manager.RegisterPerformanceCounter("Tests", "CNT_ON", "enabled counter", PerformanceCounterType.NumberOfItems);
                // The loop body runs at least once because CNT_ON is already registered, so off
                // always receives the ID returned for CNT_OFF.
                int off = 0;
                // The flush job enumerates the counters while the application may still register more.
                foreach (string code in manager.RegisteredCounters.Keys)
                    off = manager.RegisterPerformanceCounter("Tests", "CNT_OFF", "disabled counter", PerformanceCounterType.NumberOfItems);
                // Registration writes a PERF_COUNTER_TYPES row under the given subsystem and code
                // whose ID is the returned value.
                Assert.Equal(1, Scalar("SELECT COUNT(*) FROM PERF_COUNTER_TYPES WHERE CntCode = 'CNT_ON' AND Subsystem = 'Tests' AND ID = " + on));
                long app = AppId("PerfCnt");
                // Only CNT_ON's row is enabled; a 1 s collection frequency with saving and
                // printing on is what the config job acts on.
                Execute("UPDATE PERF_COUNTER_TYPES SET CntEnabled = 1 WHERE ID = " + on);
                Execute("UPDATE PERF_SRV_APP_CFG SET CollectPerfCntFrq = 1, CollectSqlFrq = 0, EnableSavePerfCnt = 1, EnablePrintPerfCnt = 1 WHERE AppID = " + app);
                manager.Start(1);
                // The test waits until the config job has copied CntEnabled into the in-memory
                // counter and the save job runs, so the increments fall into a collected period.
                WaitFor(() => manager.RegisteredCounters["CNT_ON"].mEnabled && mJobs.IsJobRunning(JOB_TYPE.SAVE_TO_DB));

                Assert.True(PerformanceLibaryManager.IncPerformanceCounter("CNT_ON", 5));
                PerformanceLibaryManager.SetPerformanceCounter("CNT_OFF", 7);
                // The sum reaching exactly 5 and then exactly 8 means each period saves what was
                // added since the last flush, 5 and then 3, not the running total.
                WaitFor(() => Scalar("SELECT SUM(CntValue) FROM PERF_COUNTER_LOG WHERE CounterID = " + on) == 5);
                Assert.True(PerformanceLibaryManager.IncPerformanceCounter("CNT_ON", 3));
                WaitFor(() => Scalar("SELECT SUM(CntValue) FROM PERF_COUNTER_LOG WHERE CounterID = " + on) == 8);
                // CNT_OFF was set to 7, but its type row was never enabled, so no log row may
                // exist for it.
                Assert.Equal(0, Scalar("SELECT COUNT(*) FROM PERF_COUNTER_LOG WHERE CounterID = " + off));
                Assert.True(mLog.Contains("CNT_ON; Value: 5"));

                // Disabling in the database must reach the in-memory flag through the config job,
                // and a frequency of 0 must stop both flush and save jobs.
                Execute("UPDATE PERF_COUNTER_TYPES SET CntEnabled = 0 WHERE ID = " + on);
                WaitFor(() => !manager.RegisteredCounters["CNT_ON"].mEnabled);
                Execute("UPDATE PERF_SRV_APP_CFG SET CollectPerfCntFrq = 0 WHERE AppID = " + app);
                WaitFor(() => !mJobs.IsJobRunning(JOB_TYPE.FLUSH_COUNTERS) && !mJobs.IsJobRunning(JOB_TYPE.SAVE_TO_DB));
            }
            finally
            {
                PerformanceLibaryManager.Stop();
            }
        }

        [Fact]
        public void SystemCountersRecordWhatTheirReaderReturns()
        {
            PerformanceLibaryManager manager = Create("PerfSys");
            try
            {
                manager.RegisterSystemPerformanceCounter(SystemCountersDelegates.SYSTEM_COUNTERS_SUBSYSTEM, SystemCountersDelegates.SYSTEM_COUNTER_PROCESS_MEM_CODE,
                    SystemCountersDelegates.SYSTEM_COUNTER_PROCESS_MEM_DESC, PerformanceCounterType.NumberOfItems, SystemCountersDelegates.GetProcessMemory);
                // The reader delegate supplies the value at each collection; the constant 4242 is
                // easy to find in PERF_COUNTER_LOG.
                int id = manager.RegisterSystemPerformanceCounter("System", "READER", "a reader", PerformanceCounterType.NumberOfItems, () => 4242);
                long app = AppId("PerfSys");
                Assert.Equal(1, Scalar("SELECT COUNT(*) FROM PERF_COUNTER_TYPES WHERE Subsystem = 'System' AND CntCode = 'PROC_MEM' AND AppID = " + app));
                // Enables every counter type of this application at once, process memory and
                // READER alike.
                Execute("UPDATE PERF_COUNTER_TYPES SET CntEnabled = 1 WHERE AppID = " + app);
                Execute("UPDATE PERF_SRV_APP_CFG SET CollectPerfCntFrq = 1, EnableSavePerfCnt = 1 WHERE AppID = " + app);
                manager.Start(1);
                WaitFor(() => Scalar("SELECT MAX(CntValue) FROM PERF_COUNTER_LOG WHERE CounterID = " + id) == 4242);

                SystemCountersDelegates.GetSystemCPU();
                // A busy loop rather than a sleep keeps the processor working for half a second
                // between the two readings, so the second has load to report.
                for (DateTime end = DateTime.Now.AddMilliseconds(500); DateTime.Now < end; ) { }
                Assert.True(SystemCountersDelegates.GetSystemCPU() > 0);
            }
            finally
            {
                PerformanceLibaryManager.Stop();
            }
        }

        [Fact]
        public void SqlOnTheOraclePathIsTimedAndTheTopStatementsSavedByFilter()
        {
            PerformanceLibaryManager manager = Create("PerfSql");
            try
            {
                long app = AppId("PerfSql");
                // With FilterSqlCount 3 only statements run at least three times in one period are
                // saved, as the later asserts show.
                Execute("UPDATE PERF_SRV_APP_CFG SET CollectSqlFrq = 1, EnableSaveSql = 1, FilterSqlCount = 3 WHERE AppID = " + app);
                manager.Start(1);
                // Statistics must be collecting and the flush job running before the statements
                // execute, or they would not be counted.
                WaitFor(() => SqlPerfStats.IsCollectingData && mJobs.IsJobRunning(JOB_TYPE.FLUSH_SQL));
                using (DatabaseConnection db = new DatabaseConnection(Settings))
                {
                    // Five quick runs: at most one 1 s flush falls among them, so one period holds three.
                    for (int i = 0; i < 5; i++)
                        using (IDataReader r = db.ExecuteReaderSql("SELECT SLEEP(0.02) FROM DUAL WHERE 'repeated' = 'repeated'")) r.Read();
                    using (IDataReader r = db.ExecuteReaderSql("SELECT SLEEP(0.02) FROM DUAL WHERE 'once' = 'once'")) r.Read();
                }
                WaitFor(() => Scalar("SELECT MAX(SqlCount) FROM PERF_SQL_LOG WHERE SqlText LIKE '%repeated%' AND AppID = " + app) >= 3);
                Assert.Equal(0, Scalar("SELECT COUNT(*) FROM PERF_SQL_LOG WHERE SqlText LIKE '%once%' AND AppID = " + app));
            }
            finally
            {
                PerformanceLibaryManager.Stop();
            }
        }

        [Fact]
        public void ErrorCacheReturnsTheErrorsAddedSinceATime()
        {
            // One millisecond back, so errors added in the same clock tick still count as later.
            DateTime before = DateTime.Now.AddMilliseconds(-1);
            PerfLibErrorCache.AddError("first failure");
            PerfLibErrorCache.AddException(new InvalidOperationException("second failure"));
            List<string> errors = PerfLibErrorCache.GetErrors(before);
            Assert.Contains("first failure", errors);
            // Exceptions are stored with the prefix "Exception: " ahead of their message.
            Assert.Contains(errors, e => e.StartsWith("Exception: second failure"));
            // A time after every stored error yields null, not an empty list.
            Assert.Null(PerfLibErrorCache.GetErrors(DateTime.Now.AddMinutes(1)));
        }
    }
}
