using System;
using System.Collections;
using System.Data;
using CalnoNia;
using RENRILIO.Data;
using RENRILIO.Data.Sql;
using static GalbeRia.EGateway.SecurityApi;
using SimphonyUtilities.Settings;

namespace KeyManager
{
    /// <summary>
    /// Moves encryption keys and the passphrase from an SDATA key database into the EKEY and
    /// PPHRASE tables of the Cache database, and checks that stored card data still decrypts and
    /// re-encrypts.
    /// </summary>
    public class KeyManager
    {
        DatabaseSettings mDbSettingsKey = null;
        DatabaseSettings mDbSettingsTransaction = null;

        /// <summary>
        /// Both settings are resolved once here and reused by every method: Cache holds EKEY and
        /// PPHRASE, and TotalsPosting holds KEY_ROTATION_STATUS, KEY_DB_INFO and SECURE_DETAIL.
        /// </summary>
        public KeyManager() 
        {
            this.mDbSettingsKey = KeyManagerDatabaseUtils.GetDbSettings(DatabaseSettings.DatabaseAlias.Cache);
            this.mDbSettingsTransaction = KeyManagerDatabaseUtils.GetDbSettings(DatabaseSettings.DatabaseAlias.TotalsPosting);
        }
        /// <summary>
        /// Verify if it's ok to proceed with creation and extraction of Encryption Key DB. 
        /// The logical condition is that the RotationStatus in table KEY_ROTATION_STATUS should be set to 1 by product RENRILIO
        /// before EKDB and MCRSCACHE could be updated by this condition.
        /// </summary>
        /// <returns>True - it's ok to proceed. False - it's not ok to proceed.</returns>
        public bool IsOkToProceed()
        {
            // An older database has no rotation status table; it is ok to proceed there.
            if (!KeyManagerDatabaseUtils.IsTableExist("KEY_ROTATION_STATUS", this.mDbSettingsTransaction))
            {
                return true;
            }

            using (DatabaseConnection dbConn = new DatabaseConnection(this.mDbSettingsTransaction))
            {
                string sql = "SELECT KeyRotationStatusID, RotationStatus FROM KEY_ROTATION_STATUS ORDER BY KeyRotationStatusID";
                int rotationStatus = 0;
                bool retVal = true;

                using (IDataReader reader = dbConn.ExecuteReaderSql(sql))
                {
                    // Only the first row, the one with the lowest KeyRotationStatusID, decides the
                    // result. An empty result returns true, the same as status 1.
                    if (reader.Read())
                    {
                        rotationStatus = DbUtils.GetInt32(reader, 1);
                    }
                    else
                    {
                        return true; //backward compatibility support: table does not exist. Not going through RENRILIO, declare OK to proceed
                    }
                }

                // Any status other than 1 falls through to false.
                if (retVal && rotationStatus == 1)//not yet start, ok to proceed
                {
                    return true;
                }
            }

            return false;//current rotation state has progressed, it's not OK to proceed without any action
        }

        public bool IsKeyNeedsToBeMovedToCacheDb()
        {
            // Only the absence of EKEY is tested. An EKEY table that exists but is empty still
            // returns false.
            return !KeyManagerDatabaseUtils.IsTableExist("EKEY", this.mDbSettingsKey);
        }

        public void CreateSchema(ref string status)
        {
            // check if Encryption Key DB already exist, create only if it doesn't exist
            bool ekdbExist = KeyManagerDatabaseUtils.IsTableExist("EKEY", this.mDbSettingsKey);
            bool pphraseExist = KeyManagerDatabaseUtils.IsTableExist("PPHRASE", this.mDbSettingsKey);

            if (ekdbExist && pphraseExist)
            {
                status = "Tables EKEY and PPHRASE already exist in MCRSCACHE.";
                return;
            }
            else if (ekdbExist == false && pphraseExist == false)
            {
                // Reached only when both tables are missing; a lone EKEY or PPHRASE is the
                // inconsistent state below.
                KeyManagerDatabaseUtils.CreateSchema();
                status = "Successfully created tables EKEY and PPHRASE in MCRSCACHE.";
                return;
            }
            else if (ekdbExist || pphraseExist)
            {
                throw new Exception("The database is in inconsistent state. Only one of the two tables: EKEY, PPHRASE exist in MCRSCACHE. Require manual intervention.");
            }
        }


        #region FUTURE

        /// <summary>
        /// Decides from row presence alone whether to copy keys from an SDATA database and reports
        /// the outcome through status. A copy happens only when both EKEY and PPHRASE are empty and
        /// KEY_DB_INFO exists. Exceptions reach the caller.
        /// </summary>
        public void ExtractKeys(ref string status)
        {
            try
            {
                status = string.Empty;

                string sql;
                bool ekdbHasData = false;
                bool cfgdbHasData = false;
                using (DatabaseConnection dbConn = new DatabaseConnection(this.mDbSettingsKey))
                {
                    // check if the key database contains data
                    sql = "SELECT * FROM EKEY";
                    using (IDataReader reader = dbConn.ExecuteReaderSql(sql))
                    {
                        if (reader.Read())
                        {
                            ekdbHasData = true;
                        }
                    }
                    sql = "SELECT * FROM PPHRASE";
                    using (IDataReader reader = dbConn.ExecuteReaderSql(sql))
                    {
                        if (reader.Read())
                        {
                            cfgdbHasData = true;
                        }
                    }

                } // end of using database connection

                // One row in each table counts as up to date, whatever those rows contain.
                if (ekdbHasData && cfgdbHasData)
                {
                    status = "Encryption Keys and Passphrase up to date.";
                }
                else if (!ekdbHasData && !cfgdbHasData)
                {
                    // KEY_DB_INFO is looked for in the transaction database, not in the key
                    // database.
                    if (KeyManagerDatabaseUtils.IsTableExist("KEY_DB_INFO", this.mDbSettingsTransaction))
                    {
                        // it's possible that the table doesn't exist because KeyDB doesn't exist
                        if (ExtractKeysFromSDATAs())
                        {
                            status = "Simphony System: Keys and Passphrase Extraction successfully completed.Perform Key Rotation from RENRILIO and Securely delete SDATA databases";
                        }
                        else
                        {
                            status = "Simphony System: No Encryption Key or Passphrase extracted. Perform Key Rotation from RENRILIO to set up Passphrase and Encryption Keys for first time use ";
                        }
                    }
                    else
                    {
                        status = "No Encryption Key or Passphrase extracted.";
                    }
                }
                else // this condition should not happen 
                {
                    // One table has rows and the other is empty. Nothing is written in this case.
                    status = "The database is in inconsistent state. Data only in one of the two tables: EKEY, PPHRASE. Require manual intervention.";
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        
                
                /// <summary>
                /// Copies every ENCRYPTION_KEY row and the first PASSPHRASE row from SDATA1 or
                /// SDATA2 into EKEY and PPHRASE within one destination transaction. Returns false
                /// without writing when no key database index is set. Any failure rolls back and
                /// rethrows.
                /// </summary>
                private bool ExtractKeysFromSDATAs()
                {
                    DatabaseSettings dbSetting = null;
                    DatabaseConnection dbConnSrc = null;
                    DatabaseConnection dbConnDst = null;
                    IDbTransaction dbTransaction = null;
                    bool bExtracted = false;

                    // GetKeyDbIdx returns -1 when KEY_DB_INFO has no row or the read fails, so
                    // those cases also stop here.
                    int srcDbIdx = this.GetKeyDbIdx(this.mDbSettingsTransaction);
                    // KEYDB_INDEX_1 = 1
                    // KEYDB_INDEX_2 = 2
                    // any other value means key database not enabled, do not even attempt
                    if (srcDbIdx <= 0)
                    {
                        return bExtracted;
                    }

                    // Any positive index other than 1, not only 2, selects SDATA2.
                    dbSetting = KeyManagerDatabaseUtils.GetDbSettings((srcDbIdx == 1) ? DatabaseSettings.DatabaseAlias.SDATA1 : DatabaseSettings.DatabaseAlias.SDATA2);

                    try
                    {
                        // destination db
                        dbConnDst = new DatabaseConnection(this.mDbSettingsKey);


                        // load the data from the source database
                        try 
                        {
                            // The destination connection is opened first. The finally block closes
                            // whichever connections got opened.
                            dbConnSrc = new DatabaseConnection(dbSetting);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(string.Format("Can not create Connection to Database: {0}", dbSetting.mDBCatalog), ex);
                        }
                        if ((dbConnSrc == null) || (dbConnDst == null))
                        {
                            throw new Exception("Can not create database connection to populate key database");
                        }
                        // Both source tables are checked before the transaction starts, so a
                        // missing table fails with nothing written.
                        if (KeyManagerDatabaseUtils.IsTableExist("PASSPHRASE", dbSetting) == false)
                        {
                            throw new Exception(string.Format("Table PASSPHRASE doesn't exist in {0}", dbSetting.mDBCatalog));
                        }
                        if (KeyManagerDatabaseUtils.IsTableExist("ENCRYPTION_KEY", dbSetting) == false)
                        {
                            throw new Exception(string.Format("Table ENCRYPTION_KEY doesn't exist in {0}", dbSetting.mDBCatalog));
                        }
                        

                        // load the encryption keys
                        int dbEKID;
                        byte[] dbEKValue; 
                        // Keyed by EncryptionKeyID, so a duplicate ID keeps the last row read.
                        // Hashtable enumeration order is unspecified, so the inserts below don't
                        // follow the ORDER BY.
                        Hashtable table = new Hashtable();
                        string sqlSrc1 = "select KeyData, EncryptionKeyID from ENCRYPTION_KEY order by EncryptionKeyID";
                        IDataReader reader = dbConnSrc.ExecuteReaderSql(sqlSrc1);    
                        using (reader)
                        {
                            while (reader.Read())
                            {
                                dbEKID = DbUtils.GetInt32(reader, 1);
                                dbEKValue = DbUtils.GetBytes(reader, 0);
                                table[dbEKID] = dbEKValue;
                            }
                        } // end of using

                        // The transaction begins only after all keys are in memory and the source
                        // reader is disposed.
                        dbTransaction = dbConnDst.Connection.BeginTransaction();

                        string sqlDst1 = "INSERT INTO EKEY (KeyData, EncryptionKeyID) Values(@keyData, @EncryptionKeyID)";
                        IDbCommand cmdDst1 = DbUtils.CreateCommandWithParam(dbConnDst, sqlDst1);
                        DbParams pm1 = new DbParams(dbConnDst.DataBaseSource);
                        pm1.Add(cmdDst1, "keyData", DbType.Binary, 200);
                        pm1.Add(cmdDst1, "EncryptionKeyID", DbType.Int32);   
                        
                        foreach (int id in table.Keys)
                        {
                            pm1.Set(cmdDst1, "keyData", (byte[])table[id]);
                            pm1.Set(cmdDst1, "EncryptionKeyID", id);
                            // Every command must be enlisted before it executes. ADO.NET providers
                            // such as SqlClient reject a command on a connection with a pending
                            // local transaction unless its Transaction is set.
                            cmdDst1.Transaction = dbTransaction;
                            cmdDst1.ExecuteNonQuery();
                        }


                        // load the passphrase
                        string sqlSrc2 = "SELECT Data FROM PASSPHRASE";
                        // Only the first PASSPHRASE row is copied. Further rows are ignored.
                        byte[] dbPassphrase = null;
                        reader = dbConnSrc.ExecuteReaderSql(sqlSrc2);
                        using (reader)
                        {
                            if (reader.Read())
                            {   
                                dbPassphrase = DbUtils.GetBytes(reader, 0);
                            }
                        } // end of using

                        // A missing passphrase fails the whole extraction, and the catch block
                        // rolls back the keys already inserted.
                        if (dbPassphrase == null)
                        {
                            throw new Exception("Failed to get Passphrase from Key database");
                        }

                        string sqlDst2 = "INSERT INTO PPHRASE (Data)  VALUES(@Data)";
                        IDbCommand cmdDst2 = DbUtils.CreateCommandWithParam(dbConnDst, sqlDst2);
                        DbParams pm2 = new DbParams(dbConnDst.DataBaseSource);        
                        pm2.Add(cmdDst2, "Data", DbType.Binary);
                        pm2.Set(cmdDst2, "Data", dbPassphrase);
                        cmdDst2.Transaction = dbTransaction;
                        cmdDst2.ExecuteNonQuery();                                

                        // Keys and passphrase become visible together or not at all.
                        dbTransaction.Commit();    
                        bExtracted = true;
                    }
                    catch (Exception e)
                    {
                        if (dbTransaction != null)
                        {
                            dbTransaction.Rollback();
                        }
                        throw e;
                    }
                    finally
                    {
                        if (dbConnSrc != null)
                        {
                            dbConnSrc.Close();
                        }
                        dbConnSrc = null;
                        if (dbConnDst != null)
                        {
                            dbConnDst.Close();
                        }
                        dbConnDst = null;
                    }
                    return bExtracted;
                }
                
        /// <summary>
        /// Returns KeyDBIdx from the first KEY_DB_INFO row. Returns -1 when there is no row or when
        /// any exception occurs, since errors are swallowed here.
        /// </summary>
        private int GetKeyDbIdx(DatabaseSettings dbSetting)
        {
            try 
            {
                using (DatabaseConnection dbConn = new DatabaseConnection(dbSetting))
                {
                    string sql = "SELECT KeyDBInfoID, KeyDBIdx, KeyDBVer FROM KEY_DB_INFO";
                    using (IDataReader reader = dbConn.ExecuteReaderSql(sql))
                    {
                        if (reader.Read())
                        {
                            return DbUtils.GetInt32(reader, 1);
                        }
                    }
                }
            }
            catch
            {
            }
            return -1;
        }        
                    /// <summary>
                    /// Returns Data from the first PASSPHRASE row. Returns null when there is no
                    /// row or when any exception occurs.
                    /// </summary>
                    private byte[] GetEncryptionPassphraseFromKeyDb(DatabaseSettings dbSettings)
                    {
                        byte[] encPassphrase = null;
                        try
                        {
                            if (dbSettings == null)
                            {
                                throw new Exception("Database Alias " + dbSettings.mDBCatalog + " not found");
                            }

                            using (DatabaseConnection dbConn = new DatabaseConnection(dbSettings))
                            {
                                string sql = "SELECT Data FROM PASSPHRASE";
                                using (IDataReader reader = dbConn.ExecuteReaderSql(sql))
                                {
                                    if (reader.Read())
                                    {
                                        byte[] passphrase = DbUtils.GetBytes(reader, 0);
                                        encPassphrase = passphrase;
                                    }
                                }
                            }
                        }
                        catch
                        {
                            return null;
                        }
                        return encPassphrase;
                    }

        #endregion FUTURE

        /// <summary>
        /// Passes only when the passphrase can be read and both the lowest and the highest
        /// SecureDetailID rows decrypt and re-encrypt under the latest Cache key ID. An empty
        /// SECURE_DETAIL table passes.
        /// </summary>
        public bool IsKeyDbOk()
        {
            bool bOk = true;
            byte[] curPassphrase = new byte[1024];
            // The buffer's capacity, 1024, is passed by ref together with the buffer.
            uint curPassphraseLen = (uint)curPassphrase.Length;

            if (DbUtils.GetEncryptionKeyPassPhrase(curPassphrase, ref curPassphraseLen, true) != ESECRc.SEC_SUCCESS)
            {
                return false;
            }

            using (DatabaseConnection dbConn = new DatabaseConnection(this.mDbSettingsTransaction))
            {
                string sql;

                // On SQL Server, TOP 1 with NOLOCK keeps the probe from waiting on row locks.
                // Every other source uses rownum syntax.
                if (dbConn.DataBaseSource == DatabaseSourceType.SqlServer)
                {
                    sql = "SELECT TOP 1 SecureData FROM SECURE_DETAIL (nolock) ORDER BY SecureDetailID";
                }
                else
                {
                    // rownum is applied to the sorted rows of the inner query, not before the sort.
                    sql = "SELECT SecureData FROM (SELECT SecureData, SecureDetailID FROM SECURE_DETAIL ORDER BY SecureDetailID) WHERE rownum <= 1";
                }

                bOk = TestDecryptEncrypt(dbConn, sql, curPassphrase, curPassphraseLen);
                if (bOk)
                {
                    // test EKID
                    sql = sql.TrimEnd(new char[1] { ';' }).Replace("ORDER BY SecureDetailID", "ORDER BY SecureDetailID DESC");
                    bOk = TestDecryptEncrypt(dbConn, sql, curPassphrase, curPassphraseLen);
                }
            }

            return bOk;
        }

        /// <summary>
        /// Decrypts the first row returned by sql and re-encrypts the plaintext with the latest key
        /// ID of the Cache alias. Nothing is written back. No row counts as success; a row that does
        /// not decrypt counts as failure.
        /// </summary>
        private bool TestDecryptEncrypt(DatabaseConnection dbConn, string sql, byte[] passphrase, uint passphraseLen)
        {
            bool bOk = true;
            byte[] encBytes = null;
            byte[] decBytes = null;
            bool EKTableInit = false;

            using (IDataReader reader = dbConn.ExecuteReaderSql(sql))
            {
                if (reader.Read())
                {
                    encBytes = DbUtils.GetBytes(reader, 0);

                    decBytes = DbUtils.DecryptDBData(dbConn, encBytes, ref EKTableInit, true);
                    if (decBytes == null)
                    {
                        bOk = false;
                    }
                    encBytes = null;
                    // The re-encrypted bytes are only checked for null and then dropped, so the
                    // stored row never changes.
                    encBytes = DbUtils.EncryptDBData(dbConn, decBytes, DbUtils.GetLatestKeyID(dbConn, (int)DatabaseSettings.DatabaseAlias.Cache), (int)DatabaseSettings.DatabaseAlias.Cache);
                    if (encBytes == null)
                    {
                        bOk = false;
                    }
                }
            }
            return bOk;
        }
    }
}
