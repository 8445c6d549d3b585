/*
 * Rotates the passphrase that protects the stored encryption keys. The keys in the EKEY table of
 * the 'Cache' database are decrypted. Those still referenced by SECURE_DETAIL, or all of them when
 * none are referenced, are re-encrypted under the new passphrase together with one newly generated
 * key. The new passphrase is stored mangled in PPHRASE, all within one transaction. Rotate drives
 * the sequence: it claims a status row in KEY_ROTATION_STATUS, snapshots decrypted SECURE_DETAIL
 * rows, rewrites the key database, checks that the snapshot still decrypts to the same bytes, and
 * then resets the status. mStatusId carries the claimed row's id from IsOkToProceedRotation to
 * PostKeyRotationUpdate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EGateway = GalbeRia.EGateway;
using RENRILIO.Data.Sql;
using SimphonyUtilities.Settings;

namespace CalnoNia
{
    public class KeyDbRotater
    {
        /// <summary>
        /// Stored as the integers 0, 1 and 2 in KEY_ROTATION_STATUS.RotationStatus. Only NotRunning
        /// (1) allows a new rotation to start. CanNotDetermine is just the local starting value
        /// before a row is read.
        /// </summary>
        public enum KeyRotationStatus
        {
            CanNotDetermine = 0,
            NotRunning,
            InProgress
        }

        public enum KeyDbIdx
        {
            KyeDbInvalid = 0,
            KeyDb1 = 1,
            KeyDb2 = 2
        }

        private DatabaseSettings mDbSettingsTransaction;

        private string mNewKeyDbName;
        private string mOldKeyDbName;
        /// <summary>
        /// Id of the KEY_ROTATION_STATUS row claimed by IsOkToProceedRotation.
        /// PostKeyRotationUpdate resets that same row.
        /// </summary>
        private int mStatusId;
        /// <summary>
        /// Passed negated as the last flag argument to the passphrase, decrypt and encrypt helpers
        /// while the key database is rebuilt.
        /// </summary>
        private bool mIsInitialRotation;
        /// <summary>
        /// A private copy of the constructor's bytes, so later changes to the caller's array do not
        /// affect the rotation.
        /// </summary>
        private byte[] mNewPassphrase;

        private DatabaseSettings mDbSettingsKey;

        /// <summary>
        /// Copies the new passphrase and resolves both sets of database settings up front. It
        /// throws if either the TotalsPosting alias or the Cache alias is missing, so a rotation
        /// never starts with incomplete configuration.
        /// </summary>
        public KeyDbRotater(byte[] btNewKey, bool isInitialRotation)
        {
            mIsInitialRotation = isInitialRotation;
            mNewPassphrase = new byte[btNewKey.Length];
            Array.Copy(btNewKey, mNewPassphrase, btNewKey.Length);

            mDbSettingsTransaction = EGateway.EGatewayAppParams.GetStaticDbSettings(DatabaseSettings.DatabaseAlias.TotalsPosting);
            if (mDbSettingsTransaction == null)
            {
                throw new Exception("Database Alias 'TotalsPosting' not found");
            }

            mDbSettingsKey = EGateway.EGatewayAppParams.GetStaticDbSettingsWODflt(DatabaseSettings.DatabaseAlias.Cache);
            if (mDbSettingsKey == null)
            {
                throw new Exception("Database Alias 'Cache' not found");
            }

        }

        /// <summary>
        /// Builds the verification snapshot: the SECURE_DETAIL rows with the lowest and highest
        /// SecureDetailID, keyed by id and decrypted with the current keys. An entry is missing
        /// when the table is empty or when decryption returns null. The dictionary stays empty when
        /// the passphrase call fails. An empty dictionary gives IsKeyDbOk nothing to compare.
        /// </summary>
        private Dictionary<long, byte[]> GetFirstLastSecureData()
        {
            Dictionary<long, byte[]> htFirstLast = new Dictionary<long, byte[]>();
            byte[] encryptionKey = new byte[1024];

            uint encryptionKeyLength = (uint)encryptionKey.Length;
            EGateway.SecurityApi.ESECRc retCode = DbUtils.GetEncryptionKeyPassPhrase(encryptionKey, ref encryptionKeyLength, true);
            if (retCode != EGateway.SecurityApi.ESECRc.SEC_SUCCESS)
            {
                return htFirstLast;
            }

            using (DatabaseConnection dbConn = new DatabaseConnection(mDbSettingsTransaction))
            {
                string selectSql;
                // SQL Server takes TOP 1 with a nolock hint. Other sources wrap the sorted query
                // and filter on rownum.
                if (dbConn.DataBaseSource == DatabaseSourceType.SqlServer)
                {
                    selectSql = "SELECT TOP 1 SecureDetailID, SecureData FROM SECURE_DETAIL (nolock) ORDER BY SecureDetailID";
                }
                else
                {
                    // rownum is applied to the sorted rows of the inner query, not before the sort.
                    selectSql = "SELECT SecureDetailID, SecureData FROM (SELECT SecureDetailID, SecureData FROM SECURE_DETAIL ORDER BY SecureDetailID) WHERE rownum <= 1";
                }
                using (IDataReader reader = dbConn.ExecuteReaderSql(selectSql))
                {
                    if (reader.Read())
                    {
                        byte[] secureData = DbUtils.GetBytes(reader, 1);
                        byte[] secureDataDecr = DbUtils.DecryptDBData(dbConn, secureData);
                        if (secureDataDecr != null)
                        {
                            htFirstLast.Add(DbUtils.GetInt64(reader, 0), secureDataDecr);
                        }
                    }
                }

                // Adding DESC to the sort fetches the highest id; the trailing ';' is trimmed as
                // before.
                selectSql = selectSql.TrimEnd(new char[] { ';' }).Replace("ORDER BY SecureDetailID", "ORDER BY SecureDetailID DESC");
                using (IDataReader reader = dbConn.ExecuteReaderSql(selectSql))
                {
                    if (reader.Read())
                    {
                        byte[] secureData = DbUtils.GetBytes(reader, 1);
                        byte[] secureDataDecr = DbUtils.DecryptDBData(dbConn, secureData);
                        if (secureDataDecr != null)
                        {
                            // Uses the indexer rather than Add because, with only one row, the
                            // highest id equals the lowest, and Add would throw on the duplicate
                            // key.
                            htFirstLast[DbUtils.GetInt64(reader, 0)] = secureDataDecr;
                        }
                    }
                }
            }
            return htFirstLast;
        }

        /// <summary>
        /// Runs sql, which selects one SecureData value, and decrypts it with the key database as
        /// it stands after the rebuild. The test passes only when the result equals btDecrDataOld
        /// byte for byte and the plaintext can be encrypted again under the id from GetLatestKeyID.
        /// No row leaves the result true, and a null on either side makes it false. Nothing is
        /// written back.
        /// </summary>
        private bool TestDecryptEncrypt(DatabaseConnection dbConn, string sql, byte[] passphrase, uint passphraseLen, byte[] btDecrDataOld)
        {
            bool bTestOk = true;
            byte[] btEncrData = null;
            byte[] btDecrData = null;
            bool bDummy = false;

            using (IDataReader reader = dbConn.ExecuteReaderSql(sql))
            {
                if (reader.Read())
                {
                    btEncrData = DbUtils.GetBytes(reader, 0);
                    btDecrData = DbUtils.DecryptDBData(dbConn, btEncrData, ref bDummy, true); 
                    if ((btDecrData == null) || (btDecrDataOld == null) )
                    {
                        bTestOk = false;
                    }
                    else
                    {
                        // A mismatch makes the result false, but the encryption check below still
                        // runs, and it can only make the result false as well.
                        bTestOk = CompareBinaryData(btDecrData, btDecrDataOld);

                        btEncrData = null;
                        btEncrData = DbUtils.EncryptDBData(dbConn, btDecrData, DbUtils.GetLatestKeyID(dbConn, 11), 11);
                        if (btEncrData == null)
                        {
                            bTestOk = false;
                        }
                    }
                }
            }
            return bTestOk;
        }

        /// <summary>
        /// Re-reads each snapshot row by id on a fresh connection, passing it through
        /// TestDecryptEncrypt. The loop stops at the first failure and returns false. The result is
        /// also false when the passphrase call fails, and true when the snapshot is empty.
        /// </summary>
        private bool IsKeyDbOk(Dictionary<long, byte[]> oldSecureDetailList)
        {
            bool bOk = true;

            byte[] encryptionKey = new byte[1024];
            uint encryptionKeyLength = (uint)encryptionKey.Length;
            EGateway.SecurityApi.ESECRc retCode = DbUtils.GetEncryptionKeyPassPhrase(encryptionKey, ref encryptionKeyLength, true);
            if (retCode != EGateway.SecurityApi.ESECRc.SEC_SUCCESS)
            {
                return false;
            }

            using (DatabaseConnection dbConn = new DatabaseConnection(mDbSettingsTransaction))
            {
                string selectSql;
                foreach (long id in oldSecureDetailList.Keys)
                {
                    if (dbConn.DataBaseSource == DatabaseSourceType.SqlServer)
                    {
                        selectSql = $"SELECT SecureData FROM SECURE_DETAIL (nolock) WHERE SecureDetailID = {id} ORDER BY SecureDetailID";
                    }
                    else
                    {
                        selectSql = $"SELECT SecureData FROM SECURE_DETAIL WHERE SecureDetailID = {id} ORDER BY SecureDetailID";
                    }
                    bOk = TestDecryptEncrypt(dbConn, selectSql, encryptionKey, encryptionKeyLength, oldSecureDetailList[id]);
                    if (!bOk)
                    {
                        break;
                    }
                }
            }
            return bOk;
        }

        /// <summary>
        /// Copies into htFiltered only the keys whose id appears in SECURE_DETAIL.EncryptionKeyID.
        /// If SECURE_DETAIL references no key at all, htFiltered is replaced by htOld itself.
        /// Example: old ids 1, 2 and 3, with rows using 1 and 3, give a filtered set of 1 and 3.
        /// With no rows at all, all three keys are kept.
        /// </summary>
        private void FilterOutUnusedKeys(Dictionary<int, byte[]> htOld, ref Dictionary<int, byte[]> htFiltered, DatabaseConnection dbConnTrans)
        {
            Dictionary<int, int> htUsedKeys = new Dictionary<int, int>();

            string sqlCmd = "SELECT DISTINCT EncryptionKeyID FROM SECURE_DETAIL";
            using (IDataReader reader = dbConnTrans.ExecuteReaderSql(sqlCmd))
            {
                while (reader.Read())
                {
                    int encrKeyId = DbUtils.GetInt32(reader, 0);
                    htUsedKeys[encrKeyId] = encrKeyId;
                }
            }

            if (htUsedKeys.Count <= 0)
            {
                htFiltered = htOld;
                return;
            }
            foreach (int id in htOld.Keys)
            {
                if (htUsedKeys.ContainsKey(id))
                {
                    htFiltered[id] = htOld[id];
                }
            }

        }

        /// <summary>
        /// Rebuilds the key database. It first reads and decrypts every EKEY row and keeps only the
        /// used keys. Then, in one transaction on the key connection, it zeroes and deletes all
        /// EKEY rows, re-inserts the kept keys encrypted under mNewPassphrase with their original
        /// ids, adds one newly generated key, and replaces PPHRASE. All reading finishes before the
        /// transaction begins. Any exception rolls the transaction back if it was started and is
        /// rethrown, and the key connection is closed in every case.
        /// </summary>
        private void PopulateNewKeyDb()
        {
            EGateway.SecurityApi.ESECRc retCode = EGateway.SecurityApi.ESECRc.SEC_UNKNOWN_ERROR;
            DatabaseConnection dbConnKey = null;
            IDbTransaction dbTrans = null;
            bool dummy = false;

            try
            {
                // open connection to new key database
                dbConnKey = new DatabaseConnection(mDbSettingsKey);

                if (dbConnKey == null)
                {
                    throw new Exception("Can not create database connection to populate key database");
                }

                // create new encryption key
                byte[] btNewKeyNew = new byte[1024];
                uint newKeyNewLength = (uint)btNewKeyNew.Length;
                // Stops the rotation early when the passphrase call fails. newKeyNewLength comes
                // back as the actual length.
                if ((retCode = DbUtils.GetEncryptionKeyPassPhrase(btNewKeyNew, ref newKeyNewLength, !mIsInitialRotation)) != EGateway.SecurityApi.ESECRc.SEC_SUCCESS)
                {
                    throw new Exception($"Failed to create new encryption keys (retcode = {retCode})");
                }

                // shrink the encrytion key to actual size returned from GetEncryptionKeyPassPhrase
                byte[] btNewKey = new byte[newKeyNewLength];
                Array.Copy(btNewKeyNew, btNewKey, (int)newKeyNewLength);

                Dictionary<int, byte[]> htOldKeys = new Dictionary<int, byte[]>();
                Dictionary<int, byte[]> htFiltered = new Dictionary<int, byte[]>();
                int iLastId = 0;
                int curId;
                byte[] btEncrData;
                byte[] btDecrData;


                // Key rows are read through dbConnKey but decrypted through this
                // transaction-database connection. This connection is disposed before the write
                // transaction starts.
                using (DatabaseConnection dbConnTrans = new DatabaseConnection(mDbSettingsTransaction))
                {
                    // Decrypt all old keys
                    string cmd = "select KeyData, EncryptionKeyID from EKEY order by EncryptionKeyID";
                    using (IDataReader reader = dbConnKey.ExecuteReaderSql(cmd))
                    {
                        while (reader.Read())
                        {
                            curId = DbUtils.GetInt32(reader, 1);
                            btEncrData = DbUtils.GetBytes(reader, 0);
                            try
                            {
                                btDecrData = DbUtils.DecryptDBData(dbConnTrans, btEncrData, ref dummy, !mIsInitialRotation);
                            }
                            catch (Exception ex1)
                            {
                                // a key that fails to decrypt can be skipped only if no secure data uses it
                                if (!IsKeyInUse(curId, dbConnTrans))
                                {
                                    LogUtils.Log(EGateway.ELogLevel.LOG_ALWAYS_WARN, $"Failed to decrypt encryption key with id =  {curId}, will skip this key as it is not being used.");
                                    continue;
                                }
                                else
                                {
                                    throw new Exception($"Failed to decrypt encryption key with id = {curId}");
                                }
                            }
                            // Unlike an exception, a null result aborts the rotation even for a
                            // key that is not in use.
                            if (btDecrData == null)
                            {
                                throw new Exception($"Failed to create new encryption keys (retCode = {EGateway.SecurityApi.ESECRc.SEC_ERROR_CRYPT_DECRYPT})");
                            }
                            htOldKeys[curId] = btDecrData;
                            // Tracks the highest id read, including keys that are filtered out
                            // later, so the new key never reuses an id. For example, ids 1, 2 and
                            // 7 give iLastId 7.
                            if (iLastId <= curId)
                            {
                                iLastId = curId;
                            }
                        }
                    }

                    // remove unused keys
                    FilterOutUnusedKeys(htOldKeys, ref htFiltered, dbConnTrans);
                }
                // Every write from here on goes through dbTrans, so either the whole new key set
                // and passphrase commit or none of it does.
                dbTrans = dbConnKey.Connection.BeginTransaction();

                // A 1024-byte zero array overwrites every KeyData before the rows are deleted. The
                // same array later overwrites PPHRASE.Data.
                byte[] nullByteArray = new byte[1024];
                string updateCmd = "UPDATE EKEY SET KeyData = @keyData ";
                DbParams params1 = new DbParams(dbConnKey.DataBaseSource);
                IDbCommand cmd1 = DbUtils.CreateCommandWithParam(dbConnKey, updateCmd);
                params1.Add(cmd1, "keyData", DbType.Binary, 200);
                params1.Set(cmd1, "keyData", nullByteArray);
                cmd1.Transaction = dbTrans;
                cmd1.ExecuteNonQuery();

                //Remove old keys
                string cmd2 = "DELETE FROM EKEY ";
                cmd1 = DbUtils.CreateCommandWithParam(dbConnKey, cmd2);
                cmd1.Transaction = dbTrans;
                cmd1.ExecuteNonQuery();

                //insert old key (encrypted with a new passphrase)
                string cmd3 = "INSERT INTO EKEY (KeyData, EncryptionKeyID) Values(@keyData, @EncryptionKeyID)";
                params1 = new DbParams(dbConnKey.DataBaseSource);
                IDbCommand cmdInsert = DbUtils.CreateCommandWithParam(dbConnKey, cmd3);
                params1.Add(cmdInsert, "keyData", DbType.Binary, 200);
                params1.Add(cmdInsert, "EncryptionKeyID", DbType.Int32);

                // Each kept key is encrypted under the new passphrase. Any null result aborts and
                // rolls back the whole rewrite.
                foreach (int key in htFiltered.Keys)
                {
                    btDecrData = htFiltered[key];
                    btEncrData = DbUtils.EncryptDBData(dbConnKey, mNewPassphrase, (uint)mNewPassphrase.Length, btDecrData, 0, 11, ref dummy, !mIsInitialRotation);
                    if (btEncrData == null)
                    {
                        throw new Exception($"Failed to create new encryption keys (retCode = {EGateway.SecurityApi.ESECRc.SEC_ERROR_CRYPT_ENCRYPT})");
                    }
                    params1.Set(cmdInsert, "keyData", btEncrData);
                    params1.Set(cmdInsert, "EncryptionKeyID", key);
                    cmdInsert.Transaction = dbTrans;
                    cmdInsert.ExecuteNonQuery();
                }


                // insert new key
                byte[] btGenKey = new byte[1024];
                uint keyType = 11;
                uint genKeyLength = (uint)btGenKey.Length;
                // genKeyLength goes in as the 1024-byte buffer size and comes back as the
                // generated key's length, which sizes btReplaceKey.
                retCode = EGateway.SecurityApi.SecGenerateEncryptionKey(btGenKey, ref genKeyLength, ref keyType);
                if (retCode != EGateway.SecurityApi.ESECRc.SEC_SUCCESS)
                {
                    throw new Exception($"Key Rotation: create new encryption key failed (reason: retCode = {retCode})");
                }
                byte[] btReplaceKey = new byte[genKeyLength];
                Array.Copy(btGenKey, btReplaceKey, (int)genKeyLength);

                btEncrData = DbUtils.EncryptDBData(dbConnKey, mNewPassphrase, (uint)mNewPassphrase.Length, btReplaceKey, 0, 11, ref dummy, !mIsInitialRotation);
                if (btEncrData == null)
                {
                    throw new Exception($"Failed to create new encryption keys (retCode = {EGateway.SecurityApi.ESECRc.SEC_ERROR_CRYPT_ENCRYPT})");
                }
                // The new key takes the id after the highest one read. Continuing the example, ids
                // 1, 2 and 7 give the new key id 8, and an empty EKEY gives it id 1.
                iLastId++;

                params1.Set(cmdInsert, "keyData", btEncrData);
                params1.Set(cmdInsert, "EncryptionKeyID", iLastId);
                cmdInsert.Transaction = dbTrans;
                cmdInsert.ExecuteNonQuery();


                //reset passphrase
                updateCmd = "UPDATE PPHRASE SET Data = @data ";
                params1 = new DbParams(dbConnKey.DataBaseSource);
                cmd1 = DbUtils.CreateCommandWithParam(dbConnKey, updateCmd);
                params1.Add(cmd1, "data", DbType.Binary);
                params1.Set(cmd1, "data", nullByteArray);
                cmd1.Transaction = dbTrans;
                cmd1.ExecuteNonQuery();

                //Remove old passphrase
                cmd2 = "DELETE FROM PPHRASE ";
                cmd1 = DbUtils.CreateCommandWithParam(dbConnKey, cmd2);
                cmd1.Transaction = dbTrans;
                cmd1.ExecuteNonQuery();

                // insert new passphrase
                byte[] btDbPassphrase = new byte[mNewPassphrase.Length + 200];
                uint dbPassLength = (uint)btDbPassphrase.Length;

                // Uses the same sizing as the cache: 200 spare bytes for the mangled output.
                // dbPassLength comes back as the number of bytes written, and only those bytes are
                // stored.
                if ((retCode = EGateway.SecurityApi.SecMangleDataForObscureStorage(mNewPassphrase, (uint)mNewPassphrase.Length, btDbPassphrase, ref dbPassLength)) != EGateway.SecurityApi.ESECRc.SEC_SUCCESS)
                {
                    throw new Exception("Can't Mangle Data");
                }
                byte[] pphraseInDb = new byte[dbPassLength];
                Array.Copy(btDbPassphrase, pphraseInDb, pphraseInDb.Length);
                string sqlInsert = $"INSERT INTO PPHRASE (Data)  VALUES(@Data)";
               
                cmdInsert = DbUtils.CreateCommandWithParam(dbConnKey, sqlInsert);
                params1 = new DbParams(dbConnKey.DataBaseSource);
                params1.Add(cmdInsert, "Data", DbType.Binary);
                params1.Set(cmdInsert, "Data", pphraseInDb);
                cmdInsert.Transaction = dbTrans;
                cmdInsert.ExecuteNonQuery();

                // Reached only after every delete and insert above has succeeded.
                dbTrans.Commit();
            }
            catch (Exception ex)
            {
                // dbTrans is still null when the failure happened while reading or decrypting,
                // before any write was made.
                if (dbTrans != null)
                {
                    dbTrans.Rollback();
                }
                throw ex;
            }
            finally
            {
                if (dbConnKey != null)
                {
                    dbConnKey.Close();
                }
            }
        }

        /// <summary>
        /// Claims the rotation status first. If the claim fails, it throws without touching the
        /// status row. After a successful claim, any failure in the snapshot, the rebuild or the
        /// verification still resets the status to NotRunning before rethrowing, so a failed
        /// rotation does not block later ones. Success resets the status the same way.
        /// </summary>
        public void Rotate()
        {
            if (mNewPassphrase == null)
            {
                throw new Exception("Invalid passphrase");
            }

            if (!IsOkToProceedRotation())
            {
                throw new Exception("Another key rotation is already in progress!");
            }

            try
            {
                // Taken before the rebuild, so the snapshot is decrypted with the old key set and
                // serves as the expected plaintext afterwards.
                Dictionary<long, byte[]> htFirstLast = GetFirstLastSecureData();


                // populate new key db
                PopulateNewKeyDb();

                // if populate succeed, test the new key db
                if (!IsKeyDbOk(htFirstLast))
                {
                    // This throw comes after PopulateNewKeyDb has committed, so the rebuilt key
                    // database stays in place. The catch resets only the status row.
                    throw new Exception("Test on new key database failed!");
                }

                PostKeyRotationUpdate(true);
            }
            catch (Exception e)
            {
                PostKeyRotationUpdate(false);
                throw e;
            }
        }

        /// <summary>
        /// Looks only at the KEY_ROTATION_STATUS row with the lowest id. If that row exists, it
        /// proceeds only from NotRunning and flips the row to InProgress. The UPDATE also matches
        /// on the old status, so when two processes race, only the one whose update changes the row
        /// wins. If no row exists, it inserts one as InProgress inside a transaction and records
        /// its id. A non-positive id counts as no claim.
        /// </summary>
        private bool IsOkToProceedRotation()
        {
            bool bRet = false;
            using (DatabaseConnection dbTransConn = new DatabaseConnection(mDbSettingsTransaction))
            {
                // check rotation status, rotation is allowed at following conditions:
                // there is no status record in KeyRotationStatus -OR-
                // Status in KeyRotationStatus is not RUNNING

                string cmdCheckRotationState = "SELECT KeyRotationStatusID, RotationStatus FROM KEY_ROTATION_STATUS ORDER BY KeyRotationStatusID";

                int iRotationStatus = (int)KeyRotationStatus.CanNotDetermine;
                bool bGotStatus = true;

                using (IDataReader reader = dbTransConn.ExecuteReaderSql(cmdCheckRotationState))
                {
                    if (reader.Read())
                    {
                        mStatusId = DbUtils.GetInt32(reader, 0);
                        iRotationStatus = DbUtils.GetInt32(reader, 1);
                    }
                    else
                    {
                        bGotStatus = false;
                    }
                }

                // there is a status record in KeyRotationStatus and status in it is KeyRotationStatus.Running then we can not proceed, check rotation state
                if (bGotStatus && (iRotationStatus != (int)KeyRotationStatus.NotRunning))
                {
                    return false;
                }

                // if we have a status and it is check with the db-id and old value, otherwise insert a new record with new value
                if (bGotStatus)
                {
                    string updateStateRunning = "UPDATE KEY_ROTATION_STATUS SET RotationStatus = @NewStatus WHERE KeyRotationStatusID = @Id AND RotationStatus = @OldStatus";
                    DbParams paramsUpdate = new DbParams(dbTransConn.DbSettings.mDatabaseType);

                    using (IDbCommand cmd = DbUtils.CreateCommandWithParam(dbTransConn, updateStateRunning))
                    {
                        paramsUpdate.Add(cmd, "NewStatus", DbType.Int32);
                        paramsUpdate.Add(cmd, "Id", DbType.Int32);
                        paramsUpdate.Add(cmd, "OldStatus", DbType.Int32);
                        paramsUpdate.Set(cmd, "NewStatus", (int)KeyRotationStatus.InProgress);
                        paramsUpdate.Set(cmd, "Id", mStatusId);
                        paramsUpdate.Set(cmd, "OldStatus", iRotationStatus);

                        int rowsAffected = cmd.ExecuteNonQuery();
                        // Zero rows means another process changed the status after it was read.
                        if (rowsAffected <= 0)
                        {
                            return false;
                        }
                        bRet = true;
                    }
                }
                else
                {
                    using (IDbTransaction trans = dbTransConn.Connection.BeginTransaction())
                    {
                        SqlInsert sqlInsert = new SqlInsert("KEY_ROTATION_STATUS", dbTransConn, trans);
                        KeyRotationStatus keyRotationStatus = KeyRotationStatus.InProgress;

                        sqlInsert.Add("RotationStatus", (int)keyRotationStatus);
                        mStatusId = (int)sqlInsert.Run();
                        if ((dbTransConn.DataBaseSource == DatabaseSourceType.SqlServer) && (dbTransConn.DbSettings.mProviderType != DatabaseSettings.DatabaseProviderType.ODBC))
                        {
                            // On SQL Server with a non-ODBC provider, the id comes from
                            // IDENT_CURRENT, read within the same transaction, instead of from the
                            // value that Run returns.
                            mStatusId = (int)GetLastIdentity(dbTransConn, trans, "KEY_ROTATION_STATUS");
                        }
                        trans.Commit();

                        if (mStatusId <= 0)
                        {
                            return false;
                        }
                        bRet = true;
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// Returns IDENT_CURRENT for the table, which is the last identity value generated for it
        /// in any session, or -1 when no row comes back. The command is bound to trans so that it
        /// runs inside the caller's open transaction.
        /// </summary>
        long GetLastIdentity(DatabaseConnection db, IDbTransaction trans, string table)
        {
            Int64 nRet = -1;
            string cmdText = "select IDENT_CURRENT(@Table) as lastId";

            DbParams paramsSql = new DbParams(db.DbSettings.mDatabaseType);
            using (IDbCommand cmd = DbUtils.CreateCommandWithParam(db, trans, cmdText))
            {
                paramsSql.Add(cmd, "Table", DbType.String);
                paramsSql.Set(cmd, "Table", table);
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        nRet = DbUtils.GetInt64(reader, 0);
                    }
                }
            }

            return nRet;
        }


        /// <summary>
        /// True when at least one SECURE_DETAIL row references keyId. PopulateNewKeyDb uses it to
        /// decide whether a key that fails to decrypt can be skipped.
        /// </summary>
        private bool IsKeyInUse(int keyId, DatabaseConnection dbConnTrans)
        {
            int nCount = 0;
            string keyInUseCmd = $"SELECT COUNT(*) FROM SECURE_DETAIL WHERE EncryptionKeyID = {keyId}";
            using (IDataReader reader = dbConnTrans.ExecuteReaderSql(keyInUseCmd))
            {
                if (reader.Read())
                {
                    nCount = DbUtils.GetInt32(reader, 0);
                }
            }
            return nCount > 0;
        }

        /// <summary>
        /// Compares byte by byte, and arrays of different lengths are unequal without any scan.
        /// Both arguments must be non-null, which TestDecryptEncrypt checks before calling.
        /// </summary>
        private bool CompareBinaryData(byte[] data1, byte[] data2)
        {
            if (data1.Length != data2.Length)
            {
                return false;
            }
            for (int idx = 0; idx < data1.Length; idx++)
            {
                if (data1[idx] != data2[idx])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets the row identified by mStatusId back to NotRunning on both the success and failure
        /// paths of Rotate. Unlike the claim, this UPDATE does not check the current status. It
        /// throws when no row matches the id.
        /// </summary>
        private void PostKeyRotationUpdate(bool fSuccess)
        {
            using (DatabaseConnection dbTransConn = new DatabaseConnection(mDbSettingsTransaction))
            {
                string updateResult = "UPDATE KEY_ROTATION_STATUS SET RotationStatus = @NewStatus WHERE KeyRotationStatusID = @Id";
                DbParams paramsUpdate = new DbParams(dbTransConn.DbSettings.mDatabaseType);
                using (IDbCommand cmd = DbUtils.CreateCommandWithParam(dbTransConn, updateResult))
                {
                    paramsUpdate.Add(cmd, "NewStatus", DbType.Int32);
                    paramsUpdate.Add(cmd, "Id", DbType.Int32);
                    paramsUpdate.Set(cmd, "NewStatus", (int)KeyRotationStatus.NotRunning);
                    paramsUpdate.Set(cmd, "Id", mStatusId);

                    int rowsAffected = cmd.ExecuteNonQuery();
                    if (rowsAffected <= 0)
                    {
                        throw new Exception("KeyManager.ErrorFailedKeyRotationStatus");
                    }
                }
            }
        }
    }
}
