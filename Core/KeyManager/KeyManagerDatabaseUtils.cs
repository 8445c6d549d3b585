/*
 * Points the shared database settings at a settings file, checks that the Cache alias can be
 * connected to, and creates or looks up the EKEY and PPHRASE tables. Initialize stores the file
 * and resets the settings library to it before running the connection check, so later
 * GetDbSettings lookups read from that file. Work that depends on the database engine is routed by
 * the alias's mDatabaseType to one of two private nested classes: one issues SQL Server statements
 * and the other issues Oracle statements. Failures from settings lookups and connection tests are
 * rethrown as plain Exceptions whose message names the alias.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;

using SimphonyUtilities.Settings;

namespace KeyManager
{
    public class KeyManagerDatabaseUtils
    {
        /// <summary>
        /// Only SetDbSettingsFile writes this field, and Reset leaves it unchanged.
        /// </summary>
        private static String dbSettingsFile;

        public static void Initialize(string file)
        {
            try
            {
                // An empty path skips both the reset and the connection check. A null path is not
                // equal to String.Empty, so it goes on to SetDbSettingsFile.
                if (file != String.Empty)
                {
                    // The reset must come first, because CheckDatabaseSettings looks up the Cache
                    // alias through GetDbSettings from whatever file the settings library is using
                    // at that moment.
                    SetDbSettingsFile(file, false);
                    CheckDatabaseSettings();
                }
            }
            catch (Exception ex){
                throw ex;
            }
            
        }

        private static void SetDbSettingsFile(string file, bool isLegacyCompatible)
        {
            dbSettingsFile = file;
            DatabaseSettings.ResetSettingsFile(file, isLegacyCompatible);
        }

        public static void TestConnection(DatabaseSettings.DatabaseAlias dbAlias)
        {
            // This lookup runs outside the try, so a missing alias surfaces with the "Database
            // Settings not found" message from GetDbSettings rather than the connection message.
            DatabaseSettings dbSettings = GetDbSettings(dbAlias);

            try
            {
                // Constructing the connection is the test itself: the connection is closed at once
                // and nothing is queried.
                RENRILIO.Data.Sql.DatabaseConnection dbCon = new RENRILIO.Data.Sql.DatabaseConnection(dbSettings);
                if (dbCon != null)
                {
                    dbCon.Close();
                }
            }
            catch (Exception ex)
            {
                // Only the original Message text is kept, on a new line after the alias, and the
                // original exception is not attached as InnerException. For alias Cache the
                // message reads "Can not create Connection to Database Alias: Cache" followed by
                // the driver's message.
                String s = String.Format("Can not create Connection to Database Alias: {0}", dbAlias.ToString());
                String m = String.Format("\r\nException: {0}", ex.Message);
                throw new Exception(s + m);
            }
        }

        /// <summary>
        /// Cache is tested for EKEY and then for PPHRASE, and the first failure stops the second
        /// test.
        /// </summary>
        public static void CheckDatabaseSettings()
        {
            try
            {
                //To Test EKEY Connection
                TestConnection(DatabaseSettings.DatabaseAlias.Cache);

                //To Test PPHRASE Connection
                TestConnection(DatabaseSettings.DatabaseAlias.Cache);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        public static bool IsTableExist(string tableName, DatabaseSettings dbSetting)
        {
            // An empty name returns false without opening a connection. A null name passes this
            // check and then fails in ToLower inside the engine helpers.
            if (tableName == String.Empty)
            {
                return false;
            }

            // The connection is opened before the engine check, so an engine that is neither SQL
            // Server nor Oracle still connects and then falls through to false.
            using (RENRILIO.Data.Sql.DatabaseConnection dbCon = new RENRILIO.Data.Sql.DatabaseConnection(dbSetting))
            {
                if (dbSetting.mDatabaseType == DatabaseSourceType.SqlServer)
                {
                    return MSSQLKeyDbUtils.IsTableExist(tableName, dbCon);
                }
                else if (dbSetting.mDatabaseType == DatabaseSourceType.Oracle)
                {
                    return OracleKeyDbUtils.IsTableExist(tableName, dbCon);
                }
            }

            return false;
        }

        public static DatabaseSettings GetDbSettings(DatabaseSettings.DatabaseAlias dbAlias)
        {
            try
            {
                return SimphonyUtilities.Settings.DatabaseSettings.GetDbSettings(dbAlias);
            }
            catch (Exception ex)
            {
                String s = String.Format("Database Settings not found for Alias: {0}", dbAlias.ToString());
                String m = String.Format("\r\nException: {0}", ex.Message);
                throw new Exception(s + m);
            }
        }

        public static DatabaseSettings GetDbSettings(String alias)
        {
            // The upper-casing happens before the try, so a null alias throws
            // NullReferenceException without the wrapping message. Otherwise an alias given as
            // "cache" is looked up as "CACHE".
            alias = alias.ToUpper();
            try
            {
                return SimphonyUtilities.Settings.DatabaseSettings.GetDbSettings(alias);
            }
            catch (Exception ex)
            {
                String s = String.Format("Database Settings not found for Alias: {0}", alias);
                String m = String.Format("\r\nException: {0}", ex.Message);
                throw new Exception(s + m);
            }
        }

        public static void Reset()
        {
            // Unlike SetDbSettingsFile, this passes no path, and the static dbSettingsFile keeps
            // its previous value.
            SimphonyUtilities.Settings.DatabaseSettings.ResetSettingsFile();
        }

        /// <summary>
        /// Both tables are created on the Cache alias's database. Nothing here checks for
        /// existing tables, so on a database that already has them the first CREATE raises an
        /// error.
        /// </summary>
        public static void CreateSchema()
        {
            DatabaseSettings dbSetting = GetDbSettings(DatabaseSettings.DatabaseAlias.Cache);

            if (dbSetting.mDatabaseType == DatabaseSourceType.SqlServer)
            {
                MSSQLKeyDbUtils.CreateSchemas(dbSetting);
            }
            else if (dbSetting.mDatabaseType == DatabaseSourceType.Oracle)
            {
                OracleKeyDbUtils.CreateSchemas(dbSetting);
            }
            else
            {
                // Any engine other than the two supported ones fails here, before any connection
                // is opened for schema work.
                throw new Exception("Unidentified Database Type for Alias: Cache");
            }
        }

        private static class MSSQLKeyDbUtils
        {
            public static void CreateSchemas(DatabaseSettings dbSettings)
            {

                // This first connection exists only to clear the pool and is disposed before the
                // DDL connection is created, so the CREATE statements run on a connection obtained
                // after the clear.
                using (RENRILIO.Data.Sql.DatabaseConnection dbCon = new RENRILIO.Data.Sql.DatabaseConnection(dbSettings))
                {
                    // clear the connection pool to ensure we aren't async reading.
                    dbCon.ClearPool();
                }

                using (RENRILIO.Data.Sql.DatabaseConnection dbCon = new RENRILIO.Data.Sql.DatabaseConnection(dbSettings))
                {

                    // create EKEY table
                    string sqlCreateEKeyTable = string.Concat(
                        "CREATE TABLE EKEY(",
                        " EncrKeyID       int     IDENTITY(1,1),",
                        " EncryptionKeyID       int     not null,",
                        " KeyData               image   not null,",
                        " CONSTRAINT PK_ENCRYPTIONKEY PRIMARY KEY NONCLUSTERED (EncrKeyID),",
                        " CONSTRAINT UQ_ENCRYPTIONKEY UNIQUE (EncryptionKeyID))");
                    // IDENTITY(1,1) fills EncrKeyID, starting at 1 and stepping by 1.
                    // EncryptionKeyID must be supplied on insert, and the UNIQUE constraint
                    // rejects a second row with the same value.
                    dbCon.ExecuteSql(sqlCreateEKeyTable);

                    // create PPHRASE table
                    string sqlCreatePassphraseTable = string.Concat(
                        "CREATE TABLE PPHRASE(",
                        " PassphraseID       int     IDENTITY(1,1),",
                        " Data               image   not null,",
                        " CONSTRAINT PK_PASSPHRASE PRIMARY KEY NONCLUSTERED (PassphraseID))");
                    // Each CREATE is a separate ExecuteSql call and nothing here wraps them in a
                    // transaction, so if this one fails the EKEY table created above remains.
                    dbCon.ExecuteSql(sqlCreatePassphraseTable);
                }
            }

            public static bool IsDatabaseExist(string dbName, RENRILIO.Data.Sql.DatabaseConnection dbConnMaster)
            {
                StringBuilder sb = new StringBuilder();
                // Both sides are lower-cased for a case-insensitive match, and each single quote
                // is doubled, so o'neil becomes 'o''neil' inside the literal. Any returned row
                // means the database exists.
                sb.AppendFormat("select * from sys.databases where LOWER(name) = '{0}'", dbName.ToLower().Replace("'", "''"));

                using (IDataReader rdrQuery = dbConnMaster.ExecuteReaderSql(sb.ToString()))
                {
                    if (rdrQuery.Read())
                    {
                        return true;
                    }
                    return false;
                }
            }

            public static bool IsTableExist(string tableName, RENRILIO.Data.Sql.DatabaseConnection dbConn)
            {
                StringBuilder sb = new StringBuilder();
                // Type 'U' limits the match to user tables, so a view or system object with the
                // same name returns false.
                sb.AppendFormat("SELECT * FROM SYSOBJECTS WHERE LOWER(name) = '{0}' and type = 'U' ", tableName.ToLower().Replace("'", "''"));

                using (IDataReader rdrQuery = dbConn.ExecuteReaderSql(sb.ToString()))
                {
                    if (rdrQuery.Read())
                    {
                        return true;
                    }
                    return false;
                }
            }
        }

        private static class OracleKeyDbUtils
        {
            public static void CreateSchemas(DatabaseSettings dbSettings)
            {

                using (RENRILIO.Data.Sql.DatabaseConnection dbCon = new RENRILIO.Data.Sql.DatabaseConnection(dbSettings))
                {
                    // clear the connection pool to ensure we aren't async reading.
                    dbCon.ClearPool();
                }

                using (RENRILIO.Data.Sql.DatabaseConnection dbCon = new RENRILIO.Data.Sql.DatabaseConnection(dbSettings))
                {
                    // Each table gets a sequence created before it and a BEFORE INSERT trigger
                    // created after it, because the trigger needs both to exist. The first EKEY
                    // row receives EncrKeyID 1. With CACHE 20, cached values that are never used
                    // can be lost, so ids may skip numbers.
                    dbCon.ExecuteSql("CREATE SEQUENCE SEQ_EKEY START WITH 1 INCREMENT BY 1 NOMINVALUE NOMAXVALUE NOCYCLE CACHE 20 NOORDER");

                    string sqlCreateEKeyTable = string.Concat(
                        "CREATE TABLE EKEY(",
                        " EncrKeyID     NUMBER(10, 0)    NOT NULL,",
                        " EncryptionKeyID       NUMBER(10, 0)    NOT NULL,",
                        " KeyData       LONG RAW    NOT NULL,",
                        " CONSTRAINT PK_EKEY PRIMARY KEY (EncrKeyID),",
                        " CONSTRAINT UQ_EKEY UNIQUE (EncryptionKeyID))");

                    // KeyData is LONG RAW here, while PPHRASE.Data below is a BLOB.
                    dbCon.ExecuteSql(sqlCreateEKeyTable);

                    // The trigger assigns SEQ_EKEY.NEXTVAL to EncrKeyID for every row without a
                    // condition, so any value an insert supplies for that column is replaced.
                    dbCon.ExecuteSql("CREATE TRIGGER TRG_EKEY BEFORE INSERT ON EKEY REFERENCING OLD AS OLD NEW AS NEW FOR EACH ROW BEGIN SELECT SEQ_EKEY.NEXTVAL INTO :NEW.EncrKeyID FROM DUAL;END;");

                    dbCon.ExecuteSql("CREATE SEQUENCE SEQ_PPHRASE START WITH 1 INCREMENT BY 1 NOMINVALUE NOMAXVALUE NOCYCLE CACHE 20 NOORDER");

                    string sqlCreatePassphraseTable = string.Concat(
                        "CREATE TABLE PPHRASE(",
                        " PassphraseID     NUMBER(10, 0)    NOT NULL,",
                        " Data       BLOB    NOT NULL,",
                        " CONSTRAINT PK_PPHRASE PRIMARY KEY (PassphraseID))");

                    dbCon.ExecuteSql(sqlCreatePassphraseTable);

                    dbCon.ExecuteSql("CREATE TRIGGER TRG_PPHRASE BEFORE INSERT ON PPHRASE REFERENCING OLD AS OLD NEW AS NEW FOR EACH ROW BEGIN SELECT SEQ_PPHRASE.NEXTVAL INTO :NEW.PassphraseID FROM DUAL;END;");
                }
            }

            public static bool IsDatabaseExist(string dbName, RENRILIO.Data.Sql.DatabaseConnection dbConnMaster)
            {
                StringBuilder sb = new StringBuilder();
                // An Oracle schema corresponds to a user, so existence is checked against
                // ALL_USERS by USERNAME, lower-cased and with quotes doubled as in the SQL Server
                // version.
                sb.AppendFormat("SELECT * FROM ALL_USERS WHERE LOWER(USERNAME) = '{0}'", dbName.ToLower().Replace("'", "''"));

                using (IDataReader rdrQuery = dbConnMaster.ExecuteReaderSql(sb.ToString()))
                {
                    if (rdrQuery.Read())
                    {
                        return true;
                    }
                    return false;
                }
            }

            public static bool IsTableExist(string tableName, RENRILIO.Data.Sql.DatabaseConnection dbConn)
            {
                StringBuilder sb = new StringBuilder();
                // USER_TABLES lists only tables owned by the connected user, so a table with the
                // same name in another schema is not found.
                sb.AppendFormat("SELECT * FROM USER_TABLES WHERE LOWER(TABLE_NAME) = '{0}'", tableName.ToLower().Replace("'", "''"));

                using (IDataReader rdrQuery = dbConn.ExecuteReaderSql(sb.ToString()))
                {
                    if (rdrQuery.Read())
                    {
                        return true;
                    }
                    return false;
                }
            }
        }
    }
}
