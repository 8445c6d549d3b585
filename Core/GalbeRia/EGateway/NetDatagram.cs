/*
 * Carries one message between client and server: type, version, service class, a payload slice, a
 * return code, a timeout and a sequence number. Serialize writes start marker bytes, the header
 * ints, the payload and then the markers in reverse order. Deserialize reads the same fields in
 * the same order and checks each marker through MemoryStreamSerializer. Sequence numbers come from
 * one static counter shared by all instances.
 */
using System;
using System.Threading;
using System.IO;


namespace GalbeRia.EGateway
{
	/// <summary>
	/// NetDatagram encompasses the unit of messaging passed between the
	/// Client and Server.
	/// </summary>
	public sealed class NetDatagram
	{
		public int mMsgType;		// the Request/Response Message Type
		public int mMsgVersion;		// the Request/Response Message Version
		public int mLength = -1;	// the length of the message
        public int mTimeoutSec = -1;     // the timeout in seconds.  A negative value means that a default timeout value should be used.

        public EGatewayDefs.EServiceClass mServiceClass;
		public byte[] mData;
		public int mOffset;
		public EGatewayDefs.EGatewayRC mRC;
		public uint mSeqNumber;		// per datagram

        // Uses this flag to determine under what conditions this message will be allowed to be sent.
        public bool mbAttemptToSendIfConDown;           // this bool is not serialized.

		/// <summary>
		/// Leaves the sequence number at 0 without drawing from the counter;
		/// NetDatagramContainer.Deserialize uses it before filling the fields from a stream.
		/// </summary>
		internal NetDatagram()
		{
		}

		//
		// The full constructor
		//
		public NetDatagram(int mMsgType, int mMsgVersion, EGatewayDefs.EServiceClass eSvc, byte[] bData, int mOffset, int mLength)
		{
			this.mMsgType = mMsgType;
			this.mMsgVersion = mMsgVersion;
			this.mServiceClass = eSvc;
			this.mData = bData;
			this.mOffset = mOffset;
			this.mLength = mLength;
			// Each call through this constructor consumes one counter value, including calls
			// chained from the other overloads.
			this.mSeqNumber = GenerateNextSeqNum();
		}

        public NetDatagram(int mMsgType, int mMsgVersion, EGatewayDefs.EServiceClass eSvc, byte[] bData, int mOffset, int mLength, int mTimeoutSec)
            : this(mMsgType, mMsgVersion, eSvc, bData, mOffset, mLength)
        {
            this.mTimeoutSec = mTimeoutSec;
        }

		//
		// The full constructor, with the Sequence number supplied
		//
		public NetDatagram(int mMsgType, int mMsgVersion, EGatewayDefs.EServiceClass eSvc, byte[] bData, int mOffset, int mLength,
			int mTimeoutSec, uint nSeqNumber) : this (mMsgType, mMsgVersion, eSvc, bData, mOffset, mLength,mTimeoutSec) 
		{
			// Replaces the number just drawn by the chained constructor, so the shared counter has
			// still advanced by one.
			this.mSeqNumber = nSeqNumber;
		}

        /// <summary>
        /// NetDatagramContainer frames its output with the same STX and SOT values but different ID
        /// bytes.
        /// </summary>
        private static readonly byte STX = 0x01;
        private static readonly byte ID1 = 0xD1;
        private static readonly byte ID2 = 0x1D;
        private static readonly byte SOT = 0x02;

        /// <summary>
        /// A null stream writes nothing and raises no error.
        /// </summary>
        public void Serialize(Stream s)
        {
            if (s == null)
            {
                return;
            }


            MemoryStreamSerializer.Serialize(s, STX);
            MemoryStreamSerializer.Serialize(s, ID1);
            MemoryStreamSerializer.Serialize(s, ID2);
            MemoryStreamSerializer.Serialize(s, this.mSeqNumber);
            MemoryStreamSerializer.Serialize(s, this.mMsgType);
            MemoryStreamSerializer.Serialize(s, this.mMsgVersion);
            // A zero int occupies this slot; Deserialize reads it and discards it, so both sides
            // must keep it to stay aligned.
            MemoryStreamSerializer.Serialize(s, 0);
            MemoryStreamSerializer.Serialize(s, (int)this.mRC);
            MemoryStreamSerializer.Serialize(s, mTimeoutSec);

            // mServiceClass and mbAttemptToSendIfConDown are not written, so a deserialized
            // datagram has SC_DEFAULT and false.
            MemoryStreamSerializer.Serialize(s, this.mData, this.mOffset, this.mLength);

            MemoryStreamSerializer.Serialize(s, ID2);
            MemoryStreamSerializer.Serialize(s, ID1);
            MemoryStreamSerializer.Serialize(s, SOT);

        }

        public void Deserialize(Stream s)
        {
            if (s == null)
            {
                return;
            }            

            MemoryStreamSerializer.DeserializeAndCheck(s, STX);
            MemoryStreamSerializer.DeserializeAndCheck(s, ID1);
            MemoryStreamSerializer.DeserializeAndCheck(s, ID2);
            MemoryStreamSerializer.Deserialize(s, out this.mSeqNumber);
            MemoryStreamSerializer.Deserialize(s, out this.mMsgType);
            MemoryStreamSerializer.Deserialize(s, out this.mMsgVersion);

            int RC;
            MemoryStreamSerializer.Deserialize(s, out RC);
            // The first read took the zero slot and is overwritten here by the real return code.
            MemoryStreamSerializer.Deserialize(s, out RC);
            this.mRC = (EGatewayDefs.EGatewayRC)RC;

            MemoryStreamSerializer.Deserialize(s, out this.mTimeoutSec);
            
            MemoryStreamSerializer.Deserialize(s, out this.mData, out this.mOffset, out this.mLength);

            MemoryStreamSerializer.DeserializeAndCheck(s, ID2);
            MemoryStreamSerializer.DeserializeAndCheck(s, ID1);
            MemoryStreamSerializer.DeserializeAndCheck(s, SOT);
            
        }

        public static uint GenerateNextSeqNum()
        {
            // Interlocked.Increment keeps concurrent callers from getting the same value; the
            // first number is 1. When the int passes int.MaxValue it wraps to int.MinValue, and
            // the uint cast gives 2147483648, so numbers keep rising until 4294967295 and then
            // return to 0.
            return (uint)Interlocked.Increment(ref mNextSeqNum);
        }

        private static int mNextSeqNum = 0;
    }
}
