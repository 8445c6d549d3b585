/*
 * Provides the shared DBTEST fixture and the tests of DatabaseConnection itself: opening from
 * settings, the insert, update, select and delete statement classes, transactions, typed column
 * getters, and DbUtils with DbParams. ScratchTable creates the table, Open hands each test its own
 * connection from the "default" alias, and the Let extension lets an insert be built and run in
 * one expression. Rows are added and seldom removed, so most checks select by the IDs or names
 * their own test created.
 */
using System;
using System.Data;
using System.Reflection;
using CalnoNia;
using RENRILIO.Data.Sql;
using SimphonyUtilities.Settings;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A scratch table with one column of each type the typed getters read, created once through
    /// the project's own connection.
    /// </summary>
    public class ScratchTable
    {
        /// <summary>
        /// Both test classes take this fixture, so the constructor can run more than once per run;
        /// IF NOT EXISTS makes later runs do nothing. ID defaults to the next sequence value, so
        /// inserts may leave it out.
        /// </summary>
        public ScratchTable()
        {
            using (DatabaseConnection db = DataTests.Open())
            {
                db.ExecuteSql("CREATE SEQUENCE IF NOT EXISTS SEQ_DBTEST");
                db.ExecuteSql("CREATE TABLE IF NOT EXISTS DBTEST (ID NUMBER(19) DEFAULT NEXT VALUE FOR SEQ_DBTEST PRIMARY KEY, "
                    + "Flag NUMBER(1), Small NUMBER(5), Num NUMBER(10), Big NUMBER(19), Amount NUMBER(12,2), Name VARCHAR2(40), "
                    + "Created DATE, GuidValue RAW(16), Data BLOB, Code CHAR(1), ObjectNumber NUMBER(10), HierStrucID NUMBER(19))");
            }
        }
    }

    public class DataTests : IClassFixture<ScratchTable>
    {
        /// <summary>
        /// Each call makes a new connection that the caller owns and must dispose.
        /// </summary>
        public static DatabaseConnection Open()
        {
            return new DatabaseConnection(DatabaseSettings.GetDbSettings("default"));
        }

        /// <summary>
        /// Takes the WHERE text as raw SQL; passing the transaction lets the count see rows written
        /// but not yet committed in it.
        /// </summary>
        private static long Count(DatabaseConnection db, string where, IDbTransaction trans = null)
        {
            using (IDataReader r = db.ExecuteReaderSql("SELECT COUNT(*) FROM DBTEST WHERE " + where, trans))
            {
                // COUNT(*) always yields one row, so the result of Read is not checked.
                r.Read();
                return db.GetInt64(r, 0);
            }
        }

        [Fact]
        public void ConnectionOpensFromSettingsAndRefusesUnknownTypes()
        {
            // An alias with no entry is expected to come back as usable settings of Oracle type
            // with the password shown, on which a connection succeeds.
            DatabaseSettings settings = DatabaseSettings.GetDbSettings("NoSuchAlias");
            Assert.Equal(DatabaseSourceType.Oracle, settings.mDatabaseType);
            Assert.Equal("elmetor", settings.mPassword);
            using (DatabaseConnection db = new DatabaseConnection(settings))
            {
                Assert.True(db.CanConnect());
            }

            // An unsupported type string makes the constructor throw; the reason sits in the inner
            // SqlException's private mType field, read by reflection.
            SqlException ex = Assert.Throws<SqlException>(() => new DatabaseConnection(new DatabaseSettings("access", "127.0.0.1", "MCRSPOS", "elmetor", DatabaseSettings.EncryptionKey("simphony", "x"))));
            FieldInfo type = typeof(SqlException).GetField("mType", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(SqlException.ExceptionType.DCE_UNKNOWN_DB_TYPE, type.GetValue(ex.InnerException));
        }

        [Fact]
        public void StatementsInsertUpdateSelectDeleteAndPage()
        {
            using (DatabaseConnection db = Open())
            {
                SqlInsert ins = new SqlInsert("DBTEST", db);
                ins.Add("Name", "statement row");
                ins.Add("Num", 5);
                long id = ins.Run();
                Assert.True(id > 0);
                // A second row with the same Name and no returned ID, so the select below finds
                // two rows.
                SqlInsert noId = new SqlInsert("DBTEST", db);
                noId.Add("Name", "statement row");
                noId.RunNoId();

                SqlUpdate upd = new SqlUpdate(db, "DBTEST");
                upd.Add("Num", 6);
                upd.Run("ID", id);
                // The update keyed on ID touches exactly the one row.
                Assert.Equal(1, upd.RowsAffected);

                SqlSelect sel = new SqlSelect(db);
                sel.CommandText = "SELECT ID, Num FROM DBTEST WHERE Name = :Name ORDER BY ID";
                sel.Add("Name", "statement row");
                using (IDataReader r = sel.Execute())
                {
                    Assert.True(r.Read());
                    Assert.Equal(id, db.GetInt64(r, 0));
                    Assert.Equal(6, db.GetInt32(r, 1));
                    Assert.True(r.Read());
                }

                DataSet ds = new DataSet();
                IDbCommand cmd = db.CreateCommand();
                cmd.CommandText = "SELECT ID FROM DBTEST WHERE Name = 'statement row' ORDER BY ID";
                // The last two arguments page the result, and exactly one row is expected in the
                // Rows table.
                db.FillDataSet(ds, cmd, "Rows", 1, 5);
                Assert.Single(ds.Tables["Rows"].Rows);

                new SqlDelete("DBTEST", db).Run("ID", id);
                Assert.Equal(0, Count(db, "ID = " + id));

                // Statements given this transaction see its rows, and the rollback then removes
                // them.
                IDbTransaction trans = db.Connection.BeginTransaction();
                db.ExecuteSql("INSERT INTO DBTEST (Name) VALUES ('rolled back')", trans);
                Assert.Equal(1, Count(db, "Name = 'rolled back'", trans));
                long inTrans = new SqlInsert("DBTEST", db, trans).Let(i => i.Add("Name", "in transaction")).Run();
                // Asked inside the transaction, GetLastIdentity returns the ID that the
                // transactional insert just received.
                Assert.Equal(inTrans, db.GetLastIdentity(trans, "DBTEST"));
                trans.Rollback();
                Assert.Equal(0, Count(db, "Name = 'rolled back'"));
                // :Unbound has no bound parameter, so execution is expected to throw.
                Assert.ThrowsAny<Exception>(() => db.ExecuteSql("UPDATE DBTEST SET Num = :Unbound WHERE ID = 0"));
            }
        }

        [Fact]
        public void TypedGettersReadStoredValuesAndNullDefaults()
        {
            // The Guid is stored as its 16 bytes in the RAW(16) column and must come back equal
            // through GetGuid.
            Guid guid = Guid.NewGuid();
            // A leap-day time with seconds, to check that the DATE column keeps both date and
            // time.
            DateTime created = new DateTime(2024, 2, 29, 13, 45, 10);
            using (DatabaseConnection db = Open())
            {
                SqlInsert ins = new SqlInsert("DBTEST", db);
                ins.Add("Flag", true);
                ins.Add("Small", (short)-7);
                ins.Add("Num", 123456);
                ins.Add("Big", 9000000000L);
                ins.Add("Amount", 12.34m);
                ins.Add("Name", "typed");
                ins.Add("Created", created);
                ins.Add("GuidValue", guid.ToByteArray());
                ins.Add("Data", new byte[] { 1, 2, 3 });
                ins.Add("Code", "Z");
                long id = ins.Run();
                // The second row sets only Name, to null, so every selected column is null.
                long nullId = new SqlInsert("DBTEST", db).Let(i => i.Add("Name", null)).Run();

                string cols = "SELECT Flag, Small, Num, Big, Amount, Name, Created, GuidValue, Data, Code FROM DBTEST WHERE ID = ";
                using (IDataReader r = db.ExecuteReaderSql(cols + id))
                {
                    Assert.True(r.Read());
                    Assert.True(db.GetBoolean(r, 0));
                    Assert.Equal((short)-7, db.GetInt16(r, 1));
                    Assert.Equal(123456, db.GetInt32(r, 2));
                    Assert.Equal(9000000000L, db.GetInt64(r, 3));
                    Assert.Equal(12.34m, db.GetDecimal(r, 4));
                    Assert.Equal("typed", db.GetString(r, 5));
                    Assert.Equal(created, db.GetDateTime(r, 6));
                    Assert.Equal(guid, db.GetGuid(r, 7));
                    Assert.Equal(new byte[] { 1, 2, 3 }, db.GetBytes(r, 8));
                    // GetChar takes the value to return for a null as its third argument; here the
                    // stored Z comes back.
                    Assert.Equal('Z', db.GetChar(r, 9, '?'));
                }
                using (IDataReader r = db.ExecuteReaderSql(cols + nullId))
                {
                    Assert.True(r.Read());
                    // Null defaults: false, zeros, 0m, an empty string, DateTime.MinValue,
                    // Guid.Empty, a null byte array and the supplied '?'.
                    Assert.False(db.GetBoolean(r, 0));
                    Assert.Equal(0, db.GetInt16(r, 1) + db.GetInt32(r, 2) + db.GetInt64(r, 3));
                    Assert.Equal(0m, db.GetDecimal(r, 4));
                    Assert.Equal("", db.GetString(r, 5));
                    Assert.Equal(DateTime.MinValue, db.GetDateTime(r, 6));
                    Assert.Equal(Guid.Empty, db.GetGuid(r, 7));
                    Assert.Null(db.GetBytes(r, 8));
                    Assert.Equal('?', db.GetChar(r, 9, '?'));
                }
            }
        }

        [Fact]
        public void DbUtilsRunsAtNameSqlWithDbParamsAndReadsBack()
        {
            using (DatabaseConnection db = Open())
            {
                // DbParams is built for the connection's database source and adds and sets
                // parameters by bare name, without the @.
                DbParams param = new DbParams(db.DataBaseSource);
                // The SQL is written with @ names; the test relies on CreateCommandWithParam and
                // DbParams together to run it on this connection.
                IDbCommand cmd = DbUtils.CreateCommandWithParam(db, "INSERT INTO DBTEST (Name, Num, Flag, Created) VALUES (@name, @num, @numflag, @created)");
                param.Add(cmd, "name", DbType.String);
                param.Add(cmd, "num", DbType.Int32);
                param.Add(cmd, "numflag", DbType.Boolean);
                param.Add(cmd, "created", DbType.DateTime);
                param.Set(cmd, "name", "dbutils");
                param.Set(cmd, "num", 42);
                param.Set(cmd, "numflag", true);
                param.Set(cmd, "created", new DateTime(2025, 1, 2, 3, 4, 5));
                // Runs the insert with no transaction and returns the new ID from DBTEST.
                long id = DbUtils.RunCommandWithIdentity(cmd, db, null, "DBTEST");

                IDbCommand select = DbUtils.CreateCommandWithParam(db, "SELECT Num, Big, Flag, Name, Data, Created FROM DBTEST WHERE ID = @id");
                param.Add(select, "id", DbType.Int64);
                param.Set(select, "id", id);
                using (IDataReader r = select.ExecuteReader())
                {
                    Assert.True(r.Read());
                    Assert.Equal(42, DbUtils.GetInt32(r, 0));
                    // Big was not inserted, so its null reads as 0L, and the null Data reads as a
                    // null array.
                    Assert.Equal(0L, DbUtils.GetInt64(r, 1));
                    Assert.True(DbUtils.GetBoolean(r, 2));
                    Assert.Equal("dbutils", DbUtils.GetString(r, 3));
                    Assert.Null(DbUtils.GetBytes(r, 4));
                    DateTime created;
                    // GetDateTime reports through its result whether a value was present and
                    // passes it out through the out argument.
                    Assert.True(DbUtils.GetDateTime(r, 5, out created));
                    Assert.Equal(new DateTime(2025, 1, 2, 3, 4, 5), created);
                }
            }
        }

        [Fact]
        public void EnterpriseRootComesFromTheHierarchy()
        {
            using (DatabaseConnection db = Open())
            {
                IDbTransaction trans = db.Connection.BeginTransaction();
                // The enterprise row is renumbered inside a transaction that is rolled back
                // afterwards, so the change is never kept.
                db.ExecuteSql("UPDATE HIERARCHY_STRUCTURE SET HierStrucID = 77 WHERE HierStrucID = 1", trans);
                // Called without the transaction, GetEnterpriseHierStrucID is still expected to
                // see 77 on the same connection.
                Assert.Equal(77L, CRvcHierarchy.GetEnterpriseHierStrucID(db));
                trans.Rollback();
            }
        }
    }

    internal static class TestExtensions
    {
        /// <summary>
        /// Runs the action on the value and returns that same value, so a builder can be set up and
        /// used in one expression, as in new SqlInsert(...).Let(i =&gt; i.Add(...)).Run().
        /// </summary>
        public static T Let<T>(this T value, Action<T> action)
        {
            action(value);
            return value;
        }
    }
}
