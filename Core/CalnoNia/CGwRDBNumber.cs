using System.IO;

using GalbeRia.EGateway;

namespace CalnoNia
{
	/// <summary>
	/// The field order in Serialize and Deserialize is the wire layout; both must change together.
	/// </summary>
	public class CGwRDBNumber : ISerializable
	{
		// Number = (nHi * max_nLo + nLo) * 10 ** -nScale
		public uint nHi;        // high part of number
		public ulong nLo;       // low  part of number
		public bool fNeg;       // negative?
		public byte nScale;     // decimal exponent  (number of places to right of decimal pt)

        public CGwRDBNumber()
        { }

        /// <summary>
        /// Example: nHi 0, nLo 12345, fNeg true, nScale 2 stands for -123.45.
        /// </summary>
        public CGwRDBNumber(uint nHi, ulong nLo, bool fNeg, byte nScale)
        {
            this.nHi = nHi;
            this.nLo = nLo;
            this.fNeg = fNeg;
            this.nScale = nScale;
        }

		public void Serialize(Stream s)
		{
			MemoryStreamSerializer.Serialize(s, nHi);
			MemoryStreamSerializer.Serialize(s, nLo);
			MemoryStreamSerializer.Serialize(s, fNeg);
			MemoryStreamSerializer.Serialize(s, nScale);
		}

		public void Deserialize(Stream s)
		{
			MemoryStreamSerializer.Deserialize(s, out nHi);
			MemoryStreamSerializer.Deserialize(s, out nLo);
			MemoryStreamSerializer.Deserialize(s, out fNeg);
			MemoryStreamSerializer.Deserialize(s, out nScale);
		}
		public static int sVerNum = 1;
	}
}
