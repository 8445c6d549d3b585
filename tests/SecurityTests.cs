/*
 * Checks that the protection features round trip and fail where they should: database passwords
 * stored as hex ciphertext in the settings file, frames of datagrams packed under a symmetric key,
 * and signed authorization tokens carrying an encrypted session key. The settings tests swap the
 * static settings file and put the previous name back in finally.
 */
using System;
using System.IO;
using System.Text;
using GalbeRia.EGateway;
using RENRILIO.Data.Sql;
using SimphonyUtilities.Settings;
using Xunit;

namespace Tests
{
    public class SecurityTests
    {
        [Fact]
        public void SettingsPasswordsAreEncryptedAsHexAndReadBackPlain()
        {
            // EncryptionKey takes a key name and a plain password and returns lowercase hex;
            // DecryptionKey with the same name reverses it.
            string hex = DatabaseSettings.EncryptionKey("simphony", "tiger");
            Assert.Matches("^[0-9a-f]+$", hex);
            Assert.Equal("tiger", DatabaseSettings.DecryptionKey("simphony", hex));

            // The final false keeps the given password as it is, without decryption.
            Assert.Equal("plain", new DatabaseSettings(DatabaseSourceType.Oracle, "h", "c", "u", "plain", false).mPassword);

            string file = Path.Combine(Path.GetTempPath(), "SecurityTests.DbSettings.xml");
            // Truncated XML; GetDbSettings must surface the parser's XmlException.
            File.WriteAllText(file, "<dbSettings><db alias=\"default\" dbType=\"oracle\"");
            string before = DatabaseSettings.DbSettingsFileName;
            DatabaseSettings.ResetSettingsFile(file, false);
            try
            {
                Assert.ThrowsAny<System.Xml.XmlException>(() => DatabaseSettings.GetDbSettings("default"));
                File.WriteAllText(file, "<dbSettings><db alias=\"default\" dbType=\"oracle\" dataSource=\"127.0.0.1\" catalog=\"c\" uid=\"u\" pwd=\"" + hex + "\" /></dbSettings>");
                Assert.Equal("tiger", DatabaseSettings.GetDbSettings("default").mPassword);
            }
            finally
            {
                DatabaseSettings.ResetSettingsFile(before, false);
            }
        }

        [Fact]
        public void WrongSettingsPasswordGivesNoPasswordAndARefusedConnection()
        {
            string right = DatabaseSettings.EncryptionKey("simphony", "elmetor");
            // Flips the hex digit at position 30, to 1 if it was 0 and to 0 otherwise, so exactly
            // one digit differs.
            string changed = right.Substring(0, 30) + (right[30] == '0' ? '1' : '0') + right.Substring(31);
            string file = Path.Combine(Path.GetTempPath(), "SecurityTests.Wrong.xml");
            // Alias other is encrypted under a different key name and alias changed carries the
            // altered ciphertext; both must yield an empty password and a connection refused with
            // Access denied.
            File.WriteAllText(file, "<dbSettings><db alias=\"other\" dbType=\"oracle\" dataSource=\"127.0.0.1\" catalog=\"MCRSPOS\" uid=\"elmetor\" pwd=\""
                + DatabaseSettings.EncryptionKey("another", "elmetor") + "\" /><db alias=\"changed\" dbType=\"oracle\" dataSource=\"127.0.0.1\" catalog=\"MCRSPOS\" uid=\"elmetor\" pwd=\"" + changed + "\" /></dbSettings>");
            string before = DatabaseSettings.DbSettingsFileName;
            DatabaseSettings.ResetSettingsFile(file, false);
            try
            {
                foreach (string alias in new[] { "other", "changed" })
                {
                    DatabaseSettings settings = DatabaseSettings.GetDbSettings(alias);
                    Assert.Equal("", settings.mPassword);
                    Exception ex = Assert.ThrowsAny<Exception>(() => new DatabaseConnection(settings).CanConnect(true));
                    Assert.Contains("Access denied", ex.ToString());
                }
            }
            finally
            {
                DatabaseSettings.ResetSettingsFile(before, false);
            }
        }

        [Fact]
        public void EncryptedMessageFrameUnpacksOnlyWithItsKey()
        {
            byte[] key = Encoding.ASCII.GetBytes("session-key-0001");
            NetDatagramContainer container = new NetDatagramContainer();
            container.Add(new NetDatagram(7, 1, EGatewayDefs.EServiceClass.SC_DEFAULT, new byte[] { 1, 2, 3, 4 }, 0, 4));
            container.Add(new NetDatagram(8, 2, EGatewayDefs.EServiceClass.SC_DEFAULT, Encoding.ASCII.GetBytes("hello"), 0, 5));
            MsgFrame frame = new MsgFrame(container);
            // Both sides set the same key before Pack and Unpack; the length is passed separately
            // from the array.
            frame.SetEncryption(key, (uint)key.Length);
            byte[] packed = frame.Pack();

            MsgFrame read = new MsgFrame();
            read.SetEncryption(key, (uint)key.Length);
            read.Unpack(packed);
            // Unpacking restores both datagrams in order, each payload addressed through mData,
            // mOffset and mLength.
            Assert.Equal(2, read.mContainer.Count);
            Assert.Equal(8, read.mContainer[1].mMsgType);
            Assert.Equal("hello", Encoding.ASCII.GetString(read.mContainer[1].mData, read.mContainer[1].mOffset, read.mContainer[1].mLength));

            MsgFrame wrong = new MsgFrame();
            byte[] otherKey = Encoding.ASCII.GetBytes("session-key-0002");
            wrong.SetEncryption(otherKey, (uint)otherKey.Length);
            // A different key makes Unpack throw DeserializerException rather than return
            // datagrams.
            Assert.Throws<MemoryStreamSerializer.DeserializerException>(() => wrong.Unpack(packed));
        }

        [Fact]
        public void SecurityTokenIsSignedVerifiedAndCarriesTheSessionKey()
        {
            const string url = "https://gateway.test/egateway";
            byte[] wsKey = Encoding.ASCII.GetBytes("workstation-key-https");
            // Writes the workstation key into the directory SISECURITY_STORE names; the receiver
            // later verifies with these same bytes.
            File.WriteAllBytes(Path.Combine(Environment.GetEnvironmentVariable("SISECURITY_STORE"), "ws_https.key"), wsKey);

            AuthTokenHelper token = new AuthTokenHelper();
            token.SetValue(AuthTokenHelper.TKN_CLIENTID, "12");
            // The user name holds characters that need escaping in markup, to check they survive
            // ToString and the parsing constructor.
            token.SetValue(AuthTokenHelper.TKN_USERNAME, "R&D <manager>");
            token.SetValue(AuthTokenHelper.TKN_TIMESTAMP, token.ComputeTimestamp());
            string signature = token.ComputeSignature(1, url);
            Assert.NotEqual("", signature);
            token.SetValue(AuthTokenHelper.TKN_SIGNATURE, signature);

            byte[] sessionKey = Encoding.ASCII.GetBytes("the-session-key");
            byte[] encrypted = new byte[256];
            // In, the buffer's capacity; out, the count of encrypted bytes, which bounds the
            // Base64 text.
            uint encryptedLen = (uint)encrypted.Length;
            Assert.Equal(SecurityApi.ESECRc.SEC_SUCCESS, SecurityApi.SecEncryptWSDataWithCurrentKey(sessionKey, (uint)sessionKey.Length, url, encrypted, ref encryptedLen));
            token.SetValue(AuthTokenHelper.TKN_SESSIONKEY, Convert.ToBase64String(encrypted, 0, (int)encryptedLen));

            // The lookup maps client ID 12, the TKN_CLIENTID set above, to the workstation key and
            // any other ID to null.
            AuthTokenHelper received = new AuthTokenHelper(token.ToString(), clientId => clientId == 12 ? wsKey : null);
            string error;
            Assert.True(received.VerifySignature(1, wsKey, (uint)wsKey.Length, out error), error);
            Assert.Equal(sessionKey, received.GetDecryptedSessionKey());

            // Verification fails with a wrong key, and again after the user name changes, so the
            // signature covers that field.
            Assert.False(received.VerifySignature(1, Encoding.ASCII.GetBytes("another-key"), 11, out error));
            received.SetValue(AuthTokenHelper.TKN_USERNAME, "intruder");
            Assert.False(received.VerifySignature(1, wsKey, (uint)wsKey.Length, out error));
        }
    }
}
