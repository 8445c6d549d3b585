/*
 * Tests employee password history kept in the PASSWORD table. The history is read in index order,
 * changes refuse reused passwords, legacy entries are upgraded to SHA-1, and a new password is
 * copied to reporting users. Each test uses its own employee ID in the shared database from
 * DataTests.Open, and each change is made on a freshly read Password so it sees the rows written
 * before it. The last tests check that Decryptor undoes each symmetric algorithm it offers and
 * that Constants classifies database files.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using RENRILIO.Data;
using RENRILIO.Data.Sql;
using Simphony.Common.UserAuthentication;
using Simphony.Common.UserAuthentication.Encryption;
using Xunit;

namespace Tests
{
    public class PasswordTests
    {
        /// <summary>
        /// Single throws when no entry, or more than one, has that index.
        /// </summary>
        private static PasswordCore Entry(Password password, int index)
        {
            return password.PasswordList.Cast<PasswordCore>().Single(p => p.mPasswordIndex == index);
        }

        /// <summary>
        /// Writes a legacy DES entry straight into the table, bypassing SetCurrentPassword, so
        /// older rows can be tested next to SHA-1 ones. The same second Encrypt argument is used
        /// when computing expected values elsewhere.
        /// </summary>
        private static void AddLegacyEntry(DatabaseConnection db, long employee, int index, string plain)
        {
            PasswordCore legacy = new PasswordCore { mAlg = EncryptionAlgorithm.RMCLegacyDes, mPasswordIndex = index, mIsVisible = true };
            legacy.mPassword = new Encryptor(EncryptionAlgorithm.RMCLegacyDes).Encrypt(plain, "abcdefgh");
            SqlInsert ins = new SqlInsert("PASSWORD", db);
            ins.Add("EmployeeID", employee);
            ins.Add("PasswordIndex", index);
            ins.Add("Password", Password.EncodePassword(legacy));
            ins.Add("IsVisible", true);
            ins.Add("IsDeleted", false);
            ins.Run();
        }

        [Fact]
        public void PolicyIsReadFromTheEnterpriseRoot()
        {
            using (DatabaseConnection db = DataTests.Open())
            {
                // The policy values are read from the enterprise root, and each field is checked
                // against its stored number.
                PasswordParameter policy = PasswordParameter.Read(db, null);
                Assert.Equal(90, policy.ValidDays);
                Assert.Equal(8, policy.MinimumLength);
                Assert.Equal(3, policy.ReuseCount);
                Assert.True(policy.ReqLetterAndNum);
                Assert.Equal(5, policy.MaxFailedLogins);
            }
        }

        [Fact]
        public void HistoryIsReadInOrderAndVerifiesSha1AndLegacyEntries()
        {
            using (DatabaseConnection db = DataTests.Open())
            {
                Password password = new Password();
                // Reading before the change loads the employee's existing rows, so the change
                // builds on them.
                password.Read(501, db, null);
                Assert.Equal(Constants.PasswordChangeReturnCode.Success, password.SetCurrentPassword("current1", db, null));
                AddLegacyEntry(db, 501, 2, "legacy1");

                Password read = new Password();
                Assert.True(read.Read(501, db, null));
                // Entries come back ordered by index: the SHA-1 current password at 1 and the
                // legacy one at 2, each matching only its own text.
                Assert.Equal(new[] { 1, 2 }, read.PasswordList.Cast<PasswordCore>().Select(p => p.mPasswordIndex));
                Assert.Equal(EncryptionAlgorithm.Sha1, Entry(read, 1).mAlg);
                Assert.True(Entry(read, 1).Matches("current1"));
                Assert.False(Entry(read, 1).Matches("current2"));
                Assert.Equal(EncryptionAlgorithm.RMCLegacyDes, Entry(read, 2).mAlg);
                Assert.True(Entry(read, 2).Matches("legacy1"));
                Assert.False(Entry(read, 2).Matches("legacy2"));
            }
        }

        [Fact]
        public void ChangesShiftTheHistoryRefuseReuseAndOverwriteTheOldest()
        {
            using (DatabaseConnection db = DataTests.Open())
            {
                // Each change works on a fresh read, so the history grows by one entry per change.
                foreach (string plain in new[] { "first", "second", "third" })
                {
                    Password step = new Password();
                    step.Read(502, db, null);
                    Assert.Equal(Constants.PasswordChangeReturnCode.Success, step.SetCurrentPassword(plain, db, null));
                }
                Password password = new Password();
                password.Read(502, db, null);
                Assert.Equal(3, password.PasswordList.Count);
                // The newest password sits at index 1 and the oldest of the three at index 3.
                Assert.True(Entry(password, 1).Matches("third"));
                Assert.True(Entry(password, 3).Matches("first"));
                // Reusing the current password gives Same, and reusing one still in the history
                // gives History; neither result changes the rows.
                Assert.Equal(Constants.PasswordChangeReturnCode.Same, password.SetCurrentPassword("third", db, null));
                Assert.Equal(Constants.PasswordChangeReturnCode.History, password.SetCurrentPassword("first", db, null));

                // A fourth password keeps the list at three entries: first drops out and second
                // moves to index 3.
                Assert.Equal(Constants.PasswordChangeReturnCode.Success, password.SetCurrentPassword("fourth", db, null));
                Password after = new Password();
                after.Read(502, db, null);
                Assert.Equal(3, after.PasswordList.Count);
                Assert.True(Entry(after, 1).Matches("fourth"));
                Assert.True(Entry(after, 3).Matches("second"));
            }
        }

        [Fact]
        public void LegacyCurrentPasswordIsUpgradedToSha1()
        {
            using (DatabaseConnection db = DataTests.Open())
            {
                AddLegacyEntry(db, 503, 1, "oldsecret");
                // Upgrade, given the right plain text, rewrites the entry as SHA-1, and the new
                // entry still matches that text.
                Password.Upgrade(503, "oldsecret", db, null);
                Password read = new Password();
                read.Read(503, db, null);
                Assert.Equal(EncryptionAlgorithm.Sha1, Entry(read, 1).mAlg);
                Assert.True(Entry(read, 1).Matches("oldsecret"));
            }
        }

        [Fact]
        public void ReportingUserGetsTheNewPasswordOnlyWhenActiveAndChanged()
        {
            using (DatabaseConnection db = DataTests.Open())
            {
                // Two reporting users in organization 40, one active and one not, both starting
                // with the stored text old.
                db.ExecuteSql("INSERT INTO CORE_USER (userID, organizationID, logonName, active, encryptedPassword) VALUES (1, 40, 'Reporter', 1, 'old')");
                db.ExecuteSql("INSERT INTO CORE_USER (userID, organizationID, logonName, active, encryptedPassword) VALUES (2, 40, 'Inactive', 0, 'old')");
                // After two changes, the history holds two as the current password and one before
                // it.
                foreach (string plain in new[] { "one", "two" })
                {
                    Password step = new Password();
                    step.Read(504, db, null);
                    step.SetCurrentPassword(plain, db, null);
                }
                Password history = new Password();
                history.Read(504, db, null);
                // The lower-case logon name still finds Reporter, so the name match ignores case.
                history.UpdateReportingPassword("reporter", 40, db);
                Password single = new Password();
                // A Password with only a reporting password set is applied to the inactive user,
                // and that user is left unchanged.
                single.SetReportingPassword("two");
                single.UpdateReportingPassword("INACTIVE", 40, db);

                // The expected column values are encrypted the same way the stored entries are.
                string two = new Encryptor(EncryptionAlgorithm.Sha1).Encrypt("two", "abcdefgh");
                string one = new Encryptor(EncryptionAlgorithm.Sha1).Encrypt("one", "abcdefgh");
                using (IDataReader r = db.ExecuteReaderSql("SELECT encryptedPassword, encryptedPassword1, encryptedPassword2, passwordResetCode FROM CORE_USER ORDER BY userID"))
                {
                    Assert.True(r.Read());
                    // The current password goes into the first column and the previous one into
                    // the next. With only two entries the third column stays NULL, and the reset
                    // code is 0.
                    Assert.Equal(two, db.GetString(r, 0));
                    Assert.Equal(one, db.GetString(r, 1));
                    Assert.True(r.IsDBNull(2));
                    Assert.Equal(0, db.GetInt32(r, 3));
                    Assert.True(r.Read());
                    Assert.Equal("old", db.GetString(r, 0));
                }
            }
        }

        [Theory]
        [InlineData(EncryptionAlgorithm.TripleDes, 24)]
        [InlineData(EncryptionAlgorithm.Rc2, 16)]
        [InlineData(EncryptionAlgorithm.Rijndael, 16)]
        [InlineData(EncryptionAlgorithm.ElmetorTripleDes, 24)]
        public void DecryptorDecryptsEachAlgorithmItOffers(EncryptionAlgorithm algorithm, int keySize)
        {
            // The key bytes are 7, 14, 21 and so on. A 24-byte key fits three-key Triple DES, and
            // a 16-byte key fits RC2 and Rijndael.
            byte[] key = Enumerable.Range(1, keySize).Select(b => (byte)(b * 7)).ToArray();
            // The 16-byte text fills whole blocks of 8 or 16 bytes, so zero padding adds nothing
            // and the decrypted bytes equal the input exactly.
            byte[] plain = Encoding.ASCII.GetBytes("sixteen byte txt");
            SymmetricAlgorithm cipher;
            switch (algorithm)
            {
                case EncryptionAlgorithm.Rc2: cipher = new RC2CryptoServiceProvider(); break;
                case EncryptionAlgorithm.Rijndael: cipher = new RijndaelManaged(); break;
                default: cipher = new TripleDESCryptoServiceProvider(); break;
            }
            // The IV is the reversed key cut to the block size: 8 bytes for the 64-bit-block
            // ciphers and 16 for Rijndael's default 128-bit block.
            byte[] iv = key.Reverse().Take(cipher.BlockSize / 8).ToArray();
            // That algorithm uses ECB with zero padding, while the others keep the provider's CBC
            // and PKCS7 defaults.
            if (algorithm == EncryptionAlgorithm.ElmetorTripleDes)
            {
                cipher.Mode = CipherMode.ECB;
                cipher.Padding = PaddingMode.Zeros;
            }
            byte[] encrypted = cipher.CreateEncryptor(key, iv).TransformFinalBlock(plain, 0, plain.Length);
            // Decryptor gets the same IV and key and must give back the exact plain bytes.
            Decryptor decryptor = new Decryptor(algorithm) { IV = iv };
            Assert.Equal(plain, decryptor.Decrypt(encrypted, key));
        }

        [Fact]
        public void ConstantsTellMultiRecordAndSharableFiles()
        {
            // Both the enum value and its int form are accepted, and Invalid counts as a
            // multi-record file.
            Assert.False(Constants.IsMultiRecordFile(Constants.ObjectAccessType.SystemParameter));
            Assert.False(Constants.IsMultiRecordFile((int)Constants.ObjectAccessType.ZoneConfiguration));
            Assert.True(Constants.IsMultiRecordFile(Constants.ObjectAccessType.Invalid));
            // MI_DEF is sharable and ENT_ROLE is not.
            Assert.True(Constants.IsSharableFile(Constants.DatabaseFiles.MI_DEF));
            Assert.False(Constants.IsSharableFile(Constants.DatabaseFiles.ENT_ROLE));
        }
    }
}
