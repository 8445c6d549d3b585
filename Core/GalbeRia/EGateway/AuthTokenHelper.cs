using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Collections;

namespace GalbeRia.EGateway
{
    /// <summary>
    /// Security Authentication Token Helper class
    /// </summary>
    public class AuthTokenHelper
    {
        /// <summary>security token version (fields list)</summary>
        public const int CURRENT_VERSION = 1;

        /// <summary>security token fields list: client id</summary>
        public const string TKN_CLIENTID = "ClientId";
        /// <summary>security token fields list: username</summary>
        public const string TKN_USERNAME = "Username";
        /// <summary>security token fields list: password</summary>
        public const string TKN_PASSWORD = "Password";
        /// <summary>security token fields list: signature</summary>
        public const string TKN_SIGNATURE = "Signature";
        /// <summary>security token fields list: timestamp</summary>
        public const string TKN_TIMESTAMP = "Timestamp";
        /// <summary>security token fields list: session key</summary>
        public const string TKN_SESSIONKEY = "Sessionkey";
        /// <summary>security token fields list: client-to-server one-way encryption</summary>
        public const string TKN_ONEWAYENCRYPTIONCLIENTTOSERVER = "OWECTS";

        /// <summary>most recent version (fields list) supported by message reliability</summary>
        public const int MR_CURRENT_VERSION = 1;
        /// <summary>reliability element: version number</summary>
        public const string MR_VERSION = "MRVersion";
        /// <summary>reliability element: client id</summary>
        public const string MR_CLIENT_ID = "ClientId";
        /// <summary>reliability element: endpoint subsystem id</summary>
        public const string MR_SUBSYSTEM_ID = "SubSystemId";
        /// <summary>reliability element: endpoint guid id</summary>
        public const string MR_ENDPOINT_GUID_ID = "EndPointGuidId";
        /// <summary>reliability element: optional human readable id</summary>
        public const string MR_HUMAN_READABLE_ID = "HRID";
        /// <summary>reliability element: request id</summary>
        public const string MR_RID = "RID";
        /// <summary>reliability element: request timeout id</summary>
        public const string MR_REQ_TIMEOUT = "ReqTimeout";
        /// <summary>reliability element: client state</summary>
        public const string MR_CLIENT_STATE = "ClientState";
        /// <summary>reliability element: tx counter</summary>
        public const string MR_TX_COUNTER = "TxCounter";
        /// <summary>reliability element: tx limit</summary>
        public const string MR_TX_LIMIT = "TxLimit";
        /// <summary>reliability element: gateway received client state</summary>
        public const string MR_GATEWAY_STATE = "GatewayState";
        /// <summary>reliability element: end point reset zombie state in previous gateway instance</summary>
        public const string MR_RESET_ZOMBIE = "ResetZombie";
        /// <summary>reliability element: end point may retransmit [and receive an error] if missing out of order request is received</summary>
        public const string MR_MAY_RETX_OOR = "MayRetxOOR";
        /// <summary>reliability element: Out of order request retransmitted</summary>
        public const string MR_OOR_RETX = "OORRetx";
        /// <summary>reliability element: time tx created by client</summary>
        public const string MR_TIME_CREATED = "TimeCreated";    // set by client when signature is first created

        /// <summary>
        /// Used only by GetDecryptedSessionKey to load the public key for the token's ClientId; it
        /// stays null after the parameterless constructor, and then no session key is ever
        /// decrypted.
        /// </summary>
        private GetWSPublicKeyDelegate mGetWSPublicKey;

        /// <summary>security token version</summary>
        public int Version = CURRENT_VERSION;
        /// <summary>
        /// Field name to value, keyed by XML element name. Hashtable order is unspecified, so
        /// ToString and ToNameValuePairs emit the fields in no fixed order.
        /// </summary>
        private Hashtable mHash = new Hashtable();

        /// <summary>
        /// Once set, this cached key is returned as is, even if the Sessionkey field is changed
        /// later.
        /// </summary>
        private byte[] mbtDecryptedSessionKey;
        private bool mValid;

        /// <summary>Constructor</summary>
        public AuthTokenHelper()
        {
            mValid = true;
        }

        /// <summary>Constructor</summary>
        public AuthTokenHelper(
            // security token string
            string strToken,

            // delegate to load the web service public key
            GetWSPublicKeyDelegate delg
            )
        {
            mGetWSPublicKey = delg;

            // A null token leaves the field list empty and mValid at its default false, so IsValid
            // reports false.
            if (strToken == null)
                return;

            mValid = FromString(strToken);
        }

        /// <summary>Get token in string form</summary>
        public override string ToString()
        {
            StringWriter sw = new StringWriter();
            // Produces a root element carrying Version and one child per field, e.g. ClientId "12"
            // gives a child line with ClientId Value="12". Values are escaped, so quotes, ampersands
            // and angle brackets read back as they were. FromString reads this shape back.
            sw.WriteLine("<SI-Security Version=\"{0}\" >", Version);
            IDictionaryEnumerator i = mHash.GetEnumerator();
            while (i.MoveNext() == true)
            {
                sw.WriteLine("\t\t<{0} Value=\"{1}\" />", i.Key.ToString(), System.Security.SecurityElement.Escape(i.Value as string));
            }
            sw.WriteLine("</SI-Security>");
            return sw.GetStringBuilder().ToString();
        }

        /// <summary>Get value of a security token</summary>
        public string GetValue(string strKey)
        {
            // Absent keys and null keys both give "", so GetValue never returns null and callers
            // cannot tell a missing field from an empty one.
            if (strKey == null)
                return "";
            string strValue = mHash[strKey] as string;
            if (strValue == null)
                return "";
            return strValue;
        }
        /// <summary>Set value of a security token</summary>
        public void SetValue(string strKey, string strValue)
        {
            // Null keys are ignored rather than reaching Hashtable, which would throw on them.
            if (strKey != null)
                mHash[strKey] = strValue;
        }
        /// <summary>Delete value of a security token</summary>
        public void DeleteValue(string strKey)
        {
            if (strKey != null)
                mHash.Remove(strKey);
        }
        /// <summary>Clear tokens and the version</summary>
        public void Clear()
        {
            Version = CURRENT_VERSION;
            mHash.Clear();
        }
        /// <summary>Compute current timestamp</summary>
        public string ComputeTimestamp()
        {
            // The timestamp is UTC and is hashed into the signature, so signer and verifier must
            // see the same string character for character.
            DateTime dt = DateTime.Now.ToUniversalTime();
            return dt.ToString("MM/dd/yyyy HH:mm:ss");
        }
        /// <summary>Compute the signature (uses SECLib to encrypt)</summary>
        public string ComputeSignature(
            // security token version
            int iVersion,

            // URL that indicates which type of physical connection the message comes through: http, https, mm, tcp, etc.  Only the PREFIX of the URL is used
            string strUrl)
        {
            // Version 1 is the only layout defined; any other version returns "" rather than
            // throwing, so callers must treat "" as failure.
            if (iVersion == 1)
            {
                //
                // Computes the signature as:
                //          ClientId + Username + Timestamp
                //

                // token
                string csToken = GetValue(TKN_CLIENTID) + GetValue(TKN_USERNAME) + GetValue(TKN_TIMESTAMP);

                // convert to byte[]
                UnicodeEncoding encoding = new UnicodeEncoding();
                byte[] ucaToken = encoding.GetBytes(csToken);

                // hash token
                byte[] hashedToken = new byte[40];
                // After the hash call only the first dwHashedTokenLen bytes are passed on for
                // encryption.
                UInt32 dwHashedTokenLen = (UInt32)hashedToken.Length;
                if (SecurityApi.SecHashData(
                    1u,                          // algorithm id
                    ucaToken,                    // input buffer
                    (UInt32)ucaToken.Length,     // input buffer len
                    hashedToken,                 // stores output
                    ref dwHashedTokenLen         // in/out param of buffer
                    ) != SecurityApi.ESECRc.SEC_SUCCESS)
                {
                    // compute of hashed token failed
                    return "";
                }

                // encrypt hashed token
                byte[] encryptedHashedToken = new byte[1024u];
                UInt32 dwEncryptedHashedTokenLen = (UInt32)encryptedHashedToken.Length;
                // The key is picked from the URL prefix; only the dwEncryptedHashedTokenLen bytes
                // written are base64-encoded below.
                if (SecurityApi.SecEncryptWSDataWithCurrentKey(
                    hashedToken,                // buffer holding the data to encrypt
                    dwHashedTokenLen,           // input buffer len
                    strUrl,                     // used to determine the connection type
                    encryptedHashedToken,       // stores output
                    ref dwEncryptedHashedTokenLen // in/out param of buffer
                    ) != SecurityApi.ESECRc.SEC_SUCCESS)
                {
                    // something went wrong with the encryption
                    return "";
                }

                // convert to base64 encoded string
                return Convert.ToBase64String(encryptedHashedToken, 0, (int)dwEncryptedHashedTokenLen);
            }
            else
            {
                // not supported!
                return "";
            }
        }
        /// <summary>Get security token components as listed in the request event log</summary>
        public string GetSecurityInfo(
            // return for session key (cannot be printed to event log)
            out string sessionKey)
        {
            // The session key goes to the separate out parameter so that this string, which is
            // logged, never includes it.
            string strSecurityInfo = String.Format("[{0} = {1}] [{2} = {3}] [{4} = {5}] [{6} = {7}]",
                TKN_CLIENTID, GetValue(TKN_CLIENTID),
                TKN_USERNAME, GetValue(TKN_USERNAME),
                TKN_TIMESTAMP, GetValue(TKN_TIMESTAMP),
                TKN_SIGNATURE, GetValue(TKN_SIGNATURE));

            sessionKey = String.Format("[{0} = {1}]", TKN_SESSIONKEY, GetValue(TKN_SESSIONKEY));

            return strSecurityInfo;
        }
        /// <summary>Verifies the signature (uses SECLib to decrypt)</summary>
        public bool VerifySignature(
            // security token version
            int iVersion,

            // webservice key
            byte[] btKey,

            // webservice key length
            UInt32 dwKeyLen,

            // out: error string
            out string strError)
        {
            // A false return with an empty strError means the version was not 1.
            strError = string.Empty;

            if (iVersion == 1)
            {
                //
                // Computes the signature as:
                //          ClientId + Username + Timestamp
                //

                // get signature
                string strSignature = GetValue(TKN_SIGNATURE);
                // GetValue never returns null, so in practice a missing Signature field fails
                // through the empty check.
                if (strSignature == null || strSignature == "")
                {
                    strError = String.Format("VerifySignature() Error - Empty Signature String");
                    return false;
                }

                // convert signature to bytes
                byte[] btSignature = Convert.FromBase64String(strSignature);

                // decrypt signature
                byte[] decryptedSignature = new byte[1024u];
                // A signature that is not valid base64 makes the conversion above throw
                // FormatException, which is not caught in this method.
                UInt32 dwDecryptSignatureLen = (UInt32)decryptedSignature.Length;
                SecurityApi.ESECRc scRet;
                if ((scRet = SecurityApi.SecDecryptWSData(
                    btKey,                      // WebService private key
                    dwKeyLen,                   // WebService private key length
                    btSignature,                // buffer holding the data to decrypt
                    (UInt32)btSignature.Length, // size of data to decrypt
                    decryptedSignature,         // stores output
                    ref dwDecryptSignatureLen   // in/out param of buffer
                    )) != SecurityApi.ESECRc.SEC_SUCCESS)
                {
                    strError = String.Format("VerifySignature() Error - Decrypting Signature, ESECRc = {0}", scRet);
                    return false;
                }

                // compute token
                string csToken = GetValue(TKN_CLIENTID) + GetValue(TKN_USERNAME) + GetValue(TKN_TIMESTAMP);

                // convert to byte[]
                UnicodeEncoding encoding = new UnicodeEncoding();
                byte[] ucaToken = encoding.GetBytes(csToken);

                // hash token
                byte[] hashedToken = new byte[40];
                UInt32 dwHashedTokenLen = (UInt32)hashedToken.Length;
                if ((scRet = SecurityApi.SecHashData(
                    1u,                          // algorithm id
                    ucaToken,                    // input buffer
                    (UInt32)ucaToken.Length,     // input buffer len
                    hashedToken,                 // stores output
                    ref dwHashedTokenLen         // in/out param of buffer
                    )) != SecurityApi.ESECRc.SEC_SUCCESS)
                {
                    // compute of hashed token failed
                    strError = String.Format("VerifySignature() Error - Hashing Signature, ESECRc = {0}", scRet);
                    return false;
                }

                // check if hashed tokens are the same
                if (dwDecryptSignatureLen != dwHashedTokenLen)
                {
                    // A length difference fails verification before any byte is compared.
                    strError = String.Format("VerifySignature() Error - Signature Hash Mismatch");
                    return false;
                }
                else
                {
                    // check each byte to determine if the signature matches
                    for (uint nIndex = 0; nIndex < dwHashedTokenLen; nIndex++)
                    {
                        // Only the first dwHashedTokenLen bytes are compared; the rest of the
                        // 1024-byte buffer is ignored.
                        if (decryptedSignature[nIndex] != hashedToken[nIndex])
                        {
                            strError = String.Format("VerifySignature() Error - Signature Hash Mismatch");
                            return false;
                        }
                    }

                    // signatures match!
                    return true;
                }
            }
            else
            {
                // not supported!
                return false;
            }
        }

        /// <summary>Get the decrypted session key</summary>
        public byte[] GetDecryptedSessionKey()
        {
            if (mbtDecryptedSessionKey != null)
                return mbtDecryptedSessionKey;
            // Any exception here (bad base64, a non-numeric ClientId, a throwing delegate) is
            // swallowed and null returned; nothing is cached, so the next call tries again.
            try
            {
                // decrypt the session key with the public key
                if (GetValue(TKN_SESSIONKEY) != null && mGetWSPublicKey != null)
                {
                    // convert encrypted session key from base64 to bytes
                    byte[] btEncSessKey = Convert.FromBase64String(GetValue(TKN_SESSIONKEY));

                    // load the public key associated with the client
                    byte[] btWebServicePublicKey = mGetWSPublicKey(Convert.ToInt32(GetValue(TKN_CLIENTID)));

                    // A null key from the delegate leaves the result null.
                    if (btEncSessKey != null && btWebServicePublicKey != null)
                    {
                        // decrypt session key
                        byte[] decryptedSessionKey = new byte[1024u];
                        uint dwDecryptedSessionKeyLen = (uint)decryptedSessionKey.Length;
                        if (SecurityApi.SecDecryptWSData(
                            btWebServicePublicKey,                  // buffer containing public key to use
                            (uint)btWebServicePublicKey.Length,     // size of buffer containing public key
                            btEncSessKey,                           // buffer holding the data to decrypt
                            (uint)btEncSessKey.Length,              // size of data to decrypt
                            decryptedSessionKey,                    // stores output
                            ref dwDecryptedSessionKeyLen            // in/out param of buffer
                            ) == SecurityApi.ESECRc.SEC_SUCCESS)
                        {
                            // Copies just the decrypted length, so the cached key has its exact
                            // size rather than 1024 bytes.
                            mbtDecryptedSessionKey = new byte[dwDecryptedSessionKeyLen];
                            Array.Copy(decryptedSessionKey, mbtDecryptedSessionKey, (int)dwDecryptedSessionKeyLen);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return mbtDecryptedSessionKey;
        }

        /// <summary>Set the security token fields from the given arrays</summary>
        public void SetValues(NameValuePairCollection nvps)
        {
            // Later pairs with the same name overwrite earlier ones.
            for (int i = 0; i < nvps.Size(); i++)
            {
                SetValue(nvps.GetName(i), nvps.GetValue(i));
            }
        }
        /// <summary>Set the security token from the given string</summary>
        public bool FromString(string strToken)
        {
            try
            {
                // Fields from a previous token are dropped first. After a parse error the list may
                // hold only part of the token, and mValid is false.
                mHash.Clear();
                XmlTextReader xtr = new XmlTextReader(new StringReader(strToken));
                // With no resolver, external DTDs and entities are not fetched while parsing.
                xtr.XmlResolver = null;
                while (xtr.Read() == true)
                {
                    if (xtr.NodeType == XmlNodeType.Element)
                    {
                        // A root element without Version sets Version to 0, because
                        // Convert.ToInt32 of null is 0; non-numeric text throws and marks the
                        // token invalid.
                        if (xtr.Name == "SI-Security")
                            Version = Convert.ToInt32(xtr.GetAttribute("Version"));
                        else
                            mHash[xtr.Name] = xtr.GetAttribute("Value");
                    }
                }
                xtr.Close();
                // Also true when no root element was found; Version then keeps its previous value.
                mValid = true;
            }
            catch (Exception)
            {
                mValid = false;
            }
            return mValid;
        }
        /// <summary>Is the token valid?</summary>
        public bool IsValid()
        {
            return mValid;
        }

        /// <summary>Convert security token to a set of name/value pairs</summary>
        public bool ToNameValuePairs(NameValuePairCollection nvps)
        {
            IDictionaryEnumerator i = mHash.GetEnumerator();
            while (i.MoveNext() == true)
            {
                // Every stored value must be non-null here; a field that was read without a Value
                // attribute is stored as null and would throw.
                nvps.Insert(i.Key.ToString(), i.Value.ToString());
            }
            return true;
        }
    }
}
