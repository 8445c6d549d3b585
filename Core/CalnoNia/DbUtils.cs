using System;
using System.Data;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using Elmetor.TotalsPosting;
using GalbeRia.EGateway;
using RENRILIO.Data.Sql;
using SimphonyUtilities.Settings;

namespace CalnoNia
{
    /// <summary>
    /// Command and reader helpers shared by the CalnoNia classes. SQL is written with @name
    /// markers; on Oracle they are rewritten to the :name form that DbParams gives the parameters.
    /// The static getters give the type's default for NULL and convert the provider's numeric types.
    /// </summary>
    public class DbUtils
    {
        public static IDbCommand CreateCommandWithParam(DatabaseConnection conn, string sql)
        {
            IDbCommand cmd = conn.CreateCommand();
            cmd.CommandTimeout = conn.DbSettings.mCmdTimeout;

            // Longest names first, so @id is not replaced inside @idx.
            var names = Regex.Matches(sql, @"@(\w+)").Cast<Match>().Select(m => m.Groups[1].Value)
                             .Distinct().OrderByDescending(n => n.Length);
            foreach (string name in names)
            {
                conn.ReplaceSqlParam(name, ref sql);
            }
            cmd.CommandText = sql;
            return cmd;
        }

        public static IDbCommand CreateCommandWithParam(DatabaseConnection conn, IDbTransaction trans, string sql)
        {
            IDbCommand cmd = CreateCommandWithParam(conn, sql);
            cmd.Transaction = trans;
            return cmd;
        }

        /// <summary>
        /// Runs an insert and returns the id it created in table.
        /// </summary>
        public static long RunCommandWithIdentity(IDbCommand cmd, DatabaseConnection conn, IDbTransaction trans, string table)
        {
            if (trans != null)
            {
                cmd.Transaction = trans;
            }
            cmd.ExecuteNonQuery();
            return conn.GetLastIdentity(trans, table);
        }

        public static int GetInt32(IDataReader reader, int i)
        {
            return reader.IsDBNull(i) ? 0 : Convert.ToInt32(reader.GetValue(i));
        }

        public static long GetInt64(IDataReader reader, int i)
        {
            return reader.IsDBNull(i) ? 0L : Convert.ToInt64(reader.GetValue(i));
        }

        public static bool GetBoolean(IDataReader reader, int i)
        {
            return reader.IsDBNull(i) ? false : Convert.ToBoolean(reader.GetValue(i));
        }

        public static string GetString(IDataReader reader, int i)
        {
            return reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i));
        }

        public static byte[] GetBytes(IDataReader reader, int i)
        {
            return reader.IsDBNull(i) ? null : (byte[])reader.GetValue(i);
        }

        /// <summary>
        /// Returns false, with DateTime.MinValue, for NULL.
        /// </summary>
        public static bool GetDateTime(IDataReader reader, int i, out DateTime value)
        {
            bool isNull = reader.IsDBNull(i);
            value = isNull ? DateTime.MinValue : Convert.ToDateTime(reader.GetValue(i));
            return !isNull;
        }
    
        #region Encryption keys

        /// <summary>
        /// The current passphrase: with fromKeyDb the PPHRASE row of the Cache database, stored
        /// mangled; otherwise the passphrase the security library keeps, which a first rotation
        /// starts from.
        /// </summary>
        public static SecurityApi.ESECRc GetEncryptionKeyPassPhrase(byte[] buf, ref uint len, bool fromKeyDb)
        {
            if (!fromKeyDb)
            {
                return SecurityApi.SecGetEncryptionKeyPassPhrase(buf, ref len);
            }
            byte[] stored = null;
            using (DatabaseConnection conn = OpenKeyDatabase())
            using (IDbCommand cmd = CreateCommandWithParam(conn, "SELECT Data FROM PPHRASE"))
            using (IDataReader reader = cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    stored = GetBytes(reader, 0);
                }
            }
            if (stored == null)
            {
                return SecurityApi.ESECRc.SEC_UNKNOWN_ERROR;
            }
            return SecurityApi.SecDeMangleDataFromObscureStorage(stored, (uint)stored.Length, buf, ref len);
        }

        /// <summary>
        /// The highest EKEY.EncryptionKeyID of the Cache database, 0 when there is none.
        /// </summary>
        public static int GetLatestKeyID(DatabaseConnection conn, int keyType)
        {
            using (DatabaseConnection keyConn = OpenKeyDatabase())
            using (IDbCommand cmd = CreateCommandWithParam(keyConn, "SELECT MAX(EncryptionKeyID) FROM EKEY"))
            using (IDataReader reader = cmd.ExecuteReader())
            {
                return reader.Read() ? GetInt32(reader, 0) : 0;
            }
        }

        /// <summary>
        /// Data encrypted with EKEY key keyId, behind a CSecureDetailHeader that carries the key id,
        /// so DecryptDBData finds the key again. Null for null data, or when the key cannot be had or
        /// encryption fails.
        /// </summary>
        public static byte[] EncryptDBData(DatabaseConnection conn, byte[] data, int keyId, int keyType)
        {
            bool keyTableUsed = false;
            byte[] key = GetKey(keyId, true, ref keyTableUsed);
            return key == null ? null : Seal(key, data, keyId, keyType);
        }

        /// <summary>
        /// Data, such as a data key as EKEY.KeyData holds it, encrypted under the given key (the
        /// passphrase) in the same form; keyId 0 marks data under the passphrase itself. A null key
        /// takes the current passphrase, from the key database when useKeyDb is set.
        /// </summary>
        public static byte[] EncryptDBData(DatabaseConnection conn, byte[] key, uint keyLen, byte[] data, int keyId, int keyType, ref bool keyTableUsed, bool useKeyDb)
        {
            if (key == null)
            {
                key = GetKey(0, useKeyDb, ref keyTableUsed);
                keyLen = key == null ? 0 : (uint)key.Length;
            }
            if (key == null)
            {
                return null;
            }
            byte[] exactKey = new byte[keyLen];
            Array.Copy(key, exactKey, keyLen);
            return Seal(exactKey, data, keyId, keyType);
        }

        public static byte[] DecryptDBData(DatabaseConnection conn, byte[] data)
        {
            bool keyTableUsed = false;
            return DecryptDBData(conn, data, ref keyTableUsed, true);
        }

        /// <summary>
        /// Reads what EncryptDBData wrote: the key is the passphrase for key id 0 (from the key
        /// database when useKeyDb is set, else from the security library) or the EKEY key of that
        /// id, and keyTableUsed tells whether EKEY was read. Null when anything fails to decrypt or
        /// the length or CRC does not match.
        /// </summary>
        public static byte[] DecryptDBData(DatabaseConnection conn, byte[] data, ref bool keyTableUsed, bool useKeyDb)
        {
            try
            {
                MemoryStream ms = new MemoryStream(data);
                CSecureDetailHeader header = new CSecureDetailHeader();
                header.Deserialize(ms);
                byte[] key = GetKey(header.mKeyID, useKeyDb, ref keyTableUsed);
                if (key == null)
                {
                    return null;
                }
                byte[] cipher = new byte[data.Length - ms.Position];
                Array.Copy(data, ms.Position, cipher, 0, cipher.Length);
                byte[] plain = new byte[cipher.Length];
                uint plainLen = (uint)plain.Length;
                if (SecurityApi.SecDecryptData(key, (uint)key.Length, (uint)header.mAlgorithm, cipher, (uint)cipher.Length, plain, ref plainLen) != SecurityApi.ESECRc.SEC_SUCCESS
                    || plainLen != header.mUnencryptedLength)
                {
                    return null;
                }
                Array.Resize(ref plain, (int)plainLen);
                return Crc32(plain) == header.mCRC ? plain : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// EKEY and PPHRASE live in the Cache database, whatever connection the caller holds.
        /// </summary>
        private static DatabaseConnection OpenKeyDatabase()
        {
            return new DatabaseConnection(DatabaseSettings.GetDbSettings(DatabaseSettings.DatabaseAlias.Cache));
        }

        private static byte[] GetKey(long keyId, bool useKeyDb, ref bool keyTableUsed)
        {
            if (keyId == 0)
            {
                byte[] buf = new byte[1024];
                uint len = (uint)buf.Length;
                if (GetEncryptionKeyPassPhrase(buf, ref len, useKeyDb) != SecurityApi.ESECRc.SEC_SUCCESS)
                {
                    return null;
                }
                Array.Resize(ref buf, (int)len);
                return buf;
            }
            byte[] keyData = null;
            using (DatabaseConnection keyConn = OpenKeyDatabase())
            using (IDbCommand cmd = CreateCommandWithParam(keyConn, "SELECT KeyData FROM EKEY WHERE EncryptionKeyID = @EncryptionKeyID"))
            {
                DbParams param = new DbParams(keyConn.DataBaseSource);
                param.Add(cmd, "EncryptionKeyID", DbType.Int64);
                param.Set(cmd, "EncryptionKeyID", keyId);
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        keyData = GetBytes(reader, 0);
                    }
                }
            }
            keyTableUsed = true;
            return keyData == null ? null : DecryptDBData(null, keyData, ref keyTableUsed, useKeyDb);
        }

        private static byte[] Seal(byte[] key, byte[] data, int keyId, int keyType)
        {
            if (data == null)
            {
                return null;
            }
            byte[] cipher = new byte[data.Length + 200];
            uint cipherLen = (uint)cipher.Length;
            if (SecurityApi.SecEncryptData(key, (uint)key.Length, (uint)keyType, data, (uint)data.Length, cipher, ref cipherLen) != SecurityApi.ESECRc.SEC_SUCCESS)
            {
                return null;
            }
            CSecureDetailHeader header = new CSecureDetailHeader();
            header.mAlgorithm = keyType;
            header.mUnencryptedLength = data.Length;
            header.mKeyID = keyId;
            header.mCRC = Crc32(data);
            MemoryStream ms = new MemoryStream();
            header.Serialize(ms);
            ms.Write(cipher, 0, (int)cipherLen);
            return ms.ToArray();
        }

        /// <summary>
        /// CRC-32 (the IEEE polynomial) of the plain data, as CSecureDetailHeader.mCRC holds it.
        /// </summary>
        private static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }

        #endregion
    }
}
