/*
 * Carries a workstation id as a one-field header that MemoryStreamSerializer writes to and reads
 * from a stream as a long.
 */
using System.IO;

using GalbeRia.EGateway;

namespace Elmetor.TotalsPosting
{
	public class CInterfaceMessageHeader : ISerializable
	{
		public long mWorkstationId;

		public void Serialize(System.IO.Stream s)
		{
			MemoryStreamSerializer.Serialize(s, mWorkstationId);
		} 

		public void Deserialize(System.IO.Stream s)
		{
			MemoryStreamSerializer.Deserialize(s, out mWorkstationId);
		}
		public CInterfaceMessageHeader() { }
		public static int sVerNum = 1;
	}
}
