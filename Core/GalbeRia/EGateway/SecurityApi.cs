using System;

namespace GalbeRia.EGateway
{
    /// <summary>
    /// Managed face of the native security library that SecurityApi32 declares. The session is
    /// created once, by Init or by the first call, and every call below runs in it. The ref
    /// lengths go in as the caller's buffer sizes and come back as the lengths written, or 0 when
    /// the call fails. No length handed on goes past its array.
    /// </summary>
    public class SecurityApi
    {
        public enum ESECRc
        {
            SEC_SUCCESS = 0,
            SEC_UNKNOWN_ERROR = 1,
            SEC_ERROR_BUFFER_TOO_SMALL = 2,
            SEC_ERROR_CRYPT_ENCRYPT = 3,
            SEC_ERROR_CRYPT_DECRYPT = 4,
        }

        private static readonly object mLock = new object();
        private static UInt32 mSessionID = 0;
        private static bool mInitialized = false;

        public static ESECRc Init()
        {
            lock (mLock)
            {
                if (mInitialized)
                    return ESECRc.SEC_SUCCESS;

                UInt32 sessionID, challenge;
                int rc = SecurityApi32.SecCreateSession(out sessionID, out challenge);
                if (rc == 0)
                    rc = SecurityApi32.SecInitSession(sessionID, challenge);
                if (rc != 0)
                    return (ESECRc)rc;

                mSessionID = sessionID;
                mInitialized = true;
                return ESECRc.SEC_SUCCESS;
            }
        }

        private static UInt32 Session
        {
            get
            {
                Init();
                return mSessionID;
            }
        }

        /// <summary>
        /// A length cut to its array. An output's goes in through the length the native side
        /// writes back, as the capacity it may write.
        /// </summary>
        private static UInt32 Cap(byte[] buf, UInt32 len)
        {
            return buf == null ? 0 : Math.Min(len, (UInt32)buf.Length);
        }

        /// <summary>
        /// The native side reports the length it wrote; a length past the caller's buffer size is
        /// refused. A failed call reports no output.
        /// </summary>
        private static ESECRc Result(int rc, UInt32 written, ref UInt32 len)
        {
            if (rc == 0 && written > len)
                rc = (int)ESECRc.SEC_ERROR_BUFFER_TOO_SMALL;
            len = rc == 0 ? written : 0;
            return (ESECRc)rc;
        }

        public static ESECRc SecEncryptData(byte[] btKey, UInt32 dwKeyLen, UInt32 dwKeyType, byte[] btData, UInt32 dwDataLen, byte[] btEncryptedData, ref UInt32 dwEncryptedDataLen)
        {
            UInt32 written = Cap(btEncryptedData, dwEncryptedDataLen);
            int rc = SecurityApi32.SecEncryptData(Session, btKey, Cap(btKey, dwKeyLen), dwKeyType, btData, Cap(btData, dwDataLen), btEncryptedData, out written);
            return Result(rc, written, ref dwEncryptedDataLen);
        }

        public static ESECRc SecDecryptData(byte[] btKey, UInt32 dwKeyLen, UInt32 dwKeyType, byte[] btEncryptedData, UInt32 dwEncryptedDataLen, byte[] btPlainData, ref UInt32 dwPlainDataLen)
        {
            UInt32 written = Cap(btPlainData, dwPlainDataLen);
            int rc = SecurityApi32.SecDecryptData(Session, btKey, Cap(btKey, dwKeyLen), dwKeyType, btEncryptedData, Cap(btEncryptedData, dwEncryptedDataLen), btPlainData, out written);
            return Result(rc, written, ref dwPlainDataLen);
        }

        public static ESECRc SecHashData(UInt32 dwHashType, byte[] btData, UInt32 dwDataLen, byte[] btHash, ref UInt32 dwHashLen)
        {
            UInt32 written = Cap(btHash, dwHashLen);
            int rc = SecurityApi32.SecHashData(Session, dwHashType, btData, Cap(btData, dwDataLen), btHash, out written);
            return Result(rc, written, ref dwHashLen);
        }

        public static ESECRc SecEncryptWSDataWithCurrentKey(byte[] btData, UInt32 dwDataLen, String strHostUrl, byte[] btEncryptedData, ref UInt32 dwEncryptedDataLen)
        {
            UInt32 written = Cap(btEncryptedData, dwEncryptedDataLen);
            int rc = SecurityApi32.SecEncryptWSDataWithCurrentKey(Session, btData, Cap(btData, dwDataLen), strHostUrl, btEncryptedData, out written);
            return Result(rc, written, ref dwEncryptedDataLen);
        }

        public static ESECRc SecDecryptWSData(byte[] btKey, UInt32 dwKeyLen, byte[] btEncryptedData, UInt32 dwEncryptedDataLen, byte[] btPlainData, ref UInt32 dwPlainDataLen)
        {
            UInt32 written = Cap(btPlainData, dwPlainDataLen);
            int rc = SecurityApi32.SecDecryptWSData(Session, btKey, Cap(btKey, dwKeyLen), btEncryptedData, Cap(btEncryptedData, dwEncryptedDataLen), btPlainData, out written);
            return Result(rc, written, ref dwPlainDataLen);
        }

        public static ESECRc SecMangleDataForObscureStorage(byte[] btPlainData, UInt32 dwPlainDataLen, byte[] btEncryptedData, ref UInt32 dwEncryptedDataLen)
        {
            UInt32 written = Cap(btEncryptedData, dwEncryptedDataLen);
            int rc = SecurityApi32.SecMangleDataForObscureStorage(Session, btPlainData, Cap(btPlainData, dwPlainDataLen), btEncryptedData, out written);
            return Result(rc, written, ref dwEncryptedDataLen);
        }

        public static ESECRc SecDeMangleDataFromObscureStorage(byte[] btEncryptedData, UInt32 dwEncryptedDataLen, byte[] btPlainData, ref UInt32 dwPlainDataLen)
        {
            UInt32 written = Cap(btPlainData, dwPlainDataLen);
            int rc = SecurityApi32.SecDeMangleDataFromObscureStorage(Session, btEncryptedData, Cap(btEncryptedData, dwEncryptedDataLen), btPlainData, out written);
            return Result(rc, written, ref dwPlainDataLen);
        }

        /// <summary>
        /// The encryption key passphrase the library keeps.
        /// </summary>
        public static ESECRc SecGetEncryptionKeyPassPhrase(byte[] btKey, ref UInt32 dwKeyLen)
        {
            UInt32 written = Cap(btKey, dwKeyLen);
            int rc = SecurityApi32.SecGetEncryptionKeyPassPhrase(Session, btKey, out written);
            return Result(rc, written, ref dwKeyLen);
        }

        public static ESECRc SecGenerateEncryptionKey(byte[] btKey, ref UInt32 dwKeyLen, ref UInt32 dwKeyType)
        {
            UInt32 written = Cap(btKey, dwKeyLen);
            int rc = SecurityApi32.SecGenerateEncryptionKey(Session, btKey, out written, out dwKeyType);
            return Result(rc, written, ref dwKeyLen);
        }
    }
}
