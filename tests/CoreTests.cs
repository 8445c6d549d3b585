/*
 * Uses xUnit to check three library pieces in isolation: BitList option bits with their text and
 * hex forms, how DbParams and CachedDbParams name and fill parameters for each database type, and
 * how Decryptor decrypts DES output made by the framework.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using CalnoNia;
using Simphony.Common.UserAuthentication.Encryption;
using SimphonyUtilities.Settings;
using Xunit;

namespace Tests
{
    public class CoreTests
    {
        private enum Option { First = 1, Third = 3 }

        [Fact]
        public void BitListOptionBitsAreOneBasedAndRoundTripAsTextAndHex()
        {
            // Six bits with options 1 and 3 set print as 101000; the hex form pads this to a whole
            // byte, 10100000, which is A0.
            BitList bits = new BitList(6);
            bits.SetOption(Option.First, true);
            bits.SetOption(Option.Third, true);
            Assert.True(bits.GetOption(Option.Third));
            Assert.False(bits.GetOption(2));
            Assert.Equal("101000", bits.Format());
            Assert.Equal("A0", bits.FormatToHex());
            BitList parsed = new BitList();
            parsed.ParseFromHex("A0");
            // Two hex digits parse to eight bits, so the padding comes back as zeros.
            Assert.Equal("10100000", parsed.Format());
            Assert.False(bits.AllBitsAreSet());
        }

        [Theory]
        [InlineData(DatabaseSourceType.SqlServer, "@qty", DbType.Boolean, true)]
        [InlineData(DatabaseSourceType.Oracle, ":qty", DbType.Int32, 1)]
        public void DbParamsNameAndFillParametersPerDatabaseType(DatabaseSourceType type, string name, DbType dbType, object value)
        {
            IDbCommand cmd = new SqlCommand();
            // The SqlCommand only holds the parameters and is never run. Oracle is expected to
            // give :qty with the boolean as Int32 1, and SQL Server @qty with Boolean true.
            new DbParams(type).Add(cmd, "qty", DbType.Boolean);
            new DbParams(type).Set(cmd, "qty", true);
            IDbDataParameter param = (IDbDataParameter)cmd.Parameters[0];
            Assert.Equal(name, param.ParameterName);
            Assert.Equal(dbType, param.DbType);
            Assert.Equal(value, param.Value);

            IDbCommand cached = new SqlCommand();
            CachedDbParams cachedParams = new CachedDbParams(type);
            cachedParams.Add(cached, "name", DbType.String);
            cachedParams.Set(cached, "name", "");
            Assert.Equal(name.Replace("qty", "name"), ((IDbDataParameter)cached.Parameters[0]).ParameterName);
            // An empty string is expected as DBNull.Value for Oracle but kept as it is for SQL
            // Server.
            Assert.Equal(type == DatabaseSourceType.Oracle ? (object)DBNull.Value : "", ((IDbDataParameter)cached.Parameters[0]).Value);
        }

        [Fact]
        public void DecryptorDecryptsWhatTheFrameworksDesMade()
        {
            byte[] key = Encoding.ASCII.GetBytes("abcdefgh");
            byte[] iv = Encoding.ASCII.GetBytes("12345678");
            byte[] plain = Encoding.ASCII.GetBytes("secret password");
            DES des = new DESCryptoServiceProvider { Mode = CipherMode.CBC };
            // The framework's CBC DES with its default PKCS7 padding makes the cipher text, and
            // Decryptor, given the same IV and key, must return the original bytes.
            byte[] cipher = des.CreateEncryptor(key, iv).TransformFinalBlock(plain, 0, plain.Length);

            Assert.Equal(plain, new Decryptor(EncryptionAlgorithm.Des) { IV = iv }.Decrypt(cipher, key));
        }
    }
}
