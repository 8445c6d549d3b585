using System.IO;

using CalnoNia;
using GalbeRia.EGateway;


namespace Elmetor.TotalsPosting
{
    /// <summary>
    /// The field order in Serialize and Deserialize is the wire layout and must match exactly,
    /// including the unused fields at the end.
    /// </summary>
    public class CIFDef : ISerializable
    {
        public string mIntfcName;		// interface name set by user
        public long mIntfcId;		    // interface id (DB object id)
        public int mNumber;		        // interface number
        public short mSVCType;          // service type
        public byte[] mTypeDef;         // type definition key
        public short mIFType;           // interface type

        // tty config value
        public byte mConfig;		    // [bitmask] cannot be used with TCP
        public byte[] mTTYDevice;       // (e.g. COM1)
        public short mTTYBaudRate;      // (baud)
        public short mTTYWordLen;       // e.g. 8/N/1
        public byte[] mTCPName;         // host name, if null, [] use default
        public ushort mTCPPort;		    // set = 0 [uint16] for default port
        public byte[] mISLScriptName;   // script name
        public short mTimeout;		    // timeout
        public int mBackupIFNumber;	    // backup gateway interface number, optional, -1 means not set

        // the following field(s) don't make senses for Totals IF. it is just for easier
        //   mapping to a general comm channel. so we here just use the most commont
        //   parameter comm channel would use, not really suited for Totals IF
        public int mOfflineIFNum;		// not used
	    public byte[] mSimDBDLLName;	// not used
	    public int mSimDBIFNum;			// not used
	    public long mHHTSimHeapSize;	// not used
	    public long mPingFreq;			// not used
	    public long mSimDBSyncFreq;		// not used
	    public long mCommSysNameDBID;   // not used
	    public int  mServiceHostId;     // not used

        public void Serialize(System.IO.Stream s)
        {
            MemoryStreamSerializer.Serialize(s, mIntfcName);

            MemoryStreamSerializer.Serialize(s, mIntfcId);
            MemoryStreamSerializer.Serialize(s, mNumber);
            MemoryStreamSerializer.Serialize(s, mSVCType);

			// Each byte array is an int length followed by its bytes; null goes out as an int 0 so
			// the prefix width matches what Deserialize reads.
			if(mTypeDef == null)
			{
				MemoryStreamSerializer.Serialize(s, 0);
			}
			else
			{
				MemoryStreamSerializer.Serialize(s, mTypeDef.Length);
				MemoryStreamSerializer.Serialize(s, mTypeDef, mTypeDef.Length);
			}

            MemoryStreamSerializer.Serialize(s, mIFType);
            MemoryStreamSerializer.Serialize(s, mConfig);

			if(mTTYDevice == null)
			{
				MemoryStreamSerializer.Serialize(s, 0);
			}
			else
			{
				MemoryStreamSerializer.Serialize(s, mTTYDevice.Length);
				MemoryStreamSerializer.Serialize(s, mTTYDevice, mTTYDevice.Length);
			}

			MemoryStreamSerializer.Serialize(s, mTTYBaudRate);
            MemoryStreamSerializer.Serialize(s, mTTYWordLen);

			if(mTCPName == null)
			{
				MemoryStreamSerializer.Serialize(s, 0);
			}
			else
			{
				MemoryStreamSerializer.Serialize(s, mTCPName.Length);
				MemoryStreamSerializer.Serialize(s, mTCPName, mTCPName.Length);
			}

			MemoryStreamSerializer.Serialize(s, mTCPPort);

			if(mISLScriptName == null)
			{
				MemoryStreamSerializer.Serialize(s, 0);
			}
			else
			{
				MemoryStreamSerializer.Serialize(s, mISLScriptName.Length);
				MemoryStreamSerializer.Serialize(s, mISLScriptName, mISLScriptName.Length);
			}

            MemoryStreamSerializer.Serialize(s, mTimeout);
            MemoryStreamSerializer.Serialize(s, mBackupIFNumber);

            // The unused fields are still written and read; removing or reordering them shifts
            // every later field.
            MemoryStreamSerializer.Serialize(s, mOfflineIFNum);
			
			if(mSimDBDLLName == null)
			{
				MemoryStreamSerializer.Serialize(s, 0);
			}
			else
			{
				MemoryStreamSerializer.Serialize(s, mSimDBDLLName.Length);
				MemoryStreamSerializer.Serialize(s, mSimDBDLLName, mSimDBDLLName.Length);
			}

			MemoryStreamSerializer.Serialize(s, mSimDBIFNum);
			MemoryStreamSerializer.Serialize(s, mHHTSimHeapSize);
			MemoryStreamSerializer.Serialize(s, mPingFreq);
            MemoryStreamSerializer.Serialize(s, mSimDBSyncFreq);
            MemoryStreamSerializer.Serialize(s, mCommSysNameDBID);
			MemoryStreamSerializer.Serialize(s, mServiceHostId);
        }
        
        public void Deserialize(System.IO.Stream s)
        {
            MemoryStreamSerializer.Deserialize(s, out mIntfcName);
            MemoryStreamSerializer.Deserialize(s, out mIntfcId);
            MemoryStreamSerializer.Deserialize(s, out mNumber);
            MemoryStreamSerializer.Deserialize(s, out mSVCType);

			// array of type def bytes
			int mTypeDefArraySize;
			MemoryStreamSerializer.Deserialize(s, out mTypeDefArraySize);
			// The reader caps array lengths at 2, 14, 15, 8 and 128 bytes, but Serialize does not
			// check them, so longer arrays are written and then refused with
			// EDT_INVALID_ARRAY_SIZE at the current stream position.
			if(mTypeDefArraySize > 2) // in keeping with previous coding
			{
				throw new MemoryStreamSerializer.DeserializerException(MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_INVALID_ARRAY_SIZE, (int)s.Position);
			}
			// A zero length leaves the field untouched, so a reused object keeps its previous
			// array.
			if(mTypeDefArraySize != 0)
			{
				MemoryStreamSerializer.Deserialize(s, out mTypeDef, mTypeDefArraySize);
			}

            MemoryStreamSerializer.Deserialize(s, out mIFType);
            MemoryStreamSerializer.Deserialize(s, out mConfig);

			// array of tty device bytes
			int mTTYDeviceArraySize;
			MemoryStreamSerializer.Deserialize(s, out mTTYDeviceArraySize);
			if(mTTYDeviceArraySize > 14) // in keeping with previous coding
			{
				throw new MemoryStreamSerializer.DeserializerException(MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_INVALID_ARRAY_SIZE, (int)s.Position);
			}
			if(mTTYDeviceArraySize != 0)
			{
				MemoryStreamSerializer.Deserialize(s, out mTTYDevice, mTTYDeviceArraySize);
			}

            MemoryStreamSerializer.Deserialize(s, out mTTYBaudRate);
            MemoryStreamSerializer.Deserialize(s, out mTTYWordLen);

			// array of tcp name bytes
			int mTCPNameArraySize;
			MemoryStreamSerializer.Deserialize(s, out mTCPNameArraySize);
			if(mTCPNameArraySize > 15) // in keeping with previous coding
			{
				throw new MemoryStreamSerializer.DeserializerException(MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_INVALID_ARRAY_SIZE, (int)s.Position);
			}
			if(mTCPNameArraySize != 0)
			{
				MemoryStreamSerializer.Deserialize(s, out mTCPName, mTCPNameArraySize);
			}

			MemoryStreamSerializer.Deserialize(s, out mTCPPort);

			// array of isl script name
			int mISLScriptNameArraySize;
			MemoryStreamSerializer.Deserialize(s, out mISLScriptNameArraySize);
			if(mISLScriptNameArraySize > 8) // in keeping with previous coding
			{
				throw new MemoryStreamSerializer.DeserializerException(MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_INVALID_ARRAY_SIZE, (int)s.Position);
			}
			if(mISLScriptNameArraySize != 0)
			{
				MemoryStreamSerializer.Deserialize(s, out mISLScriptName, mISLScriptNameArraySize);
			}

            MemoryStreamSerializer.Deserialize(s, out mTimeout);
            MemoryStreamSerializer.Deserialize(s, out mBackupIFNumber);

            MemoryStreamSerializer.Deserialize(s, out mOfflineIFNum);

			// array of sim db dll name
			int mSimDBDLLNameArraySize;
			MemoryStreamSerializer.Deserialize(s, out mSimDBDLLNameArraySize);
			if(mSimDBDLLNameArraySize > 128) // in keeping with previous coding
			{
				throw new MemoryStreamSerializer.DeserializerException(MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_INVALID_ARRAY_SIZE, (int)s.Position);
			}
			if(mSimDBDLLNameArraySize != 0)
			{
				MemoryStreamSerializer.Deserialize(s, out mSimDBDLLName, mSimDBDLLNameArraySize);
			}

			MemoryStreamSerializer.Deserialize(s, out mSimDBIFNum);
			MemoryStreamSerializer.Deserialize(s, out mHHTSimHeapSize);
			MemoryStreamSerializer.Deserialize(s, out mPingFreq);
            MemoryStreamSerializer.Deserialize(s, out mSimDBSyncFreq);
            MemoryStreamSerializer.Deserialize(s, out mCommSysNameDBID);
			MemoryStreamSerializer.Deserialize(s, out mServiceHostId);
        }
        public CIFDef() { }
        public static int sVerNum = 1;
    }
}
