/*
 * Exercises runtime utilities without a database: the zone logger with its level file and
 * rotation, the static JobProcessor with a counting job, WaitEvent and MTimer, AppSettings seen
 * from a second process, and the time zone table compared with the platform's zone data. The job
 * and event tests depend on real timing, so they assert loose ranges where threads race.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CalnoNia;
using GalbeRia.EGateway;
using GalbeRia.JobScheduler;
using GalbeRia.Utilities;
using Xunit;

namespace Tests
{
    public class RuntimeTests
    {
        /// <summary>
        /// Counts runs with Interlocked because Run executes on worker threads while the test reads
        /// Runs; ThrowFirst makes the first run throw, to show a failure does not end a recurring
        /// job.
        /// </summary>
        private class CountingJob : Job
        {
            public int Runs;
            public bool ThrowFirst;
            public CountingJob(int firstMs, int periodMs, int count) : base(null, firstMs, periodMs, count) { }
            public override void Run()
            {
                if (Interlocked.Increment(ref Runs) == 1 && ThrowFirst)
                    throw new InvalidOperationException("first run fails");
            }
        }

        /// <summary>
        /// Polls up to 100 times at 50 ms, about five seconds, without asserting; each caller
        /// checks its own condition afterwards.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
        }

        [Fact]
        public void LoggerWritesByZoneLevelRotatesAndTakesLevelChanges()
        {
            string dir = Path.Combine(Path.GetTempPath(), "LoggerTest" + Guid.NewGuid().ToString("N"));
            // Each run logs into a fresh temp directory; the small MaxLogFileSize of 4000 lets the
            // filler lines below force a rotation.
            Logger.InitializeSettings(dir, new NameValueCollection { { "MaxLogFileSize", "4000" }, { "TotalLogSize", "40000" } });
            // The comma in the first zone name is dropped in the level file's name and entries,
            // which read MainZone.
            Logger logger = new Logger(new[] {
                new LoggingZone("Main,Zone", 0, ELogLevel.LIGHT_FLOW),
                new LoggingZone("Other", 1, ELogLevel.LIGHT_FLOW),
                new LoggingZone("Debug", 2, ELogLevel.LOG_ALWAYS_INFO) });
            InitUtils.SetAppParams(new EGatewayAppParams(logger, dir, null), "default");

            logger.LogToZone(ELogLevel.LIGHT_FLOW, 0, "shown line");
            logger.LogToZone(ELogLevel.DETAIL_FLOW, 0, "hidden line");
            LogUtils.Log("from LogUtils");
            // Clears the logger LogUtils wrote through, so later code does not write into this
            // test's directory.
            LogUtils.mLogger = null;

            string log = File.ReadAllText(logger.ActiveLogFileName);
            Assert.Contains("shown line", log);
            Assert.DoesNotContain("hidden line", log);
            Assert.Contains("from LogUtils", log);

            string levelFile = Path.Combine(dir, "EGatewayLog", "LogZone_MainZone.txt");
            Assert.StartsWith("3", File.ReadAllText(levelFile));
            // The file holds a first line followed by name,level entries; raising MainZone to 3
            // lets the DETAIL_FLOW line through.
            File.WriteAllText(levelFile, "3\nMainZone,3\nOther,1\nDebug,-1\n");
            // The write time is moved a minute ahead so UpdateLogLevels sees the file as changed.
            File.SetLastWriteTime(levelFile, DateTime.Now.AddMinutes(1));
            logger.UpdateLogLevels();
            logger.LogToZone(ELogLevel.DETAIL_FLOW, 0, "now shown");
            Assert.Contains("now shown", File.ReadAllText(logger.ActiveLogFileName));

            // Enough output to pass the 4000 byte limit, after which the active file is rotated
            // into a Log_*_*.txt file.
            for (int i = 0; i < 100; i++)
                logger.LogToZone(ELogLevel.LIGHT_FLOW, 1, "filler line number " + i);
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(dir, "EGatewayLog"), "Log_*_*.txt"));
        }

        [Fact]
        public void JobProcessorRunsOnceCountedAndRecurringJobs()
        {
            // Count 1 with period 0 runs once, count 3 with 20 ms runs three times, and count 0
            // with 20 ms repeats until cancelled.
            CountingJob once = new CountingJob(0, 0, 1);
            JobProcessor.QueueJob(once);
            CountingJob counted = new CountingJob(0, 20, 3);
            JobProcessor.QueueJob(counted);
            CountingJob recurring = new CountingJob(0, 20, 0) { ThrowFirst = true };
            JobQueueItem item = JobProcessor.QueueJob(recurring);

            // Four runs of the recurring job, the first of which throws, show the exception does
            // not stop it.
            WaitFor(() => recurring.Runs >= 4 && counted.Runs >= 3);
            Assert.True(recurring.Runs >= 4);
            // With the interval now 1 s, after 200 ms of settling at most one run may fall within
            // the next 300 ms.
            Assert.True(item.ChangeInterval(1000));
            Thread.Sleep(200);
            int runs = recurring.Runs;
            Thread.Sleep(300);
            Assert.InRange(recurring.Runs - runs, 0, 1);
            JobProcessor.CancelJob(item);

            Assert.Equal(1, once.Runs);
            Assert.Equal(3, counted.Runs);

            // Each of five period-0 jobs through the limited queue must run exactly once, checked
            // again after Stop so a late repeat is caught.
            JobProcessor.Start();
            CountingJob[] limited = Enumerable.Range(0, 5).Select(i => new CountingJob(0, 0, 0)).ToArray();
            foreach (CountingJob job in limited)
                JobProcessor.QueueJobWithMaxActiveJobLimit(job);
            WaitFor(() => limited.All(j => j.Runs == 1));
            JobProcessor.Stop();
            Assert.All(limited, j => Assert.Equal(1, j.Runs));
        }

        [Fact]
        public void WaitEventsAndTimerWorkAsWindowsEvents()
        {
            // The first flag selects manual reset and the second the initial state: auto starts
            // unsignaled and one successful wait consumes a Set, while manual starts signaled and
            // stays so until Reset.
            WaitEvent auto = new WaitEvent(false, false);
            WaitEvent manual = new WaitEvent(true, true);
            Assert.False(auto.WaitOne(10));
            auto.Set();
            Assert.True(auto.WaitOne(10));
            Assert.False(auto.WaitOne(10));
            Assert.True(manual.WaitOne());
            Assert.True(manual.WaitOne(0));
            manual.Reset();
            Assert.False(manual.WaitOne(10));

            ArrayList both = new ArrayList { auto, manual };
            // WaitAny returns -1 on timeout, otherwise the list index of the event that fired,
            // here 1 for manual, set by the thread after about 100 ms.
            Assert.Equal(-1, WaitEvent.WaitAny(both, 10));
            MTimer timer = new MTimer();
            new Thread(() => { Thread.Sleep(100); manual.Set(); }).Start();
            Assert.Equal(1, WaitEvent.WaitAny(both, 2000));
            Assert.InRange(timer.Stop(), 80u, 1500u);
            // WaitAll succeeds only when every event is signaled, and a success consumes auto's
            // signal, which is why auto is Set again before each later WaitAll whatever its list
            // position.
            Assert.False(WaitEvent.WaitAll(both, 10));
            auto.Set();
            Assert.True(WaitEvent.WaitAll(both, 10));
            ArrayList autoLast = new ArrayList { manual, auto };
            auto.Set();
            Assert.True(WaitEvent.WaitAll(autoLast));
            auto.Set();
            Assert.True(WaitEvent.WaitAll(autoLast, 0));
            auto.Dispose();
            manual.Dispose();
        }

        [Fact]
        public void AppSettingsValueLeavesTheNextStartItsTickCount()
        {
            // The settings file is the module's .config file; existing content is restored in
            // finally, or the file deleted if there was none.
            string file = typeof(AppSettings).Module.FullyQualifiedName + ".config";
            string before = File.Exists(file) ? File.ReadAllText(file) : null;
            try
            {
                AppSettings.GetInstance().FilePath = file;
                AppSettings.GetInstance().SetValue("TickTest", 1);
                // The csharp evaluator loads the utilities assembly in a separate process and
                // prints GetTickCount after the settings file was written; it must exit with 0 and
                // print digits.
                Process next = Process.Start(new ProcessStartInfo("csharp", "-r:" + typeof(MTimer).Assembly.Location
                    + " -e \"print(GalbeRia.Utilities.MTimer.GetTickCount());\"") { UseShellExecute = false, RedirectStandardOutput = true });
                string output = next.StandardOutput.ReadToEnd();
                next.WaitForExit();
                Assert.Equal(0, next.ExitCode);
                Assert.Matches("^[0-9]+", output);
            }
            finally
            {
                if (before == null)
                    File.Delete(file);
                else
                    File.WriteAllText(file, before);
            }
        }

        [Fact]
        public void CurrentTimeZoneIsTheZoneTheMachineIsSetTo()
        {
            string before = Environment.GetEnvironmentVariable("TZ");
            try
            {
                // The platform reads TZ to pick the local zone, so CurrentTimeZone must report
                // index 35 for New York and 235 for Tokyo; restoring null removes the variable.
                foreach (Tuple<int, string> zone in new[] { Tuple.Create(35, "America/New_York"), Tuple.Create(235, "Asia/Tokyo") })
                {
                    Environment.SetEnvironmentVariable("TZ", zone.Item2);
                    Assert.Equal(zone.Item1, TimeZoneInformation.CurrentTimeZone.Index);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", before);
            }
        }

        [Theory]
        [InlineData(35, "America/New_York")]
        [InlineData(255, "Australia/Sydney")]
        [InlineData(235, "Asia/Tokyo")]
        public void TimeZonesConvertAsTzdataAcrossAYear(int index, string zoneId)
        {
            TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById(zoneId);
            Assert.NotNull(TimeZoneInformation.EnumZones()[index]);
            Assert.Equal(index, TimeZoneInformation.FromIndex(index).Index);

            DateTime start = new DateTime(DateTime.Today.Year, 1, 1, 0, 30, 0, DateTimeKind.Utc);
            // Checks every hour of the current year against the platform's conversion; the round
            // trip to UTC is skipped where the local time or a neighboring hour is ambiguous,
            // since a repeated hour maps to two UTC times.
            for (DateTime utc = start; utc < start.AddYears(1); utc = utc.AddHours(1))
            {
                DateTime local = TimeZoneInfo.ConvertTimeFromUtc(utc, zone);
                Assert.Equal(local, TimeZoneInformation.FromUniversalTime(index, utc));
                if (!zone.IsAmbiguousTime(local) && !zone.IsAmbiguousTime(local.AddHours(1)) && !zone.IsAmbiguousTime(local.AddHours(-1)))
                    Assert.Equal(utc, DateTime.SpecifyKind(TimeZoneInformation.ToUniversalTime(index, local), DateTimeKind.Utc));
            }
            // An unknown index such as 9999 leaves the time unchanged.
            DateTime noon = new DateTime(2024, 6, 1, 12, 0, 0);
            Assert.Equal(noon, TimeZoneInformation.FromUniversalTime(9999, noon));
        }
    }
}
