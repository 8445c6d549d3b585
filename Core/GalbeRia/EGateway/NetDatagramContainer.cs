using System;
using System.Collections;
using System.IO;

namespace GalbeRia.EGateway
{
	/// <summary>
	/// Container of NetDatagram objects.
	/// </summary>
    public class NetDatagramContainer
    {
        // Encapsulates a collection of NetDatagram objects as and ArrayList
        private ArrayList mDataArray = new ArrayList(10);

        // Default Constructor
        public NetDatagramContainer()
        {
        }

        // Constructor that also inserts a initial NetDatagram to the container
        public NetDatagramContainer( NetDatagram dg )
        {
            // A null datagram is stored as given, and Serialize would then fail on it.
            Add( dg );
        }

        ~NetDatagramContainer()
        {
            Clear();
        }


        // add (+ operator)
        public static NetDatagramContainer operator + (NetDatagramContainer c, NetDatagram dg)
        {
            // Changes c in place and returns the same instance, so c + dg also alters every other
            // reference to c.
            c.Add( dg );
            return c;
        }

        // remove ( - operator)
        public static NetDatagramContainer operator - (NetDatagramContainer c, NetDatagram dg)
        {
            c.Remove( dg );
            return c;
        }

        // add method
        public void Add(NetDatagram dg)
        {
            mDataArray.Add( dg );
        }

        // remove method
        public void Remove(NetDatagram dg)
        {
            // NetDatagram does not override Equals, so this matches by reference and removes only
            // the first occurrence. An absent datagram is ignored.
            mDataArray.Remove( dg );
        }

        //
        // This method should be used only if the RemoveAt of the Datagram Container
        // needs to be explicitly executed for some reason.
        //
        public void RemoveAt ( int iIndex)
        {
            // Unlike the indexer, an out-of-range index throws here.
            mDataArray.RemoveAt( iIndex );
        }
        
        // Clears the entire container
        public void Clear()
        {
            mDataArray.Clear();
        }


        // returns the count of the number of NetDatagram objects contained
        // within this container
        public int Count
        {
            get { return mDataArray.Count; }
        }


        // return the NetDatagram Object if iIndex is within container bounds, null if not.
        public NetDatagram this[int iIndex]
        {
            get 
            {
                // Out-of-range reads return null and out-of-range writes are ignored, so the
                // setter cannot append.
                if ((iIndex < 0) || (iIndex >= mDataArray.Count))
                    return null;
                else
                    return mDataArray[iIndex] as NetDatagram; 

            }
            set 
            {
                if ((iIndex < 0) || (iIndex >= mDataArray.Count))
                    return;
                else
                    mDataArray[iIndex] = value; 

            }
        }

        /// <summary>
        /// These ID bytes differ from NetDatagram's, while the header and trailer follow the same
        /// mirrored layout.
        /// </summary>
        private static readonly byte STX = 0x01;
        private static readonly byte ID1 = 0xC1;
        private static readonly byte ID2 = 0x1C;
        private static readonly byte SOT = 0x02;

        public void Serialize(Stream s)
        {
            if (s == null)
            {
                return;
            }


            MemoryStreamSerializer.Serialize(s, STX);
            MemoryStreamSerializer.Serialize(s, ID1);
            MemoryStreamSerializer.Serialize(s, ID2);
            // The count goes before the nested datagram frames so Deserialize knows how many to
            // read.
            MemoryStreamSerializer.Serialize(s, this.Count);
            for (int i = 0; i < this.Count; i++)
            {
                this[i].Serialize(s);
            }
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

            // Cleared first, so the result replaces the contents instead of appending to them.
            Clear();
            int count = 0;
            MemoryStreamSerializer.DeserializeAndCheck(s, STX);
            MemoryStreamSerializer.DeserializeAndCheck(s, ID1);
            MemoryStreamSerializer.DeserializeAndCheck(s, ID2);
            // A zero or negative count reads no datagrams.
            MemoryStreamSerializer.Deserialize(s, out count);
            for (int i = 0; i < count; i++)
            {
                // The internal constructor draws no sequence number, since the stream supplies it.
                NetDatagram dg = new NetDatagram();
                dg.Deserialize(s);
                this.Add( dg );
            }
            MemoryStreamSerializer.DeserializeAndCheck(s, ID2);
            MemoryStreamSerializer.DeserializeAndCheck(s, ID1);
            MemoryStreamSerializer.DeserializeAndCheck(s, SOT);
        }
    }
}
