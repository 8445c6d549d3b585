/*
 * Stores byte values under string keys in a CACHE_DATA table of the database configured under the
 * 'Cache' alias. Each value is mangled with SecMangleDataForObscureStorage before it is written
 * and demangled after it is read. Every public operation takes the static mLock and goes through
 * GetDatabase, which opens one shared static connection on first use and checks it with a trivial
 * query before reusing it. SetValue reads the current row first to choose between UPDATE and
 * INSERT, and a null value turns into DeleteKey. Close releases the shared connection, and the
 * next operation opens it again.
 */
using System;
using System.Text;
using RENRILIO.Data.Sql;
using SimphonyUtilities.Settings;
using EGateway = GalbeRia.EGateway;
using System.Data;

namespace CalnoNia
{
    public class CrossAppServerDataCache
    {
        /// <summary>
        /// One connection shared by all callers. The public methods touch it only while holding
        /// mLock, and GetDatabase replaces it when its check query returns no row.
        /// </summary>
        static DatabaseConnection mDb = null;
        public const string DB_ALIAS_CACHE = "Cache";
        /// <summary>
        /// Created in the static constructor, so it exists before any static method runs. Monitor
        /// locks are re-entrant, so SetValue can call DeleteKey while it already holds this lock.
        /// </summary>
        static private object mLock;

        static public void Close()
        {
            lock (mLock)
            {
                if (mDb != null)
                {
                    mDb.Close();
                    mDb = null;
                }
            }
        }

        /// <summary>
        /// Each instance's finalizer closes the shared static connection, so collecting any one
        /// instance also drops the connection for every other user of the class.
        /// </summary>
        ~CrossAppServerDataCache()
        {
            Close();
        }

        static CrossAppServerDataCache()
        {
            mLock = new Object();
        }

        static public void AquireReaderLock(String strKey, Int32 iTimeOutInMs)
        {
            throw new NotImplementedException("Locking not implemented yet");
        }

        static public void UpgradeToWriterLock(String strKey, Int32 iTimeOutInMs, out Int64 lockCookie)
        {
            throw new NotImplementedException("Locking not implemented yet");
        }

        static public void DowngradeFromWriterLock(String strKey, Int64 lockCookie)
        {
            throw new NotImplementedException("Locking not implemented yet");
        }

        static public void ReleaseReaderLock(String strKey)
        {
            throw new NotImplementedException("Locking not implemented yet");
        }

        /// <summary>
        /// Removes the row for strKey, and a key that does not exist deletes nothing. Any exception
        /// is caught and discarded, including a missing 'Cache' alias reported by GetDatabase, so
        /// the caller gets no signal about whether the delete happened.
        /// </summary>
        static public void DeleteKey(String strKey)
        {
            lock (mLock)
            {
                try
                {
                    DatabaseConnection dbConn = GetDatabase();
                    if (dbConn != null)
                    {
                        string deleteCmd = "DELETE FROM CACHE_DATA where CacheEntryKey = @CacheEntryKey";
                        DbParams paramsSql = new DbParams(dbConn.DbSettings.mDatabaseType);
                        using (IDbCommand cmd = DbUtils.CreateCommandWithParam(dbConn, deleteCmd))
                        {
                            paramsSql.Add(cmd, "CacheEntryKey", DbType.String);
                            paramsSql.Set(cmd, "CacheEntryKey", strKey);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns the demangled bytes for strKey, or null when no row exists or the stored data is
        /// empty. A row whose data fails to demangle raises an exception instead of returning null.
        /// Every exception is logged through LogAlways and then rethrown to the caller.
        /// </summary>
        static public byte[] GetValue(String strKey)
        {
            Boolean bErrorOnDeMangle = false;
            DatabaseConnection dbConn = null;
            byte[] btDecrKey;

            lock (mLock)
            {
                try
                {
                    dbConn = GetDatabase();
                    btDecrKey = GetDataValue(dbConn, strKey, ref bErrorOnDeMangle);
                    // A null result alone means not found. A null result together with the flag
                    // means the row exists but could not be read.
                    if (btDecrKey == null && bErrorOnDeMangle)
                    {
                        throw new System.Exception("Failed to demangle value");
                    }
                    return btDecrKey;
                }
                catch (System.Exception ex)
                {
                    LogUtils.LogAlways("CrossAppServerDataCache::GetValue fails: {0}", ex.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Writes btValue, mangled, under strKey. An existing row is updated in place, and so is a
        /// row whose old data could not be demangled. Otherwise a new row is inserted with
        /// ReadLockCount, WriteLockCount and WriteLockCookie set to zero.
        /// </summary>
        static public void SetValue(String strKey, byte[] btValue)
        {
            Boolean bErrorOnDeMangle = false;
            DatabaseConnection dbConn = null;

            lock (mLock)
            {
                // delete the key if passed value is null
                if (btValue == null)
                {
                    DeleteKey(strKey);
                    return;
                }

                byte[] btReadValue = null;

                // Read failures are ignored here. btReadValue then stays null, and the write falls
                // through to the insert path.
                try
                {
                    dbConn = GetDatabase();
                    if(dbConn != null)
                    {
                        btReadValue = GetDataValue(dbConn, strKey, ref bErrorOnDeMangle);
                    }
                }
                catch (System.Exception)
                {
                }

                // The output buffer is 200 bytes larger than the input. dataLength goes in as the
                // buffer size and comes back as the number of bytes written, and only those bytes
                // are stored. For example, a 50-byte value gets a 250-byte buffer, and dataToWrite
                // keeps just the first dataLength bytes.
                byte[] btDbData = new byte[btValue.Length + 200];
                uint dataLength = (uint)btDbData.Length;
                
                EGateway.SecurityApi.ESECRc retCode = EGateway.SecurityApi.ESECRc.SEC_SUCCESS;
                if ((retCode = EGateway.SecurityApi.SecMangleDataForObscureStorage(btValue, (uint)btValue.Length, btDbData, ref dataLength)) != EGateway.SecurityApi.ESECRc.SEC_SUCCESS)
                {
                    throw new Exception("Can't Mangle Data");
                }
                var dataToWrite = new byte[dataLength];
                Array.Copy(btDbData, dataToWrite, dataToWrite.Length);

                // A row whose old value could not be demangled still exists, so it is overwritten
                // rather than inserted a second time under the same key.
                if ((btReadValue != null) || bErrorOnDeMangle)
                {
                    if (dbConn != null)
                    {
                        string updateCmd = "UPDATE CACHE_DATA SET CacheEntryData = @CacheEntryData where CacheEntryKey = @CacheEntryKey";
                        DbParams paramsSql = new DbParams(dbConn.DbSettings.mDatabaseType);
                        using (IDbCommand cmd = DbUtils.CreateCommandWithParam(dbConn, updateCmd))
                        {
                            paramsSql.Add(cmd, "CacheEntryData", DbType.Binary);
                            paramsSql.Add(cmd, "CacheEntryKey", DbType.String);
                            paramsSql.Set(cmd, "CacheEntryData", dataToWrite);
                            paramsSql.Set(cmd, "CacheEntryKey", strKey);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    return;
                }

                string insertCmd = $"INSERT INTO CACHE_DATA (CacheEntryKey,CacheEntryData,ReadLockCount,WriteLockCount, WriteLockCookie)  VALUES(@CacheEntryKey, @CacheEntryData, 0, 0, 0 )";
                DbParams params1 = new DbParams(dbConn.DbSettings.mDatabaseType);
                using (IDbCommand cmdInsert = DbUtils.CreateCommandWithParam(dbConn, insertCmd))
                {
                    params1.Add(cmdInsert, "CacheEntryKey", DbType.String);
                    params1.Add(cmdInsert, "CacheEntryData", DbType.Binary);
                    
                    params1.Set(cmdInsert, "CacheEntryKey", strKey);
                    params1.Set(cmdInsert, "CacheEntryData", dataToWrite);

                    cmdInsert.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Looks up the 'Cache' alias on every call and throws if it is absent. On first use it
        /// opens mDb. Later calls run 'select 1' first, or 'select 1 from DUAL' on Oracle, which
        /// requires a FROM clause. mDb is kept only when that query returns a row. Otherwise mDb is
        /// closed, errors from the close are ignored, and a new connection is opened with the
        /// settings just read.
        /// </summary>
        static private DatabaseConnection GetDatabase()
        {
            DatabaseSettings dbSettings = EGateway.EGatewayAppParams.GetStaticDbSettings(DB_ALIAS_CACHE);
            if (dbSettings == null)
            {
                throw new Exception("Database Alias 'Cache' not found");
            }

            if (mDb == null)
            {
                mDb = new DatabaseConnection(dbSettings);
            }
            else
            {
                bool connStale = false;
                string validationStatement = null;
                
                if (dbSettings.mDatabaseType == DatabaseSourceType.Oracle)
                {
                    validationStatement = "select 1 from DUAL";
                }
                else
                {
                    validationStatement = "select 1";
                }

                try
                {
                    //
                    // if the connection is no longer usable, running the validation statement fails
                    // and the connection is replaced
                    //
                    using (IDbCommand cmd = DbUtils.CreateCommandWithParam(mDb, validationStatement))
                    {
                        using (IDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // connStale is true exactly when the check returned a row. Only a
                                // false value, from no row or from any exception, leads to the
                                // replacement below.
                                connStale = true;
                            }
                            reader.Close();
                        }     
                    }
                }
                catch (System.Exception)
                {
                    connStale = false;
                }

                if (!connStale)
                {
                    try
                    {
                        mDb.Close();
                    }
                    catch (System.Exception)
                    {
                        //ignore
                    }

                    mDb = null;
                    mDb = new DatabaseConnection(dbSettings);
                }
            }

            return mDb;
        }

        /// <summary>
        /// Selects the stored data for strKey and demangles it. bErrorOnDeMangle is reset first, so
        /// a true value left from the caller never survives, and it is set only when a non-empty
        /// row fails to demangle. No row, or empty data, returns null with the flag false. Errors
        /// from the query itself propagate to the caller.
        /// </summary>
        static private byte[] GetDataValue(DatabaseConnection dbConn, String strKey, ref Boolean bErrorOnDeMangle)
        {
            bErrorOnDeMangle = false;
            byte[] btDecrValue = null;

            string sqlCmd = "SELECT CacheEntryData FROM CACHE_DATA where CacheEntryKey = @CacheEntryKey";
            DbParams paramsSql = new DbParams(dbConn.DbSettings.mDatabaseType);
            using (IDbCommand cmd = DbUtils.CreateCommandWithParam(dbConn, sqlCmd))
            {
                paramsSql.Add(cmd, "CacheEntryKey", DbType.String);
                paramsSql.Set(cmd, "CacheEntryKey", strKey);
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        byte[] dbData = DbUtils.GetBytes(reader, 0);
                        if (dbData != null && dbData.Length > 0)
                        {
                            // The buffer is 100 bytes larger than the stored data. For example,
                            // 300 stored bytes get a 400-byte buffer, iDimDeMangleData goes in as
                            // 400 and comes back as the real length, and the result is trimmed to
                            // that length.
                            var btDemangleData = new byte[dbData.Length + 100];
                            var iDimDeMangleData = (uint)btDemangleData.Length;
                            if (EGateway.SecurityApi.SecDeMangleDataFromObscureStorage(dbData, (uint)dbData.Length, btDemangleData, ref iDimDeMangleData) == EGateway.SecurityApi.ESECRc.SEC_SUCCESS)
                            {
                                btDecrValue = new byte[iDimDeMangleData];
                                Array.Copy(btDemangleData, btDecrValue, btDecrValue.Length);
                            }
                            else
                            {
                                bErrorOnDeMangle = true;
                            }
                        }
                    }
                    reader.Close();
                }

            }

            return btDecrValue;
        }
    }
}
