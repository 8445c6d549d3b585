/*
 * Checks four things: moving encryption keys from the old key database into the EKEY and PPHRASE
 * tables, key rotation under a new passphrase, card records encrypted with the latest key, and a
 * cross-server value cache. The tests share one database through DataTests.Open, so each one
 * rebuilds the state it needs. ProvideOldKeyDatabase empties the key and detail tables and writes
 * three keys under a known passphrase. CreateSchema and then ExtractKeys must run, in that order,
 * before any key in EKEY can be used. SECURE_DETAIL rows are written and read back through DbUtils
 * to prove a key really decrypts.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using CalnoNia;
using GalbeRia.EGateway;
using RENRILIO.Data.Sql;
using SimphonyUtilities.Settings;
using Xunit;

namespace Tests
{
    public class KeyTests
    {
        /// <summary>
        /// The passphrase the old key database is built under; it is both mangled into PASSPHRASE
        /// and used to encrypt each key.
        /// </summary>
        private static readonly byte[] OldPassphrase = Encoding.ASCII.GetBytes("old key database passphrase");

        /// <summary>
        /// Returns the first column of the first row as a long. The result of Read is not checked,
        /// so the query must return a row, as COUNT and MIN always do.
        /// </summary>
        private static long Scalar(DatabaseConnection db, string sql)
        {
            using (IDataReader r = db.ExecuteReaderSql(sql))
            {
                r.Read();
                return db.GetInt64(r, 0);
            }
        }

        /// <summary>
        /// Names starting with SEQ_ are dropped as sequences and the rest as tables; IF EXISTS lets
        /// absent objects pass without error.
        /// </summary>
        private static void Drop(DatabaseConnection db, params string[] names)
        {
            foreach (string name in names)
                db.ExecuteSql((name.StartsWith("SEQ_") ? "DROP SEQUENCE IF EXISTS " : "DROP TABLE IF EXISTS ") + name);
        }

        /// <summary>The old key database (SDATA1) with keys 1 to 3 under its passphrase, and no key tables in Cache.</summary>
        private static void ProvideOldKeyDatabase(DatabaseConnection db)
        {
            // The new tables and their sequences are removed so the keys look not yet moved, and
            // the old tables are emptied so counts start from zero.
            Drop(db, "EKEY", "PPHRASE", "SEQ_EKEY", "SEQ_PPHRASE");
            db.ExecuteSql("DELETE FROM ENCRYPTION_KEY");
            db.ExecuteSql("DELETE FROM PASSPHRASE");
            db.ExecuteSql("DELETE FROM SECURE_DETAIL");
            // mangledLen goes in as the buffer's capacity, 300, and comes back as the number of
            // bytes actually written, so only that prefix is stored.
            byte[] mangled = new byte[300];
            uint mangledLen = (uint)mangled.Length;
            Assert.Equal(SecurityApi.ESECRc.SEC_SUCCESS, SecurityApi.SecMangleDataForObscureStorage(OldPassphrase, (uint)OldPassphrase.Length, mangled, ref mangledLen));
            SqlInsert phrase = new SqlInsert("PASSPHRASE", db);
            phrase.Add("Data", mangled.Take((int)mangledLen).ToArray());
            phrase.RunNoId();
            for (int id = 1; id <= 3; id++)
            {
                bool keyTableUsed = false;
                // Each key is 16 consecutive byte values starting at id × 16. Key 2, for example,
                // is the bytes 32 to 47, so every key differs.
                byte[] key = Enumerable.Range(id * 16, 16).Select(b => (byte)b).ToArray();
                SqlInsert ins = new SqlInsert("ENCRYPTION_KEY", db);
                ins.Add("EncryptionKeyID", id);
                // The passphrase overload encrypts the key itself under the old passphrase, and
                // keyTableUsed is passed by reference to receive a flag from the call.
                ins.Add("KeyData", DbUtils.EncryptDBData(db, OldPassphrase, (uint)OldPassphrase.Length, key, 0, 11, ref keyTableUsed, true));
                ins.RunNoId();
            }
        }

        /// <summary>
        /// Encrypts the text under the given key and returns the new row's ID, which
        /// ReadSecureDetail needs to find the row again.
        /// </summary>
        private static long AddSecureDetail(DatabaseConnection db, string text, int keyId)
        {
            SqlInsert ins = new SqlInsert("SECURE_DETAIL", db);
            ins.Add("EncryptionKeyID", keyId);
            ins.Add("SecureData", DbUtils.EncryptDBData(db, Encoding.ASCII.GetBytes(text), keyId, 11));
            return ins.Run();
        }

        /// <summary>
        /// Returns null when DecryptDBData cannot decrypt the stored bytes.
        /// </summary>
        private static string ReadSecureDetail(DatabaseConnection db, long id)
        {
            using (IDataReader r = db.ExecuteReaderSql("SELECT SecureData FROM SECURE_DETAIL WHERE SecureDetailID = " + id))
            {
                r.Read();
                byte[] plain = DbUtils.DecryptDBData(db, DbUtils.GetBytes(r, 0));
                return plain == null ? null : Encoding.ASCII.GetString(plain);
            }
        }

        /// <summary>
        /// Schema creation must come before extraction, which fills the tables it creates.
        /// </summary>
        private static void SetUpKeyDatabase(DatabaseConnection db)
        {
            ProvideOldKeyDatabase(db);
            string status = null;
            KeyManager.KeyManager manager = new KeyManager.KeyManager();
            manager.CreateSchema(ref status);
            manager.ExtractKeys(ref status);
        }

        [Fact]
        public void KeyDatabaseIsCreatedAndFilledFromTheOldKeyDatabase()
        {
            // Cache has database settings and connects, while SDATA2 has none, so TestConnection
            // throws with that message.
            KeyManager.KeyManagerDatabaseUtils.Initialize(DatabaseSettings.DbSettingsFileName);
            KeyManager.KeyManagerDatabaseUtils.TestConnection(DatabaseSettings.DatabaseAlias.Cache);
            Assert.Contains("Database Settings not found", Assert.Throws<Exception>(() => KeyManager.KeyManagerDatabaseUtils.TestConnection(DatabaseSettings.DatabaseAlias.SDATA2)).Message);
            using (DatabaseConnection db = DataTests.Open())
            {
                ProvideOldKeyDatabase(db);
                KeyManager.KeyManager manager = new KeyManager.KeyManager();
                Assert.True(manager.IsOkToProceed());
                // With the rotation status table renamed away, IsOkToProceed still returns true.
                // The finally block restores the table so later steps and tests find it.
                db.ExecuteSql("RENAME TABLE KEY_ROTATION_STATUS TO KRS_AWAY");
                try
                {
                    Assert.True(manager.IsOkToProceed());
                }
                finally
                {
                    db.ExecuteSql("RENAME TABLE KRS_AWAY TO KEY_ROTATION_STATUS");
                }
                // EKEY does not exist yet, so the keys still need moving.
                Assert.True(manager.IsKeyNeedsToBeMovedToCacheDb());

                string status = null;
                manager.CreateSchema(ref status);
                Assert.StartsWith("Successfully created", status);
                // A second CreateSchema only reports that both tables exist, and after that the
                // move is no longer needed.
                manager.CreateSchema(ref status);
                Assert.StartsWith("Tables EKEY and PPHRASE already exist", status);
                Assert.False(manager.IsKeyNeedsToBeMovedToCacheDb());

                // With EKEY present but PPHRASE gone, CreateSchema throws rather than repairing
                // the tables; dropping EKEY as well lets it start over.
                Drop(db, "PPHRASE", "SEQ_PPHRASE");
                Assert.Contains("inconsistent state", Assert.Throws<Exception>(() => manager.CreateSchema(ref status)).Message);
                Drop(db, "EKEY", "SEQ_EKEY");
                manager.CreateSchema(ref status);

                // Three keys and one passphrase are copied, and a second extraction finds nothing
                // to add.
                manager.ExtractKeys(ref status);
                Assert.Contains("Extraction successfully completed", status);
                Assert.Equal(3, Scalar(db, "SELECT COUNT(*) FROM EKEY"));
                Assert.Equal(1, Scalar(db, "SELECT COUNT(*) FROM PPHRASE"));
                manager.ExtractKeys(ref status);
                Assert.Equal("Encryption Keys and Passphrase up to date.", status);

                // A record under key 2 decrypts, and IsKeyDbOk passes while every detail row
                // decrypts.
                long id = AddSecureDetail(db, "card data", 2);
                Assert.Equal("card data", ReadSecureDetail(db, id));
                Assert.True(manager.IsKeyDbOk());
                // One row of plain bytes that cannot be decrypted is enough to make IsKeyDbOk
                // fail.
                SqlInsert garbage = new SqlInsert("SECURE_DETAIL", db);
                garbage.Add("EncryptionKeyID", 2);
                garbage.Add("SecureData", Encoding.ASCII.GetBytes("data that does not decrypt"));
                garbage.RunNoId();
                Assert.False(manager.IsKeyDbOk());
            }
        }

        [Fact]
        public void RotationReencryptsUsedKeysUnderTheNewPassphraseAndAddsOne()
        {
            using (DatabaseConnection db = DataTests.Open())
            {
                SetUpKeyDatabase(db);
                long first = AddSecureDetail(db, "first card", 1);

                // A RotationStatus of 2 makes Rotate throw; resetting it to 1 lets the real
                // rotation run.
                db.ExecuteSql("UPDATE KEY_ROTATION_STATUS SET RotationStatus = 2");
                Assert.Throws<Exception>(() => new KeyDbRotater(Encoding.ASCII.GetBytes("new passphrase"), false).Rotate());
                db.ExecuteSql("UPDATE KEY_ROTATION_STATUS SET RotationStatus = 1");

                new KeyDbRotater(Encoding.ASCII.GetBytes("new passphrase"), false).Rotate();

                // The passphrase read back is the new one, and its length comes back through
                // phraseLen.
                byte[] phrase = new byte[1024];
                uint phraseLen = (uint)phrase.Length;
                Assert.Equal(SecurityApi.ESECRc.SEC_SUCCESS, DbUtils.GetEncryptionKeyPassPhrase(phrase, ref phraseLen, true));
                Assert.Equal("new passphrase", Encoding.ASCII.GetString(phrase, 0, (int)phraseLen));
                // Of the key IDs 1 to 4, only two remain: 1, which the first record uses, and the
                // new key 4. The unused keys 2 and 3 are gone.
                Assert.Equal("1,4", string.Join(",", Enumerable.Range(1, 4).Where(k => Scalar(db, "SELECT COUNT(*) FROM EKEY WHERE EncryptionKeyID = " + k) == 1)));
                // Every status row is back at 1 after the rotation.
                Assert.Equal(1, Scalar(db, "SELECT MIN(RotationStatus) FROM KEY_ROTATION_STATUS"));
                // The record written before the rotation still decrypts, and new records take key
                // 4 as the latest.
                Assert.Equal("first card", ReadSecureDetail(db, first));
                Assert.Equal(4, DbUtils.GetLatestKeyID(db, 11));
                Assert.Equal("new card", ReadSecureDetail(db, AddSecureDetail(db, "new card", DbUtils.GetLatestKeyID(db, 11))));
            }
        }

        [Fact]
        public void CardRecordsAreEncryptedWithTheLatestKeyAndReadMaskedOrPlain()
        {
            using (DatabaseConnection db = DataTests.Open())
            {
                SetUpKeyDatabase(db);
                byte[] packed = new byte[20];
                // Unpack returns the text padded with '0' characters. Because the input ends in F,
                // TrimEnd removes only the padding.
                CCUtils.Pack(Encoding.ASCII.GetBytes("4111111111111111D2512F"), packed);
                Assert.Equal("4111111111111111D2512F", Encoding.ASCII.GetString(CCUtils.Unpack(packed)).TrimEnd('0'));
                byte[] record = DbUtils.EncryptDBData(db, packed, DbUtils.GetLatestKeyID(db, 11), 11);
                // IsEncrypted tells a record made by EncryptDBData apart from plain ASCII digits.
                Assert.True(CCUtils.IsEncrypted(record));
                Assert.False(CCUtils.IsEncrypted(Encoding.ASCII.GetBytes("4111111111111111")));

                // UpdateAccountInfo returns a new encrypted record, which GetAccountInfo reads
                // back either plain or masked.
                byte[] updated = CCUtils.UpdateAccountInfo(db, record, new CCUtils.AccountInfo { AccountNumber = "5500000000000004", ExpirationYear = 27, ExpirationMonth = 3 });
                CCUtils.AccountInfo info = CCUtils.GetAccountInfo(db, updated, false);
                Assert.Equal("5500000000000004", info.AccountNumber);
                Assert.Equal(27, info.ExpirationYear);
                Assert.Equal(3, info.ExpirationMonth);
                // Masking keeps the last four of the 16 digits and replaces the other 12 with X.
                Assert.Equal("XXXXXXXXXXXX0004", CCUtils.GetAccountInfo(db, updated, true).AccountNumber);
                // Updating with only a 15-digit number keeps the expiration year stored before.
                byte[] odd = CCUtils.UpdateAccountInfo(db, updated, new CCUtils.AccountInfo { AccountNumber = "378282246310005" });
                Assert.Equal("378282246310005", CCUtils.GetAccountInfo(db, odd, false).AccountNumber);
                Assert.Equal(27, CCUtils.GetAccountInfo(db, odd, false).ExpirationYear);
                // A record one byte short makes DecryptDBData return null instead of throwing.
                Assert.Null(DbUtils.DecryptDBData(db, updated.Take(updated.Length - 1).ToArray()));
            }
        }

        [Fact]
        public void CrossServerCacheStoresValuesMangled()
        {
            byte[] value = Encoding.ASCII.GetBytes("shared value");
            // Setting the same key again overwrites its value.
            CrossAppServerDataCache.SetValue("test-key", value);
            Assert.Equal(value, CrossAppServerDataCache.GetValue("test-key"));
            CrossAppServerDataCache.SetValue("test-key", Encoding.ASCII.GetBytes("changed"));
            Assert.Equal("changed", Encoding.ASCII.GetString(CrossAppServerDataCache.GetValue("test-key")));
            // The raw column does not hold the text in plain form.
            using (DatabaseConnection db = DataTests.Open())
            using (IDataReader r = db.ExecuteReaderSql("SELECT CacheEntryData FROM CACHE_DATA WHERE CacheEntryKey = 'test-key'"))
            {
                Assert.True(r.Read());
                Assert.DoesNotContain("changed", Encoding.ASCII.GetString(db.GetBytes(r, 0)));
            }
            // After DeleteKey, the value reads as null.
            CrossAppServerDataCache.DeleteKey("test-key");
            Assert.Null(CrossAppServerDataCache.GetValue("test-key"));
            CrossAppServerDataCache.Close();
        }
    }
}
