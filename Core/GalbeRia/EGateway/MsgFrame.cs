/*
 * Converts a message made of a sequence number, a flag, a return code and a datagram container to
 * and from a byte stream. The stream starts with a clear header of marker bytes, a protocol
 * version and a token string, followed by the body. Serialize and Deserialize handle the header
 * and then pass the body to SerializeInternal and DeserializeInternal. When a session key is set
 * with SetEncryption, or when a received token carries one, the body is encrypted or decrypted
 * through SecurityApi and preceded by ENC1/ENC2. Pack and Unpack wrap this for byte arrays, and
 * sequence numbers come from one static counter shared by every frame.
 */
using System;
using System.IO;
using System.Threading;
using System.Data;

namespace GalbeRia.EGateway {
    public class MsgFrame
    {
        /// <summary>
        /// Always written in the clear header ahead of any encrypted body, so a receiver can read
        /// it before it knows the key.
        /// </summary>
        public string mToken = "";
        /// <summary>
        /// Set by the constructors that take a container; the parameterless constructor leaves it 0
        /// until Deserialize fills it.
        /// </summary>
        public UInt32 mSeqNumber;
        public EGatewayDefs.EGatewayRC mRC;
        public int mFlag;
        /// <summary>
        /// Must be non-null before Serialize or Pack, since both use it directly; Deserialize
        /// replaces it with a new container.
        /// </summary>
        public NetDatagramContainer mContainer = null;
        /// <summary>
        /// Handed to AuthTokenHelper when Deserialize parses a received token, so it must be set
        /// before Deserialize or Unpack in that case.
        /// </summary>
        public GetWSPublicKeyDelegate mGetWSPublicKey;

        #region Serialize & DeSerialize Constants
        /// <summary>
        /// STX, ID1 and ID2 open the header, and ID2, ID1, SOT close the body; each is verified on
        /// read with DeserializeAndCheck.
        /// </summary>
        static readonly byte STX = 0x01;
        static readonly byte ID1 = 0xE1;
        static readonly byte ID2 = 0x1E;
        static readonly byte SOT = 0x02;
        /// <summary>
        /// A frame whose version differs from this value is rejected by Deserialize.
        /// </summary>
        static readonly int PROTOCOL_VERSION = 2;

        /// <summary>
        /// Written only in front of an encrypted body, and expected only when a key is in effect.
        /// </summary>
        static readonly byte ENC1 = 0xEE;
        static readonly byte ENC2 = 0xCC;
        #endregion // Serialize & DeSerialize Constants

        /// <summary>
        /// Interlocked.Increment returns the new value, so the first number handed out is 1.
        /// </summary>
        static int mNextSeqNum = 0;

        // session security
        byte[] mbtSessionKey;
        /// <summary>
        /// Encryption is used only when the key is non-null and this size is non-zero.
        /// </summary>
        uint mdwSessionKeySize;

        /// <summary>
        /// Set only when Deserialize parses a token, which happens only if no key was set with
        /// SetEncryption.
        /// </summary>
        AuthTokenHelper mParsedToken;

        #region Constructors
        public MsgFrame()
        {
        }
        public MsgFrame(NetDatagramContainer c)
        {
            mContainer = c;
            mSeqNumber = GenerateNextSeqNum();
        }
        public MsgFrame(NetDatagramContainer c, EGatewayDefs.EGatewayRC rc)
        {
            mContainer = c;
            mRC = rc;
            mSeqNumber = GenerateNextSeqNum();
        }
        public MsgFrame(NetDatagramContainer c, EGatewayDefs.EGatewayRC rc, int iFlag)
        {
            mContainer = c;
            mRC = rc;
            mFlag = iFlag;
            mSeqNumber = GenerateNextSeqNum();
        }



        #endregion Constructors

        /// <summary>
        /// The increment is atomic, so frames built on different threads never share a number until
        /// the int counter wraps.
        /// </summary>
        public static UInt32 GenerateNextSeqNum(){
            return (UInt32)Interlocked.Increment(ref mNextSeqNum);
        }

        /// <summary>
        /// Applies to both directions on this frame, and in Deserialize it takes precedence over
        /// any session key inside the token.
        /// </summary>
        public void SetEncryption(byte[] btSessionKey, UInt32 dwSessionKeySize){
            mbtSessionKey = btSessionKey;
            mdwSessionKeySize = dwSessionKeySize;
        }

        public void Serialize(Stream s) {
            // A null stream is ignored and nothing is written.
            if (s == null) return;

            MemoryStreamSerializer.Serialize(s, STX);
            MemoryStreamSerializer.Serialize(s, ID1);
            MemoryStreamSerializer.Serialize(s, ID2);
            MemoryStreamSerializer.Serialize(s, PROTOCOL_VERSION);
            MemoryStreamSerializer.Serialize(s, mToken);

            if (mbtSessionKey != null && mdwSessionKeySize != 0) {
                #region Encrypt
                // encrypted serialized msgframe; first serialize msgframe to memorystream
                MemoryStream msEncrypteeSource = new MemoryStream((int)s.Length);
                SerializeInternal(msEncrypteeSource);

                // The buffer starts at position 0, so its position equals the body length.
                UInt32 dwEncrypteeSourceLen = (UInt32)msEncrypteeSource.Position;
                // The output buffer is at least 1024 bytes with 200 spare: a 300-byte body gets
                // 1024, and a 2000-byte body gets 2200.
                UInt32 dwEncrypteeDestLen = (dwEncrypteeSourceLen + 200)>1024?(dwEncrypteeSourceLen + 200):1024;

                // do encryption
                byte[] btDest= new byte[dwEncrypteeDestLen];
                SecurityApi.ESECRc i;
                // The length goes in by ref, and its value afterwards sets how many bytes are
                // written below. SecDecryptData receives the same 1.
                if ((i=SecurityApi.SecEncryptData(mbtSessionKey, mdwSessionKeySize, 1, msEncrypteeSource.ToArray(), dwEncrypteeSourceLen, btDest, ref dwEncrypteeDestLen)) != SecurityApi.ESECRc.SEC_SUCCESS) {
                    // The SecurityApi return code is carried as the exception value.
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_ENCRYPTION,
                        (int)i);
                }

                MemoryStreamSerializer.Serialize(s, ENC1);
                MemoryStreamSerializer.Serialize(s, ENC2);
                MemoryStreamSerializer.Serialize(s, btDest, 0, (int)dwEncrypteeDestLen);
                #endregion
            }
            else {
                SerializeInternal(s);
            }
        }

        /// <summary>
        /// The field order here must match DeserializeInternal exactly, because neither side writes
        /// field tags.
        /// </summary>
        public void SerializeInternal(Stream s) {

            MemoryStreamSerializer.Serialize(s, mSeqNumber);
            MemoryStreamSerializer.Serialize(s, mFlag);
            MemoryStreamSerializer.Serialize(s, (int)mRC);
            mContainer.Serialize(s);

            MemoryStreamSerializer.Serialize(s, ID2);
            MemoryStreamSerializer.Serialize(s, ID1);
            MemoryStreamSerializer.Serialize(s, SOT);
        }

        public void DeserializeInternal(Stream s) {
            MemoryStreamSerializer.Deserialize(s, out mSeqNumber);
            MemoryStreamSerializer.Deserialize(s, out mFlag);

            int rcAsInt;
            MemoryStreamSerializer.Deserialize(s, out rcAsInt);
            mRC = (EGatewayDefs.EGatewayRC)rcAsInt;

            mContainer.Deserialize(s);

            MemoryStreamSerializer.DeserializeAndCheck(s, ID2);
            MemoryStreamSerializer.DeserializeAndCheck(s, ID1);
            MemoryStreamSerializer.DeserializeAndCheck(s, SOT);
        }


        public void Deserialize(Stream s) {
            // The container is reset before the null check, so a null stream still leaves an empty
            // container.
            mContainer = new NetDatagramContainer();

            if (s == null) return;

            MemoryStreamSerializer.DeserializeAndCheck(s, STX);
            MemoryStreamSerializer.DeserializeAndCheck(s, ID1);
            MemoryStreamSerializer.DeserializeAndCheck(s, ID2);
            int iProtocolVersion;
            MemoryStreamSerializer.Deserialize(s, out iProtocolVersion);
            if (iProtocolVersion != PROTOCOL_VERSION) {
                throw new MemoryStreamSerializer.DeserializerException(
                    MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_INVALID_FRAME_PROTOCOL,
                    (int)s.Position);
            }
            MemoryStreamSerializer.Deserialize(s, out mToken);

            byte[] btSessionKey = null;
            uint dwSessionKeySize = 0;

            // A key from SetEncryption is used first, and the token's key is tried only when no
            // key was set.
            if (mbtSessionKey != null && mdwSessionKeySize != 0) {
                btSessionKey = mbtSessionKey;
                dwSessionKeySize = mdwSessionKeySize;
            }
            else if (mToken != null && mToken.Length > 0) {
                mParsedToken = new AuthTokenHelper(mToken, mGetWSPublicKey);
                bool bTokenHasSessionKey = false;
                // Errors from token parsing are swallowed, so a token with no readable Sessionkey
                // value leads to an unencrypted read of the body.
                try {
                    if (mParsedToken.GetValue("Sessionkey") != "")
                    {
                        bTokenHasSessionKey = true;
                        btSessionKey = mParsedToken.GetDecryptedSessionKey();
                        if (btSessionKey != null && btSessionKey.Length > 0)
                        {
                            dwSessionKeySize = (uint)btSessionKey.Length;
                        }
                    }
                }
                catch (Exception) 
                {
                }

                // If the token names a session key that can't be recovered, the frame is refused
                // instead of its encrypted bytes being read as clear data.
                if (bTokenHasSessionKey && (btSessionKey == null || dwSessionKeySize == 0)) {
                    throw new MemoryStreamSerializer.DeserializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_DECRYPTION,
                        (int)s.Position);
                }
            }

            if (btSessionKey != null && dwSessionKeySize != 0) {
                MemoryStreamSerializer.DeserializeAndCheck(s, ENC1);
                MemoryStreamSerializer.DeserializeAndCheck(s, ENC2);
                Byte[] btByteArr=null;
                int iLength=0, iOffset=0;
                MemoryStreamSerializer.Deserialize(s, out btByteArr, out iOffset, out iLength);

                // Same sizing rule as Serialize: a 100-byte cipher text gets 1024, and a 1500-byte
                // one gets 1700.
                UInt32 dwEncrypteeLen = (UInt32)((UInt32)(iLength + 200)>1024?(iLength + 200):1024);
                byte[] btDest = new byte[dwEncrypteeLen];
                UInt32 dwDecryptedLen = dwEncrypteeLen;
                SecurityApi.ESECRc i;
                if ((i=SecurityApi.SecDecryptData(btSessionKey, dwSessionKeySize, 1, btByteArr, (UInt32)iLength, btDest, ref dwDecryptedLen)) != SecurityApi.ESECRc.SEC_SUCCESS) {
                    throw new MemoryStreamSerializer.DeserializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_DECRYPTION,
                        (int)i);
                }

                // The whole btDest buffer is read, including any bytes past dwDecryptedLen;
                // DeserializeInternal stops at the SOT trailer.
                MemoryStream ms = new MemoryStream(btDest);
                DeserializeInternal(ms);
            }
            else {
                DeserializeInternal(s);
            }
        }


        #region Pack/UnPack ( Byte[] <-> MsgFrame )


        /// <summary>
        /// Starting capacity is 200 plus each datagram's mLength plus 80; for datagrams of 100 and
        /// 300 bytes that is 200 + 180 + 380 = 760.
        /// </summary>
        public Byte[] Pack() {
            // approximate length
            int iApproxEstimatedLen = 200;
            for (int i=0; i<mContainer.Count; i++) {
                // datagram length + header
                iApproxEstimatedLen += mContainer[i].mLength + 80;
            }

            MemoryStream ms = new MemoryStream(iApproxEstimatedLen);
            Serialize(ms);
            return ms.ToArray();
        }

        /// <summary>
        /// For an encrypted frame, SetEncryption or mGetWSPublicKey must be set before calling
        /// this.
        /// </summary>
        public void Unpack(Byte[] bData) {
            MemoryStream ms = new MemoryStream(bData);
            Deserialize(ms);
        }


        #endregion Pack/UnPack ( Byte[] <-> MsgFrame )

        /// <summary>
        /// Stays null unless Deserialize parsed a non-empty token.
        /// </summary>
        public AuthTokenHelper ParsedToken
        {
            get
            {
                return mParsedToken;
            }
        }
    }


}; // namespace GalbeRia.EGateway
