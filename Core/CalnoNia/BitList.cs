using System;
using System.Collections;
using System.Text;

namespace CalnoNia
{
    /// <summary>
    /// Ordered boolean option bits, written as text with one '0' or '1' per bit. Option numbers are
    /// 1-based and indexes 0-based.
    /// </summary>
    public class BitList
    {
        private BitArray m_Bits = null;

        public static BitList Parse(string bitText)
        {
            BitList list = new BitList();
            list.ParseFrom(bitText);
            return list;
        }

        /// <summary>
        /// Basic constructor
        /// </summary>
        public BitList() { }

        /// <summary>
        /// Construct from 0/1 chars
        /// </summary>
        /// <param name="bitText"></param>
        public BitList(string bitText)
        {
            this.ParseFrom(bitText);
        }

        /// <summary>
        /// Construct and initialize BitList with zeroed bits of given length
        /// </summary>
        /// <param name="length"></param>
        public BitList(int length)
        {
            this.ParseFrom(new String('0', length));
        }

        /// <summary>
        /// Construct and initialize BitList with dflt values for all bits
        /// </summary>
        /// <param name="length"></param>
        public BitList(int length, bool dflt)
        {
            this.ParseFrom(new String(dflt ? '1' : '0', length));
        }

        /// <summary>
        /// Construct from existing BitArray
        /// </summary>
        /// <param name="bits"></param>
        public BitList(BitArray bits)
        {
            // Keeps the given BitArray without copying, so a change made through either reference
            // shows in both.
            this.m_Bits = bits;
        }

        /// <summary>
        /// Number of bits stored, whether or not specified
        /// </summary>
        public int Count
        {
            get
            {
                return this.m_Bits.Count;
            }
        }

        /// <summary>
        /// Returns the underlying bits
        /// </summary>
        public BitArray Bits { get { return this.m_Bits; } }

        /// <summary>
        /// Store given bits
        /// </summary>
        /// <param name="bits"></param>
        public void ParseFrom(string bitText)
        {
            // The length equals the text length, and any character other than '1' reads as false,
            // so "1x0" gives true, false, false.
            this.m_Bits = new BitArray(bitText.Length);
            for (int i = 0; i < bitText.Length; ++i)
            {
                if (bitText[i] == '1')
                {
                    this.m_Bits.Set(i, true);
                }
            }
        }

        /// <summary>
        /// Return chars representing bits, from 0..NumBits
        /// </summary>
        /// <returns></returns>
        public string Format()
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < this.m_Bits.Length; ++i)
            {
                builder.Append(this.m_Bits.Get(i) ? '1' : '0');
            }
            return builder.ToString();
        }

        /// <summary>
        /// Extend the length of the bit list, but not contract it
        /// </summary>
        /// <param name="length"></param>
        public void ExtendToLength(int length)
        {
            // A shorter or equal length leaves the list unchanged. BitArray fills added bits with
            // false.
            if (length <= this.m_Bits.Length)
                return;
            this.m_Bits.Length = length;
        }

        /// <summary>
        /// Each hex digit holds four bits with the first bit as the highest. A final partial group
        /// is zero-padded on the right, so "101" becomes 1010, written "A".
        /// </summary>
        public string FormatToHex()
        {
            StringBuilder builder = new StringBuilder(Count);
            for (int i = 0; i < Count; i += 4)
            {
                int result = 0;
                int shift = 3;
                for (int j = 0; j < 4; j++)
                {
                    int bit = i + j;
                    if (bit < Count && m_Bits[bit])
                    {
                        int value = 1 << shift;
                        result |= value;
                    }
                    shift--;
                }
                builder.Append(result.ToString("X"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Expects digits and uppercase A-F. For example, 'A' - '0' is 17, and minus 7 gives 10, or
        /// 1010. The length is always a multiple of 4, so "101" comes back as "1010".
        /// </summary>
        public void ParseFromHex(string text)
        {
            m_Bits = new BitArray(text.Length * 4);
            int bitIndex = 0;
            for (int i = 0; i < text.Length; i++)
            {
                int value = (text[i] - '0');
                // A-F
                if (value >= 10)
                    value -= 7;
                int shift = 8;
                for (int j = 0; j < 4; j++)
                {
                    this[bitIndex] = ((value & shift) == 0) ? false : true;
                    bitIndex++;
                    shift >>= 1;
                }
            }
        }

        // deep copy
        public BitList Copy()
        {
            // Goes through the text form, so the copy gets its own BitArray.
            BitList result = new BitList(this.Format());
            return result;
        }

        /// <summary>
        /// Both ends are inclusive. For example, (2, 4) copies three bits into positions 0..2.
        /// </summary>
        public BitList CopyOutRange(int start, int end)
        {
            BitList result = new BitList(end - start + 1);
            for (int i = start; i <= end; i++)
            {
                result[i - start] = this[i];
            }
            return result;
        }

        /// <summary>
        /// Writes bitList[0..end-start] into this[start..end]. bitList needs at least end-start+1
        /// bits.
        /// </summary>
        public void CopyInRange(BitList bitList, int start, int end)
        {
            for (int i = start; i <= end; i++)
            {
                this[i] = bitList[i - start];
            }
        }


        /// <summary>
        /// Indexer using 0 based indexes
        /// </summary>
        public bool this[int index]
        {
            get
            {
                return this.m_Bits.Get(index);
            }
            set
            {
                m_Bits.Set(index, value);
            }
        }

        /// <summary>
        /// Get the value for given option bit
        /// </summary>
        /// <param name="bit"></param>
        /// <returns></returns>
        public bool GetOption(Enum bit)
        {
            // Enum values are 1-based option numbers, so value 1 reads index 0. A value of 0 or
            // above Count makes BitArray throw.
            int numericBit = Convert.ToInt32(bit);
            int index = numericBit - 1;
            return this[index];
        }

        /// <summary>
        /// Set the value for the given option bit
        /// </summary>
        /// <param name="bit"></param>
        /// <param name="setting"></param>
        public void SetOption(Enum bit, bool setting)
        {
            int numericBit = Convert.ToInt32(bit);
            int index = numericBit - 1;
            this[index] = setting;
        }

        public bool GetOption(int bit)
        {
            int index = bit - 1;
            return this[index];
        }

        public void SetOption(int bit, bool setting)
        {
            int index = bit - 1;
            this[index] = setting;
        }

        public void SetOption(long bit, bool setting)
        {
            // The long is cast to int before the 1-based shift.
            int index = (int)bit - 1;
            this[index] = setting;
        }

        /// <summary>
        /// Clear all the bits
        /// </summary>
        public void Clear()
        {
            this.m_Bits.SetAll(false);
        }

        /// <summary>
        /// Returns true if all the bits in the list are set.
        /// </summary>
        /// <returns></returns>
        public bool AllBitsAreSet()
        {
            // special case for the no options at all bit list
            // which would be used for disable all before enabling a few
            for(int i=0; i < this.Count; i++)
            {
                // An empty list returns true.
                if (this.m_Bits[i] == false)
                    return false;
            }
            return true;
        }
    }
}
