/*
 * Wraps one error-description string so it can be written to and read back from a stream through
 * MemoryStreamSerializer.
 */
using System.IO;

using GalbeRia.EGateway;

namespace CalnoNia
{
    public class CGwCommonErrorDesc : ISerializable
    {
        public string mErrorDesc; // error description

        public CGwCommonErrorDesc() { }

        public CGwCommonErrorDesc(string mErrorDesc) { this.mErrorDesc = mErrorDesc; }

        public void Serialize(System.IO.Stream s)
        {
			MemoryStreamSerializer.Serialize(s, mErrorDesc);
        }

        public void Deserialize(System.IO.Stream s)
        {
			// Overwrites mErrorDesc with whatever string the stream holds at its current position.
			MemoryStreamSerializer.Deserialize(s, out mErrorDesc);
        }

        public static int sVerNum = 1;
    }
}
