/*
 * Declares P/Invoke entry points into the native SiSecurity.dll for sessions, key generation and
 * storage, hashing, encryption and decryption, and client IDs, with no managed logic of its own.
 * Nearly every call takes a UInt32 session ID that only SecCreateSession, SecCreateSessionEx or
 * SecGetSharedSession hand back, so one of those must run first. Every call returns an int status
 * that callers must check themselves. The class has no access modifier, so it is internal to its
 * assembly.
 */
using System;
using System.Runtime.InteropServices;    // used for DWORD byte[] usage

namespace GalbeRia.EGateway
{
    /// <summary>
    /// Summary description for SecurityApi.
    /// </summary>
    class SecurityApi32
    {
        /// <summary>
        /// The runtime resolves and loads this library only when one of the methods below is first
        /// called, so a missing DLL surfaces as a DllNotFoundException at that call rather than
        /// when the class loads.
        /// </summary>
        private const String DLLName = "SiSecurity.dll";

        /// <summary>
        /// Both values come back through out parameters, so the caller passes nothing in and gets a
        /// session ID plus a challenge value.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode)]
        public static extern int SecCreateSession(out UInt32 SessionID, out UInt32 SessionChallenge);

        /// <summary>
        /// CharSet.Unicode marshals the extra string as a UTF-16 pointer, as it does for every
        /// String parameter in this class.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode)]
        public static extern int SecCreateSessionEx(out UInt32 SessionID, out UInt32 SessionChallenge, String userDataKey);

        /// <summary>
        /// Takes the session ID together with a response value, which pairs with the challenge that
        /// SecCreateSession returns.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode)]
        public static extern int SecInitSession(UInt32 SessionID, UInt32 SessionResponse);

        [DllImport(DLLName, CharSet = CharSet.Unicode)]
        public static extern int SecDeInitSession(UInt32 SessionID);
         
        /// <summary>
        /// byte[] is blittable, so the caller's arrays are pinned and anything the native side
        /// writes into them is visible afterwards. The buffers must be allocated before the call,
        /// and each out length is reported separately from the array size.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode)]
        public static extern int SecGenerateWSKeyPair(UInt32 SessionID, UInt32 dwType, byte[] btPrivateKey, out UInt32 dwPrivateKeyLen, byte[] btPublicKey, out UInt32 dwPublicKeyLen);

		[DllImport(DLLName, CharSet = CharSet.Unicode)]
		public static extern int SecGenerateEncryptionKey(UInt32 SessionID, byte[] btKey, out UInt32 dwKeyLen, out UInt32 dwKeyType);

        [DllImport(DLLName, CharSet = CharSet.Unicode)]
        public static extern int SecSetSharedSession(UInt32 SessionID);

        /// <summary>
        /// Unlike SecSetSharedSession, this call receives the session ID through an out parameter
        /// instead of taking one.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode)]
        public static extern int SecGetSharedSession(out UInt32 SessionID);

        [DllImport(DLLName, CharSet = CharSet.Unicode)]
        public static extern int SecGetClientID(UInt32 SessionID, String strUrl, out UInt32 iClientID);

        /// <summary>
        /// uint and UInt32 are the same type, so this length parameter marshals like the others.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode)]
        public static extern int SecEncryptWSDataWithCurrentKey(UInt32 SessionID, byte[] btData, uint dwDataLen, String strHostUrl, byte[] btEncryptedData, out UInt32 dwEncryptedDataLen);

        [DllImport(DLLName, CharSet = CharSet.Unicode)]
        public static extern int SecHashData(UInt32 SessionID, UInt32 dwHashType, byte[] btData, UInt32 dwDataLen, byte[] btHash, out UInt32 dwHashLen);
         
        [DllImport(DLLName, CharSet = CharSet.Unicode)]
        public static extern int SecEncryptWSData(UInt32 SessionID, byte[] btKey, UInt32 dwKeyLen, byte[] btData, UInt32 dwDataLen, byte[] btEncryptedData, out UInt32 dwEncryptedDataLen);

        [DllImport(DLLName, CharSet = CharSet.Unicode)]
        public static extern int SecDecryptWSData(UInt32 SessionID, byte[] btKey, UInt32 dwKeyLen, byte[] btEncryptedData, UInt32 dwEncryptedDataLen, byte[] btPlainData, out UInt32 dwPlainDataLen);

        [DllImport(DLLName, CharSet = CharSet.Unicode)]
        public static extern int SecDecryptEncryptionKeyWithPassPhrase(UInt32 SessionID, byte[] btPassPhrase, UInt32 dwPassPhraseLen, byte[] btEncryptedKey, UInt32 dwEncryptedKeyLen, byte[] btPlainKey, out UInt32 dwPlainKeyLen);

        [DllImport(DLLName, CharSet = CharSet.Unicode)]
        public static extern int SecEncryptEncryptionKeyWithPassPhrase(UInt32 SessionID, byte[] btPassPhrase, UInt32 dwPassPhraseLen, byte[] btPlainKey, UInt32 dwPlainKeyLen, byte[] btEncryptedKey, out UInt32 dwEncryptedKeyLen);

        /// <summary>
        /// Declared with the same buffer and out-length pattern as
        /// SecDeMangleDataFromObscureStorage, whose input and output roles are swapped.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode)]
		public static extern int SecMangleDataForObscureStorage(UInt32 SessionID, byte[] btPlainData, UInt32 dwPlainDataLen, byte[] btEncryptedData, out UInt32 dwEncryptedDataLen);

        [DllImport(DLLName, CharSet = CharSet.Unicode)]
		public static extern int SecDeMangleDataFromObscureStorage(UInt32 SessionID, byte[] btEncryptedData, UInt32 dwEncryptedDataLen, byte[] btPlainData, out UInt32 dwPlainDataLen);

		[DllImport(DLLName, CharSet = CharSet.Unicode)]
		public static extern int SecDecryptData(UInt32 SessionID, byte[] btKey, UInt32 dwKeyLen, UInt32 dwKeyType, byte[] btEncryptedData, UInt32 dwEncryptedDataLen, byte[] btPlainData, out UInt32 dwPlainDataLen);

		[DllImport(DLLName, CharSet = CharSet.Unicode)]
		public static extern int SecEncryptData(UInt32 SessionID, byte[] btKey, UInt32 dwKeyLen, UInt32 dwKeyType, byte[] btData, UInt32 dwDataLen, byte[] btEncryptedData, out UInt32 dwEncryptedDataLen);
         
        // Security DB accessess.
        [DllImport(DLLName, CharSet = CharSet.Unicode)]
        public static extern int SecSetWSPublicKey(UInt32 SessionID, byte[] btKey, UInt32 dwKeyLen, String strUrl);

        /// <summary>
        /// Like the public-key setter, the key is stored under a URL string, and SecGetWSPrivateKey
        /// reads it back with the same URL.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode)]
        public static extern int SecSetWSPrivateKey(UInt32 SessionID, byte[] btKey, UInt32 dwKeyLen, String strUrl);

        [DllImport(DLLName, CharSet = CharSet.Unicode)]
        public static extern int SecGetWSPublicKey(UInt32 SessionID, byte[] btKey, out UInt32 dwKeyLen, String strUrl);

        [DllImport(DLLName, CharSet = CharSet.Unicode)]
        public static extern int SecGetWSPrivateKey(UInt32 SessionID, byte[] btKey, out UInt32 dwKeyLen, String strUrl);

		[DllImport(DLLName, CharSet = CharSet.Unicode)]
		public static extern int SecGetEncryptionKeyPassPhrase(UInt32 SessionID, byte[] btKey, out UInt32 dwKeyLen);

		[DllImport(DLLName, CharSet = CharSet.Unicode)]
		public static extern int SecSetEncryptionKeyPassPhrase(UInt32 SessionID, byte[] btKey, UInt32 dwKeyLen);

        /// <summary>
        /// Counterpart of SecGetClientID, here with the client ID passed in by value instead of
        /// returned through an out parameter.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode)]
        public static extern int SecSetClientID(UInt32 SessionID, String strUrl, UInt32 iClientID);
    }
}
