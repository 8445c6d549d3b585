/*
 * Writes and reads interface message records to and from a stream one field at a time through
 * MemoryStreamSerializer, in a fixed order that each Deserialize must mirror exactly.
 * CInterfaceMessage carries a length-prefixed byte list, then two timeout values, a nested CIFDef
 * and two flags. The request wrapper writes a CInterfaceMessageHeader before that message, and the
 * retry form also appends a 16-bit retry count. CSecureDetailHeader is a flat record of four
 * numeric fields. No field tags or version numbers go into the stream, so changing the field order
 * or a field type on only one side breaks reading on the other.
 */
using System;
using System.IO;

using GalbeRia.EGateway;

namespace Elmetor.TotalsPosting
{
	#region CInterfaceMessage Class

	// Used to forward poll requests to SendClient on IFMgr
	public class CInterfaceMessage : GalbeRia.EGateway.ISerializable
	{
		// Interface message bytes
		[System.Xml.Serialization.XmlArrayItem(Type = typeof(byte))]
		public System.Collections.ArrayList	mIFMsg;

		// Chit requested timeout
		public Int16	mIFTimeout;

		// Actual chit timeout
		public Int64	mActIF;

		// Message definition
		public CIFDef	mIFDef;

		// Indicates if message is TX only
		public bool		mTxOnly;

		// Indicates if message should use simulated PMS
		public bool		mSimPMS;

		public static int sVerNum = 1;

		/// <summary>
		/// Writes a 32-bit count, then each byte, then both timeouts, the nested definition and the
		/// two flags; mIFDef must be set beforehand, since its own Serialize is called on it.
		/// </summary>
		public void Serialize( Stream s )
		{
			// A null list is written as count 0, so after a round trip the reader gets an empty
			// list rather than null.
			if ( null == mIFMsg )
			{
				// 0 count for empty array
				MemoryStreamSerializer.Serialize(s, (Int32)0);
			}
			else
			{
				// Otherwise, insert count plus items
				MemoryStreamSerializer.Serialize(s, (Int32)mIFMsg.Count);
				for (int i = 0; i < mIFMsg.Count; i++)
				{
					// Each element must be a boxed Byte; an element of another type, such as a
					// boxed int, throws InvalidCastException on this unboxing cast.
					MemoryStreamSerializer.Serialize(s, (Byte)mIFMsg[i]);
				}
			}
			MemoryStreamSerializer.Serialize(s, (Int16)mIFTimeout);
			MemoryStreamSerializer.Serialize(s, mActIF);
			mIFDef.Serialize(s);
			MemoryStreamSerializer.Serialize(s, (Boolean)mTxOnly);
			MemoryStreamSerializer.Serialize(s, (Boolean)mSimPMS);
		}

		/// <summary>
		/// Reads fields in exactly the order Serialize writes them and replaces every field,
		/// including a fresh list and a fresh CIFDef.
		/// </summary>
		public void Deserialize( Stream s )
		{
			// Listsize
			Int32 n;
			MemoryStreamSerializer.Deserialize(s, out n);

			// A negative count from corrupt input is rejected before any byte is read; a count of
			// 3 reads the next three bytes, and 0 leaves an empty list.
			if ( n < 0 )
			{
				throw new InvalidDataException("Invalid interface message length.");
			}

			mIFMsg = new System.Collections.ArrayList();
			{
				Byte b;
				int i;
				for (i = 0; i < n; i++)
				{
					MemoryStreamSerializer.Deserialize(s, out b);
					mIFMsg.Add(b);
				}
			}
			MemoryStreamSerializer.Deserialize(s, out mIFTimeout);
			MemoryStreamSerializer.Deserialize(s, out mActIF);
			mIFDef = new CIFDef();
			mIFDef.Deserialize(s);
			MemoryStreamSerializer.Deserialize(s, out mTxOnly);
			MemoryStreamSerializer.Deserialize(s, out mSimPMS);
		}
	}
	#endregion // CInterfaceMessage Class

	#region CInterfaceMessageReq Class

	// Used to forward poll requests to SendClient on IFMgr
	public class CInterfaceMessageReq : GalbeRia.EGateway.ISerializable
	{
		// IFMgr header
		public CInterfaceMessageHeader	mHeader = null;

		// Interface message
		public CInterfaceMessage	mIntfcMsg = null;

		public static int sVerNum = 1;

		/// <summary>
		/// The header goes first, then the message; both start null and must be assigned before
		/// this call.
		/// </summary>
		public void Serialize( Stream s )
		{
			mHeader.Serialize(s);
			mIntfcMsg.Serialize(s);
		}

		/// <summary>
		/// Fresh header and message objects are built, so reading never depends on what the fields
		/// held before.
		/// </summary>
		public void Deserialize( Stream s )
		{		
			mHeader = new CInterfaceMessageHeader();
			mHeader.Deserialize(s);
			mIntfcMsg = new CInterfaceMessage();
			mIntfcMsg.Deserialize(s);
		}
	}
	#endregion // CInterfaceMessageReq Class

	#region CInterfaceMessageReqRetry Class

	// Used to forward poll requests to SendClient on IFMgr with retries
	public class CInterfaceMessageReqRetry : GalbeRia.EGateway.ISerializable
	{
		// IFMgr header
		public CInterfaceMessageHeader	mHeader = null;

		// Interface message
		public CInterfaceMessage	mIntfcMsg = null;

		// Total num of retries
		public Int16				mRetryCount = 0;

		public static int sVerNum = 1;

		public void Serialize( Stream s )
		{
			mHeader.Serialize(s);
			mIntfcMsg.Serialize(s);
			// The retry count follows the whole nested message, so a reader reaches it only after
			// fully consuming that message.
			MemoryStreamSerializer.Serialize(s, (Int16)mRetryCount);
		}

		public void Deserialize( Stream s )
		{
			mHeader = new CInterfaceMessageHeader();
			mHeader.Deserialize(s);
			mIntfcMsg = new CInterfaceMessage();
			mIntfcMsg.Deserialize(s);
			MemoryStreamSerializer.Deserialize(s, out mRetryCount);
		}
	}
	#endregion // CInterfaceMessageReqRetry Class

	#region CSecureDetailHeader

	/// <summary>
	/// The four fields are written and read in declaration order with no count or tag, and each
	/// cast matches its field's declared type.
	/// </summary>
	public class CSecureDetailHeader : GalbeRia.EGateway.ISerializable
	{
		public Int32	mAlgorithm = 0;
		public Int32	mUnencryptedLength = 0;
		public Int64	mKeyID = 0;
		public UInt32	mCRC = 0;

		public static int sVerNum = 1;

		public void Serialize( Stream s )
		{		
			MemoryStreamSerializer.Serialize(s, (Int32)mAlgorithm);
			MemoryStreamSerializer.Serialize(s, (Int32)mUnencryptedLength);
			MemoryStreamSerializer.Serialize(s, (Int64)mKeyID);
			MemoryStreamSerializer.Serialize(s, (UInt32)mCRC);
		}

		public void Deserialize( Stream s )
		{
			MemoryStreamSerializer.Deserialize(s, out mAlgorithm);
			MemoryStreamSerializer.Deserialize(s, out mUnencryptedLength);
			MemoryStreamSerializer.Deserialize(s, out mKeyID);
			MemoryStreamSerializer.Deserialize(s, out mCRC);
		}
	}

	#endregion // CSecureDetailHeader
}
