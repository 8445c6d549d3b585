/*
 * Holds a GUID-shaped identifier (two time words, a sequence and node bytes) plus a process id,
 * and moves it through a stream with MemoryStreamSerializer. Serialize and Deserialize use the
 * same field order, with the node array preceded by its length.
 */
using System.IO;

using GalbeRia.EGateway;

namespace CalnoNia
{
	public class CGwDruid : ISerializable
	{
		// GUID structure, protected with _MAC
		public uint mTimeLow;
		public uint mTimeHigh;
		public ushort mSequence;
		public byte[] mNode;
		// process id, protected with _MAC
		public uint mProcessID;

		public CGwDruid()   // default constructor
		{ }

		public CGwDruid(uint mTimeLow, uint mTimeHigh, ushort mSequence, byte[] mNode, uint mProcessID)
        {
            this.mTimeLow = mTimeLow;
            this.mTimeHigh = mTimeHigh;
            this.mSequence = mSequence;
            this.mNode = mNode;
            this.mProcessID = mProcessID;
        }
        public void Serialize(Stream s)
		{
			MemoryStreamSerializer.Serialize(s, mTimeLow);
			MemoryStreamSerializer.Serialize(s, mTimeHigh);
			MemoryStreamSerializer.Serialize(s, mSequence);
			// A null node is written as length 0 with no bytes, so the reader still finds
			// mProcessID right after the length.
			if(mNode == null)
			{
				MemoryStreamSerializer.Serialize(s, 0);
			}
			else
			{
				MemoryStreamSerializer.Serialize(s, mNode.Length);
				MemoryStreamSerializer.Serialize(s, mNode, mNode.Length);
			}
			MemoryStreamSerializer.Serialize(s, mProcessID);
		}

		public void Deserialize(Stream s)
		{
			MemoryStreamSerializer.Deserialize(s, out mTimeLow);
			MemoryStreamSerializer.Deserialize(s, out mTimeHigh);
			MemoryStreamSerializer.Deserialize(s, out mSequence);
			int mNodeArraySize;
			MemoryStreamSerializer.Deserialize(s, out mNodeArraySize);
			// Rejects a node length above 6, reporting the stream position just after the length
			// was read.
			if(mNodeArraySize > 6) // in keeping with previous coding
			{
				throw new MemoryStreamSerializer.DeserializerException(MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_INVALID_ARRAY_SIZE, (int)s.Position);
			}
			// With length 0 no node bytes are read, and mNode is not assigned here.
			if(mNodeArraySize != 0)
			{
				MemoryStreamSerializer.Deserialize(s, out mNode, mNodeArraySize);
			}
			MemoryStreamSerializer.Deserialize(s, out mProcessID);
		}
		public static int sVerNum = 1;
	}
}
