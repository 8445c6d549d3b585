/*
 * Exercises the RENRILIO data layer and its settings readers against the database named by the
 * "default" settings alias. Some checks need no server at all, such as helper loading, SQL
 * building and URL forming. Others open their own DatabaseConnection through DataTests.Open and
 * rely on the ScratchTable fixture having created DBTEST first. Tests that change process-wide
 * state, such as the log file name, a registry flag, the settings root or the current directory,
 * put it back in a finally block so later tests see the defaults.
 */
using System;
using System.Data;
using System.IO;
using EGatewayDB.Services;
using GalbeRia.EGateway;
using Oracle.DataAccess.Client;
using RENRILIO.Common;
using RENRILIO.Data;
using RENRILIO.Data.Sql;
using RENRILIO.Data.Sql.DatabaseHelper;
using SimphonyUtilities.Settings;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The ScratchTable fixture is built once for this class before its first test, so DBTEST and
    /// its sequence exist for every test that inserts into it.
    /// </summary>
    public class DataLayerTests : IClassFixture<ScratchTable>
    {
        /// <summary>
        /// Read anew on each access rather than cached, so every static helper call below gets
        /// settings from the "default" alias.
        /// </summary>
        private static DatabaseSettings Settings { get { return DatabaseSettings.GetDbSettings("default"); } }

        [Fact]
        public void SqlServerHelperLoadsAndBuildsItsSqlWithoutAServer()
        {
            // The database type is given as the string "sqlserver" and the password goes in
            // through DatabaseSettings.EncryptionKey; no server is contacted, since only the
            // helper and its string building are used.
            DatabaseSettings settings = new DatabaseSettings("sqlserver", "dbhost", "MCRSPOS", "sa", DatabaseSettings.EncryptionKey("simphony", "secret"));
            IDbHelper helper = DbHelperLoader.LoadHelper(settings);
            // LoadHelper picks the helper class from the settings' type; the test checks it by
            // class name.
            Assert.Equal("SqlDbHelper", helper.GetType().Name);

            // The second argument becomes the connect timeout, as the Connect Timeout=15 assertion
            // shows; the password asserted below is the plain text passed to EncryptionKey, so the
            // helper is expected to recover it from the settings.
            string conn = helper.GetConnectionString(settings, 15);
            Assert.Contains("Data Source=dbhost", conn);
            Assert.Contains("Initial Catalog=MCRSPOS", conn);
            Assert.Contains("Password=secret", conn);
            Assert.Contains("Connect Timeout=15", conn);
            Assert.Contains("Max Pool Size=100", conn);

            string sql = "select * from T where A=@a";
            // For this helper @-style names are already native, so ReplaceSqlParam is expected to
            // leave the statement unchanged.
            helper.ReplaceSqlParam("a", ref sql);
            Assert.Equal("select * from T where A=@a", sql);
            Assert.Equal("@a", helper.GetReplaceableParm("a"));
            Assert.Equal("SUBSTRING", helper.GetSubstring());
            IDbCommand cmd = helper.GetDbCommand();
            // A null value is added as DBNull.Value and the bare name gets the @ prefix, per the
            // two assertions that follow.
            helper.AddCmdParam(cmd, "a", null);
            Assert.Equal("@a", ((IDataParameter)cmd.Parameters[0]).ParameterName);
            Assert.Equal(DBNull.Value, ((IDataParameter)cmd.Parameters[0]).Value);
            Assert.True(helper.IsBulkCopySupported());
            Assert.False(helper.IsBulkInsertSupported());
        }

        [Fact]
        public void SqlLoggingWritesStatementsOnlyWhileTheRegistryValueIsOn()
        {
            // A unique temporary file per run, so the line count below counts only this test's
            // statements.
            string file = Path.Combine(Path.GetTempPath(), "sqllog" + Guid.NewGuid().ToString("N") + ".log");
            // Log.LOG_FILE_NAME is static; the old value is kept and put back in the finally
            // block.
            string before = Log.LOG_FILE_NAME;
            Log.LOG_FILE_NAME = file;
            // The base key is created first so the SqlLogging value below has a key to live in.
            RegistryUtils.CreateKey(RegistryUtils.RENRILIO_BASE);
            try
            {
                using (DatabaseConnection db = DataTests.Open())
                {
                    // Logging is switched on after the connection is open and switched off again
                    // on the same connection further down, so whether a statement is logged is
                    // decided each time it runs.
                    RegistryUtils.SetIntValue(RegistryUtils.RENRILIO_BASE, "SqlLogging", 1);
                    SqlInsert ins = new SqlInsert("DBTEST", db);
                    ins.Add("Name", "logged");
                    long id = ins.Run();
                    SqlUpdate upd = new SqlUpdate(db, "DBTEST");
                    upd.Add("Num", 1);
                    upd.Run("ID", id);
                    new SqlDelete("DBTEST", db).Run("ID", id);
                    // Three statements ran, so three lines are expected, in order: insert, update,
                    // delete.
                    string[] lines = File.ReadAllLines(file);
                    Assert.Equal(3, lines.Length);
                    // Each line starts with a timestamp to the millisecond, a pipe, then the
                    // statement class name and its SQL.
                    Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}\|SqlInsert: insert into DBTEST", lines[0]);
                    Assert.Contains("SqlUpdate: update DBTEST", lines[1]);
                    Assert.Contains("DBTEST", lines[2]);

                    // With the value back at 0, a further insert must add no line.
                    RegistryUtils.SetIntValue(RegistryUtils.RENRILIO_BASE, "SqlLogging", 0);
                    new SqlInsert("DBTEST", db).Let(i => i.Add("Name", "not logged")).Run();
                    Assert.Equal(3, File.ReadAllLines(file).Length);
                }
            }
            finally
            {
                // Reset even on failure so later tests in the run do not write to the log.
                RegistryUtils.SetIntValue(RegistryUtils.RENRILIO_BASE, "SqlLogging", 0);
                Log.LOG_FILE_NAME = before;
            }
        }

        [Fact]
        public void RegistryUtilsSetsAndReadsValuesUnderItsBaseKey()
        {
            // A subkey of the base key, created first because the setters below write into an
            // existing key.
            string path = RegistryUtils.RENRILIO_BASE + @"\Tests";
            RegistryUtils.CreateKey(path);
            RegistryUtils.CreateStringValue(path, "Name", "value");
            RegistryUtils.SetIntValue(path, "Count", 7);
            Assert.Equal("value", RegistryUtils.GetStringValue(path, "Name", "none"));
            Assert.Equal(7, RegistryUtils.GetIntValue(path, "Count", 0));
            // A missing value name here, and a missing key on the next line, both give back the
            // supplied default.
            Assert.Equal("none", RegistryUtils.GetStringValue(path, "Missing", "none"));
            Assert.Equal(3, RegistryUtils.GetIntValue(path + @"\Nowhere", "Count", 3));
            // The int 2 written under the base key reads as true through the boolean getter and as
            // 2 through the int getter; both getters take only a value name.
            RegistryUtils.SetIntValue(RegistryUtils.RENRILIO_BASE, "TestFlag", 2);
            Assert.True(RegistryUtils.GetRENRILIOBoolValue("TestFlag", false));
            Assert.Equal(2, RegistryUtils.GetRENRILIOIntValue("TestFlag", 0));
        }

        [Fact]
        public void SettingsFilesAreReadFromTheRootPathOrLeftAtDefaults()
        {
            Assert.NotNull(DatabaseSettings.DbSettingsFileName);
            // A fresh directory holds three settings files: one with an XML declaration, one
            // without, and one that begins with a comment, so each shape of file is read.
            string dir = Path.Combine(Path.GetTempPath(), "settings" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "Common.xml"), "<?xml version=\"1.0\"?><Common><DefaultGatewayUrl>http://common:81/g</DefaultGatewayUrl></Common>");
            File.WriteAllText(Path.Combine(dir, "EGateway.xml"), "<EGateway><DefaultGatewayUrl>https://gw.test:8443/EGateway/EGateway.asmx</DefaultGatewayUrl></EGateway>");
            File.WriteAllText(Path.Combine(dir, "EGatewayText.xml"), "<!-- texts --><EGatewayText><Greeting>Hello</Greeting></EGatewayText>");
            try
            {
                // Every settings reader below looks under DefaultRootPath, which is static and
                // reset to null in the finally block.
                SimphonySettings.DefaultRootPath = dir;
                CommonSettings common = SimphonySettings.GetCommonSettings();
                Assert.True(common.Valid);
                Assert.Equal("http://common:81/g", common.DefaultGatewayUrl);
                EGatewaySettings gateway = new EGatewaySettings();
                Assert.True(gateway.Read());
                Assert.Equal(8443, gateway.DefaultPort);
                Assert.Equal("gw.test", gateway.DefaultHost);
                // The text settings are read by element name; "none" would be returned only if
                // Greeting were absent.
                Assert.Equal("Hello", new EGatewayTextSettings().GetString("Greeting", "none"));

                // With a root that does not exist, Read reports false and keeps the exception in
                // LastException, DefaultPort stays at 8080, and common settings come back not
                // Valid.
                SimphonySettings.DefaultRootPath = Path.Combine(dir, "missing");
                EGatewaySettings missing = new EGatewaySettings();
                Assert.False(missing.Read());
                Assert.NotNull(missing.LastException);
                Assert.Equal(8080, missing.DefaultPort);
                Assert.False(SimphonySettings.GetCommonSettings().Valid);
            }
            finally
            {
                SimphonySettings.DefaultRootPath = null;
            }
        }

        [Fact]
        public void ObjectNumbersFindGapsCountsAndCatalogColumns()
        {
            using (DatabaseConnection db = DataTests.Open())
            {
                // Object numbers 1, 2 and 4 under HierStrucID 50 leave a gap at 3.
                foreach (int number in new[] { 1, 2, 4 })
                    db.ExecuteSql("INSERT INTO DBTEST (ObjectNumber, HierStrucID) VALUES (" + number + ", 50)");
                // FindRowCount takes the query from its FROM clause onward and counts the three
                // rows.
                Assert.Equal(3, DatabaseConnection.FindRowCount("from DBTEST where HierStrucID = 50", Settings));
                // Walking the ordered numbers 1, 2, 4, the first missing value is 3.
                Assert.Equal(3, DatabaseConnection.FindNextAvailableRecord("select ObjectNumber from DBTEST where HierStrucID = 50 order by ObjectNumber", Settings));
                // From a start of 1 the next free number is 3; from a start of 4, which is taken,
                // the next is 5.
                Assert.Equal(3, DatabaseConnection.FindNextAvailableObjectNumber("DBTEST", 1, 50, Settings));
                Assert.Equal(5, DatabaseConnection.FindNextAvailableObjectNumber("DBTEST", 4, 50, Settings));
                Assert.True(DatabaseConnection.ObjectNumberExists("DBTEST", 4, 50, Settings));
                // This overload has no HierStrucID argument, and 3 is absent from DBTEST.
                Assert.False(DatabaseConnection.ObjectNumberExists("DBTEST", 3, Settings));

                using (IDataReader r = db.ExecuteReaderSql("select ObjectNumber from DBTEST where HierStrucID = 50 order by ObjectNumber"))
                {
                    // Skipping two of the rows 1, 2, 4 leaves the next Read on 4.
                    db.SkipRecords(r, 2);
                    Assert.True(r.Read());
                    Assert.Equal(4, db.GetInt32(r, 0));
                }
                // The column name is matched regardless of case: objectnumber finds ObjectNumber.
                Assert.True(db.ColumnExistsInTable("DBTEST", "objectnumber"));
                Assert.False(db.ColumnExistsInTable("DBTEST", "Missing"));
            }
        }

        [Fact]
        public void DataReaderReadsByColumnNameWithNullDefaults()
        {
            using (DatabaseConnection db = DataTests.Open())
            {
                // One row with every typed column set and one with only a null Name, so each
                // getter is checked on a value and on a database null.
                SqlInsert ins = new SqlInsert("DBTEST", db);
                ins.Add("Flag", true);
                ins.Add("Small", (short)300);
                ins.Add("Num", 77);
                ins.Add("Amount", 2.5m);
                ins.Add("Name", "by name");
                ins.Add("Created", new DateTime(2023, 5, 6, 7, 8, 9));
                ins.Add("Data", new byte[] { 9, 8 });
                ins.Add("Code", "K");
                long id = ins.Run();
                long nullId = new SqlInsert("DBTEST", db).Let(i => i.Add("Name", null)).Run();

                using (IDataReader r = db.ExecuteReaderSql("select * from DBTEST where ID in (" + id + ", " + nullId + ") order by ID"))
                {
                    // DataReader wraps the raw reader and looks columns up by name; the raw reader
                    // is still advanced with r.Read.
                    DataReader row = new DataReader(db, r);
                    Assert.True(r.Read());
                    Assert.Equal(77, row.GetInt32("Num"));
                    Assert.Equal((short)300, row.GetInt16("Small"));
                    // GetInt8 on the stored 300 is expected to give 44, the low byte, since 300 is
                    // 256 + 44.
                    Assert.Equal((byte)44, row.GetInt8("Small"));
                    Assert.Equal(id, row.GetInt64("ID"));
                    Assert.Equal("by name", row.GetString("Name"));
                    Assert.Equal(new DateTime(2023, 5, 6, 7, 8, 9), row.GetDateTime("Created"));
                    Assert.True(row.GetBool("Flag"));
                    Assert.Equal('K', row.GetChar("Code"));
                    // Amount holds 2.5, which the double, float and decimal getters all return
                    // exactly.
                    Assert.Equal(2.5, row.GetDouble("Amount"));
                    Assert.Equal(2.5, row.GetFloat("Amount"));
                    Assert.Equal(2.5m, row.GetDecimal("Amount"));
                    byte[] buffer = new byte[4];
                    // GetBytes copies into the four-byte buffer and returns the count copied: 2
                    // for the two stored bytes.
                    Assert.Equal(2, row.GetBytes("Data", 0, buffer, 0, 4));
                    Assert.False(row.IsFieldNull("Num"));

                    Assert.True(r.Read());
                    // Every column but ID is null in the second row, so the getters return their
                    // defaults: zero for numbers, an empty string, DateTime.MinValue, false, char
                    // 0 and a zero byte count.
                    Assert.True(row.IsFieldNull("Num"));
                    Assert.Equal(0, row.GetInt32("Num") + row.GetInt16("Small") + row.GetInt8("Small") + row.GetInt64("Big"));
                    Assert.Equal("", row.GetString("Name"));
                    Assert.Equal(DateTime.MinValue, row.GetDateTime("Created"));
                    Assert.False(row.GetBool("Flag"));
                    Assert.Equal((char)0, row.GetChar("Code"));
                    Assert.Equal(0m, row.GetDecimal("Amount"));
                    Assert.Equal(0, row.GetBytes("Data", 0, buffer, 0, 4));
                }
            }
        }

        [Fact]
        public void BulkSupportPoolsAndFetchSizeOnTheOraclePath()
        {
            using (DatabaseConnection db = DataTests.Open())
            {
                // None of the bulk paths are reported as supported on this connection; after
                // clearing its own pool and all pools, CanConnect must still succeed.
                Assert.False(db.IsBulkInsertSupported());
                Assert.False(db.IsBulkUpdateSupported());
                Assert.False(db.IsBulkDeleteSupported());
                Assert.False(db.IsBulkCopySupported());
                db.ClearPool();
                db.ClearAllPools();
                Assert.True(db.CanConnect());

                IDbCommand cmd = db.CreateCommand();
                // A request of 500000 is taken as is; the later, smaller request of 1000 leaves it
                // at 500000, so the fetch size is not lowered here.
                db.SetCmdFetchSize(cmd, false, 500000);
                Assert.Equal(500000, ((OracleCommand)cmd).FetchSize);
                db.SetCmdFetchSize(cmd, false, 1000);
                Assert.Equal(500000, ((OracleCommand)cmd).FetchSize);
                cmd.CommandText = "SELECT HierID, HierType FROM HIERARCHY";
                cmd.ExecuteReader().Dispose();
                // After a query has run on the command, a request with true and 1000000 is
                // expected to raise the size above 500000.
                db.SetCmdFetchSize(cmd, true, 1000000);
                Assert.True(((OracleCommand)cmd).FetchSize > 500000);
            }
        }

        [Fact]
        public void SqlSelectOnSettingsOpensItsOwnConnectionAndReturnsAReadableReader()
        {
            // Built from settings alone, SqlSelect opens its own connection; the :HierID name is
            // bound by the Add call below.
            SqlSelect select = new SqlSelect(Settings);
            select.CommandText = "SELECT HierType FROM HIERARCHY WHERE HierID = :HierID";
            select.Add("HierID", 1);
            using (IDataReader r = select.Execute())
            {
                Assert.True(r.Read());
                Assert.Equal(1, Convert.ToInt32(r[0]));
            }
        }

        [Fact]
        public void SharedConnectionIsUsedWithItsSettings()
        {
            using (DatabaseConnection owner = DataTests.Open())
            {
                // The shared wrapper carries owner's already open connection and settings; owner
                // keeps them and disposes them at the end of the using block.
                SharedDbConnection shared = new SharedDbConnection { Connection = owner.Connection, DbSettings = owner.DbSettings };
                // The new DatabaseConnection uses the same connection and settings objects, as the
                // Assert.Same checks require.
                DatabaseConnection db = new DatabaseConnection(shared);
                Assert.False(db.IsBulkInsertSupported());
                Assert.Same(owner.Connection, db.Connection);
                Assert.Same(owner.DbSettings, db.DbSettings);
                using (IDataReader r = db.ExecuteReaderSql("SELECT COUNT(*) FROM HIERARCHY"))
                {
                    Assert.True(r.Read());
                    Assert.True(db.GetInt64(r, 0) >= 1);
                }
            }
            // Building from a null shared connection and disposing it is expected not to throw.
            new DatabaseConnection((SharedDbConnection)null).Dispose();
        }

        [Fact]
        public void HelperIsFoundInARelativePrivateBinPathFromAnotherDirectory()
        {
            string before = Environment.CurrentDirectory;
            // A separate AppDomain with the same base directory and a PrivateBinPath of ".", so
            // probing is relative to the base directory rather than the working directory.
            AppDomain domain = AppDomain.CreateDomain("PrivateBin", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, PrivateBinPath = "." });
            try
            {
                domain.DoCallBack(LoadOracleHelperElsewhere);
            }
            finally
            {
                // Environment.CurrentDirectory is process-wide, so the change made inside the
                // other domain is undone here as well as unloading it.
                AppDomain.Unload(domain);
                Environment.CurrentDirectory = before;
            }
        }

        /// <summary>
        /// Static, so the delegate passed to DoCallBack carries no test-class instance into the
        /// other domain. Moving the working directory to the temp path shows the helper is still
        /// found through the private bin path; a null helper throws and fails the test.
        /// </summary>
        private static void LoadOracleHelperElsewhere()
        {
            Environment.CurrentDirectory = Path.GetTempPath();
            if (DbHelperLoader.LoadHelper(new DatabaseSettings(DatabaseSourceType.Oracle, "127.0.0.1", "MCRSPOS", "u", "p", false)) == null)
                throw new Exception("no helper");
        }

        [Fact]
        public void ServiceDefinitionFormsTheUrlFromItsPartsAndDefaults()
        {
            ServiceDefinition service = new ServiceDefinition { Protocol = "https", HostName = "gw", Port = 8443, URL = "svc/Main.asmx" };
            Assert.Equal("https://gw:8443/svc/Main.asmx", service.FormFullUrl());
            // An empty protocol and URL and no port fall back to http, 8080 and
            // EGateway/EGateway.asmx.
            Assert.Equal("http://gw:8080/EGateway/EGateway.asmx", new ServiceDefinition { Protocol = "", HostName = "gw", URL = "" }.FormFullUrl());
        }
    }
}
