using System;
using System.Data;
using System.Text;
using System.Collections;

namespace CalnoNia
{
    public class ConvertUtils
    {
        // EGateway NOTE!! THESE SHOULD STAY IN ALIGNMENT WITH SPCA/SPCHMaster/commondef.cs /////////
        public static string DriverDataStartMarker = "<DriverData>";
        public static string DriverDataEndMarker = "</DriverData>";

        public static string MaskedCardStartMarker = "<MaskedCardData>";
        public static string MaskedCardEndMarker = "</MaskedCardData>";
        ////////////

        public const long BASE_CORRECTION_SECONDS = 11644473600L; // between windows file time and C's time_t
        /// <summary>
        /// File times count 100-nanosecond units, so one second is 10,000,000 ticks.
        /// </summary>
        public const long TICKS_PER_SECOND = 10000000L;

        /// <summary>
        /// UTF-16 little-endian with no byte-order mark, two bytes per character, so "AB" gives 41
        /// 00 42 00.
        /// </summary>
        public static byte[] String2Bytes(string input)
        {
            return new UnicodeEncoding().GetBytes(input);
        }

        // routine to convert CGwRDBNumber to decimal
        public static decimal CGwRDBNumber2Decimal(CGwRDBNumber number)
        {
            // A zero magnitude returns plain 0 at scale 0, so the sign and scale of a zero value
            // are not carried over.
            if (number == null || (number.nLo == 0 && number.nHi == 0))
                return 0M;

            // nLo holds the low 64 bits of the 96-bit integer. Its upper half becomes the
            // decimal's middle word and its lower half the low word, with nHi as the high word.
            // The decimal constructor throws ArgumentOutOfRangeException when nScale is above 28.
            int ih = (int)(number.nLo >> 32);
            int il = (int)number.nLo;
            return new decimal(il, ih, (int)number.nHi, number.fNeg, number.nScale);
        }
        public static CGwRDBNumber Decimal2CGwRDBNumber(decimal number)
        {
            // decimal.Round uses banker's rounding, so 1.23455 becomes 1.2346 and 1.23445 becomes
            // 1.2344. It only ever lowers the scale, so 1.5 keeps scale 1.
            decimal temp = decimal.Round(number, 4);
            int[] dec = decimal.GetBits(temp);

            // GetBits returns the low, middle and high 32-bit words, then a flags word with the
            // sign in bit 31 and the scale in bits 16 to 23. The low and middle words are joined
            // into one 64-bit value here.
            uint mid_ = ((uint)dec[2]);
            ulong low_ = (((uint)dec[0]) + ((ulong)(uint)dec[1] << 32));

            bool neg_ = ((dec[3] & 0x80000000) == 0x80000000);
            byte exp_ = (byte)((dec[3] & 0x00FF0000) >> 16);

            return new CGwRDBNumber(mid_, low_, neg_, exp_);
        }


        // Format decimal as a "123.45" value. The currency symbol ($) will be provided by the 
        // G4 driver and the commas will be added by the legacy ISD. Note that comma insertion will
        // be forced.
        public static byte[] CGwRDBNumber2CurrencyBytes(CGwRDBNumber number)
        {
            // ToString("F2") rounds a decimal half away from zero and uses the current culture's
            // decimal separator. So 2.345 gives "2.35", and a culture with a comma separator gives
            // "2,35".
            ASCIIEncoding enc = new ASCIIEncoding();
            return enc.GetBytes(CGwRDBNumber2Decimal(number).ToString("F2"));
        }

        // routine to convert CGwDruid to hex string
        public static string CGwDruidToString(CGwDruid druid)
        {
            // A null DRUID maps to 40 zeros, which is the same text StringToCGwDruid builds for
            // null or empty input.
            if (druid == null)
            {
                return new string('0', 40);
            }

            // The layout is 8 + 8 + 4 + 12 + 8 = 40 lowercase hex digits, where the 12 holds only
            // when mNode has six bytes. StringToCGwDruid reads the same offsets.
            StringBuilder sb = new StringBuilder(40);

            sb.Append(druid.mTimeLow.ToString("x8"));
            sb.Append(druid.mTimeHigh.ToString("x8"));
            sb.Append(druid.mSequence.ToString("x4"));
            
            for (int i = 0; i < druid.mNode.Length; i++)
            {
                sb.Append(druid.mNode[i].ToString("x2"));
            }
            
            sb.Append(druid.mProcessID.ToString("x8"));

            return sb.ToString();
        }

        public static CGwDruid StringToCGwDruid(string guid)
        {
            // Null or empty text gives an all-zero DRUID. Shorter text is padded on the right with
            // '0', characters past 40 are ignored, and any non-hex character in the first 40
            // throws FormatException.
            if (guid == null || guid == "")
            {
                guid = new string('0', 40);
            }

            if (guid.Length < 40)
            {
                guid = guid.PadRight(40, '0');
            }

            CGwDruid druid = new CGwDruid();
            
            druid.mTimeLow = Convert.ToUInt32(guid.Substring(0, 8), 16);
            druid.mTimeHigh = Convert.ToUInt32(guid.Substring(8, 8), 16);
            druid.mSequence = Convert.ToUInt16(guid.Substring(16, 4), 16);

            druid.mNode = new byte[6];
            for (int i = 0; i < druid.mNode.Length; i++)
            {
                druid.mNode[i] = Convert.ToByte(guid.Substring(20 + i * 2, 2), 16);
            }

            druid.mProcessID = Convert.ToUInt32(guid.Substring(32, 8), 16);

            return druid;
        }

        /// <summary>
        /// Given a System.Guid convert the System.Guid to a CGwDruid
        /// </summary>
        /// <param name="guid">Valid C# System.Guid</param>
        /// <returns>A CGwDruid</returns>
        public static CGwDruid SystemGuidToCGwDruid(System.Guid guid)
        {
            byte[] bytes = guid.ToByteArray();

            return BytesToCGwDruid(bytes);
        }																		

        /// <summary>
        /// Reads 16 bytes in machine byte order: 4 for mTimeLow, 4 for mTimeHigh, 2 for mSequence
        /// and 6 for mNode. mProcessID is not set here. An array shorter than 16 bytes throws.
        /// </summary>
        public static CGwDruid BytesToCGwDruid(byte[] guidBytes)
        {
            CGwDruid druid = new CGwDruid();
            druid.mNode = new byte[6];

            druid.mTimeLow = BitConverter.ToUInt32(guidBytes, 0);
            druid.mTimeHigh = BitConverter.ToUInt32(guidBytes, 4);
            druid.mSequence = BitConverter.ToUInt16(guidBytes, 8);
            for (int i = 0; i < 6; i++)
            {
                druid.mNode[i] = guidBytes[i + 10];
            }

            return druid;
        }

        /// <summary>
        /// Given a set of "1"s and "0" convert it to a byte array where each '1' will
        /// result in the corresponding bit being 1 and 0 otherwise. Example: TOT bitmap
        /// uses method to convert the tree of tenders to a bitmap
        /// </summary>
        /// <param name="bitString">String of 1s and 0s</param>
        /// <returns>A byte array of 1's and 0's (if bitString.Length % 8 != 0) the last byte's bits
        /// above the bitString string may be either 0 or 1</returns>
        public static byte[] BitStringToBytes(string bitString, int numBytes)
        {
            // Size to the byte array otherwise we'll make it larger than we need to
            byte[] result = new byte[numBytes];

            // Bit 0 of the string is the most significant bit of byte 0, so "1010" gives 0xA0. Any
            // character other than '0' counts as set, and bits past numBytes * 8 are ignored.
            for (int i = 0; i < bitString.Length; i++)
            {
                if (bitString[i] != '0')
                {
                    int byteIndex = i / 8;

                    if (byteIndex >= result.Length)
                    {
                        break;
                    }

                    byte temp = (byte)(0x80 >> (i % 8));
                    result[byteIndex] |= temp;
                }
            }

            return result;
        }

        /// <summary>
        /// Give a string of binary digits return the a byte array that has the corresponding bits
        /// set. Always returns minimum sized array
        /// </summary>
        /// <param name="bitString"></param>
        /// <returns></returns>
        public static byte[] BitStringToBytes(string bitString)
        {
            // Rounds the byte count up: 9 characters need 2 bytes, 8 need 1, and an empty string
            // gives an empty array.
            int bitStringLength = bitString.Length;

            // Size the array so it has all the necessary entries and not too much more
            int numBytes = 0;

            if (bitStringLength == 0)
            {
                numBytes = 0;
            }
            else
            {
                numBytes = ((bitStringLength - 1) / 8) + 1;
            }

            return BitStringToBytes(bitString, numBytes);
        }

        /// <summary>
        /// Given an array of byte convert it to a set of "1" and "0"s
        /// result in the corresponding bit being 1 and 0 otherwise.
        /// </summary>
        /// <param name="bytes">Input array of bytes</param>
        /// <param name="nSize">size of output string</param>
        /// <returns>A string of 1s and 0s</returns>
        public static string BytesToBitString(byte[] bytes, int nSize)
        {
            bool allZeros;
            return BytesToBitString(bytes, nSize, out allZeros);
        }

        /// <summary>
        /// Given an array of bytes convert it to a set of bits, one bit per character where
        //  each '1' will result in the corresponding bit being 1 and 0 otherwise.
        /// </summary>
        /// <param name="bytes">Input array of bytes</param>
        /// <param name="nSize">size of output string</param>
        /// <param name="allZeros">will return true if all bits are 0</param>
        /// <returns>A string of 1s and 0s</returns>
        public static string BytesToBitString(byte[] bytes, int nSize, out bool allZeros)
        {
            // The output is always at least bytes.Length * 8 characters. nSize only pads with
            // zeros and never truncates, so one byte with nSize 12 gives 8 bits plus 4 zeros.
            // allZeros stays true for an empty array.
            allZeros = true;

            StringBuilder sb = new StringBuilder(nSize);
            for (int i = 0; i < bytes.Length; i++)
            {
                byte nextByte = bytes[i];
                int shiftBit = 7;

                if (nextByte == 0)
                {
                    sb.Append("00000000");
                }
                else
                {
                    for (int j = 0; j < 8; j++)
                    {
                        if ((nextByte & 0x01 << shiftBit) == (0x01 << shiftBit))
                        {
                            sb.Append('1');
                            allZeros = false;
                        }
                        else
                        {
                            sb.Append('0');
                        }
                        shiftBit--;
                    }
                }
            }

            // if the caller requested a larger number of bits, fill zeros to
            // over pad to the desired length
            for (int i = bytes.Length * 8; i < nSize; i++)
            {
                sb.Append('0');
            }

            return sb.ToString();
        }

        /// <summary>
        /// Given a byte (e.g. 0x2A), return its binary string equivalent
        /// (e.g. "00101010").
        /// </summary>
        /// <param name="oneByte">must be a single byte from the 0 through 255 decimal (0x00 through 0xFF) integer range.</param>
        /// <returns>The string representation of that byte.</returns>
        public static string ByteToBitString(byte oneByte)
        {
            StringBuilder sb = new StringBuilder(8);
            int shiftBit;

            if (oneByte == 0)
            {
                sb.Append("00000000");
            }
            else
            {
                for (shiftBit = 7; shiftBit >= 0; shiftBit--)
                {
                    if ((oneByte & 0x01 << shiftBit) == (0x01 << shiftBit))
                    {
                        sb.Append('1');
                    }
                    else
                    {
                        sb.Append('0');
                    }
                }
            }

            return sb.ToString();
        }

        public static string AsciiBytesToString(byte[] bytes, int maxLen)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return "";
            }

            // The result is always maxLen characters. Positions past the decoded bytes stay '\0',
            // and bytes above 0x7F decode as '?'.
            Decoder decoder = new ASCIIEncoding().GetDecoder();
            char[] chars = new char[maxLen];

            // at most maxLen bytes are decoded, one character each, so the count never
            // passes maxLen and the cut below is only a guard.
            int charCount = decoder.GetChars(bytes, 0, Math.Min(bytes.Length, maxLen), chars, 0);
            string result = new string(chars);
            if (charCount > maxLen)
            {
                result = result.Substring(0, maxLen);
            }
            return result;
        }

        public static string BytesToString(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return "";
            }

            // Bytes above 0x7F decode as '?'.
            return new ASCIIEncoding().GetString(bytes, 0, bytes.Length);
        }

        public static string SBytesToString(sbyte[] sbytes)
        {
            if (sbytes == null)
            {
                return "";
            }

            byte[] bytes = new byte[sbytes.Length];

            for (int i = 0; i < bytes.Length; i++)
            {
                // Negative values become bytes 0x80 to 0xFF, which the ASCII decoder turns into
                // '?'.
                bytes[i] = (byte)sbytes[i];
            }

            return BytesToString(bytes);
        }

        /// <summary>
        /// Converts 4 little endian bytes into an integer; any other length gives 0.
        /// </summary>
        public static int SBytesToInt32(sbyte[] sbytes)
        {
            // Null input throws. Masking with 0xFF undoes sign extension, so {-1, 0, 0, 0} gives
            // 255. A top byte of 0x80 or more wraps to a negative int in the default unchecked
            // context: {0, 0, 0, -128} gives int.MinValue.
            if (sbytes.Length != 4)
            {
                return 0;
            }

            int result = 0;
            result += sbytes[0] & 0xFF;
            result += (sbytes[1] & 0xFF) * 256;
            result += (sbytes[2] & 0xFF) * 256 * 256;
            result += (sbytes[3] & 0xFF) * 256 * 256 * 256;

            return result;
        }

        /// <summary>
        /// Converts a C# DateTime value into a CP1 DateTime value (date_t).
        /// 
        /// DateTime is measured in 100-nanosecond interval while C date_t is measured in
        /// seconds. Further the two use different origins or 0 values. The origin for C
        /// is January 1, 1970 and the origin for C# is January 1, 1601. Further, the C#
        /// file times are corrected for local time in .NET for Compact Framework; on
        /// the desktop the default conversion is from the local time to UTC.
        /// </summary>
        /// <param name="dt">DateTime value with UTC time</param>
        /// <returns>integer number of seconds since January 1, 1970 0000</returns>
        public static Int64 DateTimeToTimeT(DateTime dt)
        {
            // ToFileTimeUtc converts only Local values to UTC and takes Utc and Unspecified values
            // as they are. Dates before the file-time origin throw ArgumentOutOfRangeException.
            // Example: the C origin is file time 116444736000000000, which divides to 11644473600
            // seconds and gives 0. The integer division drops sub-second ticks.
            Int64 int64Value = dt.ToFileTimeUtc();

            // convert to seconds
            Int64 result = int64Value / TICKS_PER_SECOND - BASE_CORRECTION_SECONDS;

            return result;
        }

        public static Int64 DateTimeToTimeT_NoUtc(DateTime dt)
        {
            // ToFileTime treats Unspecified values as local and converts them to UTC. So this
            // differs from DateTimeToTimeT only for Unspecified input, and the result still counts
            // from the UTC origin.
            Int64 int64Value = dt.ToFileTime();

            // convert to seconds
            Int64 result = int64Value / TICKS_PER_SECOND - BASE_CORRECTION_SECONDS;

            return result;
        }

        /// <summary>
        /// Converts a C time_t value (date_t) to a C# DateTime object. This routine
        /// returns the UTC time value because .NET will automatically convert to
        /// local time when needed.
        /// </summary>
        /// <param name="time_t">date_t value (integer number of seconds since January 1, 1970 0000)</param>
        /// <returns>DateTime object converted from date_t</returns>
        public static DateTime TimeTToDateTime(int time_t)
        {
            // Widened to 64 bits first so that multiplying by TICKS_PER_SECOND cannot overflow an
            // int. Example: 0 becomes 11644473600 seconds, which is 116444736000000000 ticks. The
            // result has Kind Utc.
            Int64 int64Value = time_t;

            // convert time base
            int64Value = int64Value + BASE_CORRECTION_SECONDS;

            // now convert to the .NET units or multiply by constant
            int64Value = int64Value * TICKS_PER_SECOND;

            // now convert to a .NET DateTime object
            DateTime result = DateTime.FromFileTimeUtc(int64Value);

            return result;
        }

        /// <summary>
        /// Converts an amt4 integer into a decimal number using the priness value decPlaces
        /// </summary>
        /// <param name="amt4">int amt4 value to convert</param>
        /// <param name="number">variable to receive the decimal number</param>
        /// <param name="decPlaces">priness value for number</param>
        public static void Amt4ToDecimal(int amt4, out decimal number, int decPlaces)
        {
            // Example: 12345 with 2 places gives 123.45. A decPlaces outside 0 to 9 makes
            // GetPower10 return 0, and the division then throws DivideByZeroException.
            number = amt4;
            number = number / GetPower10(decPlaces);
        }

        /// <summary>
        /// return 10^exp where exp in (0,9)
        /// </summary>
        /// <param name="exp"></param>
        /// <returns></returns>
        public static int GetPower10(int exp)
        {
            // Only 0 to 9 are supported because 10^10 does not fit an int. Any other exponent
            // returns 0, which callers receive as a zero multiplier or divisor.
            int iRetVal = 0;

            switch (exp)
            {
                case 0:
                    iRetVal = 1;
                    break;
                case 1:
                    iRetVal = 10;
                    break;
                case 2:
                    iRetVal = 100;
                    break;
                case 3:
                    iRetVal = 1000;
                    break;
                case 4:
                    iRetVal = 10000;
                    break;
                case 5:
                    iRetVal = 100000;
                    break;
                case 6:
                    iRetVal = 1000000;
                    break;
                case 7:
                    iRetVal = 10000000;
                    break;
                case 8:
                    iRetVal = 100000000;
                    break;
                case 9:
                    iRetVal = 1000000000;
                    break;
                default:
                    iRetVal = 0;
                    break;

            }
            return iRetVal;
        }

        /// <summary>
        /// Converts a decimal number into an amt4 integer using the priness value decPlaces and serializes that integer
        /// value into a BinaryWriter
        /// </summary>
        /// <param name="writer">variable to hold the serialized output</param>
        /// <param name="number">decimal number to serialize</param>
        /// <param name="decPlaces">priness value for number</param>
        public static void SerializeAsAmt4(System.IO.BinaryWriter writer, decimal number, int decPlaces)
        {
            int amt4 = 0;

            try
            {
                // Example: 123.456 with 2 places becomes 12345.6, and ToInt32 truncates toward
                // zero to 12345. Out-of-range values throw OverflowException, which is caught
                // below so 0 is written. A decPlaces outside 0 to 9 multiplies by 0 and also
                // writes 0.
                number *= GetPower10(decPlaces);
                amt4 = Decimal.ToInt32(number);
            }
            catch
            {
                // our integer can't handle the number being passed in, just set to 0
                amt4 = 0;
            }

            // BinaryWriter writes the int as 4 bytes, least significant first.
            writer.Write(amt4);
        }

        /// <summary>
        /// Serializes a decimal number into a 3 byte mantissa section and a 1 byte exponent.
        /// Format is optimized for ItmzrOffer/Item/Amt3 serialization.
        /// 
        /// Format for ItmzrOffer/Item/Amt3 (as per RTC document #225898) is:
        /// 3 byte mantissa and
        /// 1 byte 8 bit exponent
        /// 
        /// Caution:  This routine will round the number to fit in the 3 byte mantissa, if the number
        /// is too large to fit into the 3 byte mantissa the result is 0.
        /// </summary>
        /// <param name="writer">The BinaryWriter that contains the serialized number</param>
        /// <param name="number">The decimal number to serialize</param>
        /// <returns>true if the result was rounded, false otherwise</returns>
        public static bool SerializeAsItmzr4(System.IO.BinaryWriter writer, decimal number)
        {
            // the ELMETOR document memo for item, summary header, and summary recall:
            // ISD  Item units
            // Documentation: 225078
            // Amount: Format 3 bytes mantissa, 1 signed byte exponent.Both mantissa and exponent stored in BIG ENDIAM. Negative values are 2 s complement numbers, so both mantissa and exponent
            // are signed integers.Transmit 6 => mantissa = 6, exponent = 0	Transmit 0x00 0x00 0x06 0x00
            // Transmit - 6 => mantissa = -6, exponent = 0	Transmit 0xFF 0xFF 0xFA 0x00 (2 s complement)
            // Transmit 675 => mantissa = 675, exponent = 0	Transmit 0x00 0x02 0xA3 0x00
            // Transmit 6.75 => mantissa = 675, exponent = - 2	Transmit 0x00 0x02 0xA3 0xFE(2 s complement)
            // Also, see Simphony header file named: item.h which includes the definition:
            // typedef struct { signed nexp: 8, mant: 24; } Amt3;
            bool bRoundedResult = false;

            int[] bits = decimal.GetBits(number);
            uint midBits = (uint)bits[2];
            ulong low = (uint)bits[0] + ((ulong)(uint)bits[1] << 32);

            bool negativeNumber = ((bits[3] & 0x80000000) == 0x80000000);
            byte expBits = (byte)((bits[3] & 0x00FF0000) >> 16);

            // bits[2] is the top 32 bits of the 96-bit decimal integer. Anything there cannot be
            // narrowed, so the mantissa becomes zero.
            if (midBits != 0)
            {
                // the number doesn't fit in 64 bits, serialize it as 0
                bRoundedResult = true;
                low = 0;
                expBits = 0;
                negativeNumber = false;
            }

            // strip trailing 0s if we have any
            while (low % 10 == 0 && expBits > 0)
            {
                low = low / 10;
                expBits--;
            }

            // check to see if we have anything in our left over bits
            // if so, we need to isolate the 3 byte mantissa from our
            // remaining 8 byte value (stored in the writer variable).
            // We also need to increment the expBits value to maintain
            // the correct measurement. E.g. .11 = 11E-2, if we truncate
            // .11 -> .1 then our 1 is now 10E-2. We'll also round the number
            // ourselves.
            if ((low & 0xFFFFFFFFFF800000) != 0)
            {
                bRoundedResult = true;

                // Each pass drops the last decimal digit without rounding and lowers the scale by
                // one, until the magnitude fits in 23 bits (at most 8388607) or the scale reaches
                // 0. Example: 1234567.89 is 123456789 at scale 2, becomes 12345678 at scale 1,
                // then 1234567 at scale 0, which fits.
                while ((low & 0xFFFFFFFFFF800000) != 0 && expBits > 0)
                {
                    low = low / 10;
                    expBits--;
                }

                // No digits are left to drop, so the value is written as zero and reported as
                // rounded. 12345678.9 ends here because 12345678 at scale 0 is still above
                // 8388607.
                if ((low & 0xFFFFFFFFFF800000) != 0)
                {
                    bRoundedResult = true;
                    low = 0;
                    expBits = 0;
                    negativeNumber = false;
                }
            }

            // now we'll isolate our 3 bytes into the low order byte of a long, check for sign (long value) and move
            // the low order byte into a byte[3] and write it to our binary writer
            long ourBigInt = (long)low; // to match our bits[0-3] array (which is ints).

            if (negativeNumber)
            {
                ourBigInt = -ourBigInt;
            }

            unsafe
            {
                byte* presult = (byte*)&ourBigInt;

                // write a 3 byte mantissa followed by the exponent byte
                byte[] array = new byte[3];
                // On a little-endian machine the first three bytes of the long are its three
                // low-order bytes, least significant first, including the two's complement bits of
                // a negated value.
                CopyBytesToByteArray(presult, array, 0, 3);
                writer.Write(array);
                // The exponent byte written is the decimal scale, meaning the count of digits
                // after the point once any stripping above is done.
                writer.Write(expBits);
            }

            return bRoundedResult;
        }

        /// <summary>
        /// Same steps as SerializeAsItmzr4 with a 7-byte mantissa, so 8 bytes are written in all.
        /// Returns true whenever digits were dropped or the value was zeroed.
        /// </summary>
        public static bool SerializeAsItmzr8(System.IO.BinaryWriter writer, decimal number)
        {
            // Documentation: 225078
            // Amount: Format 7 bytes mantissa, 1 signed byte exponent.Both mantissa and exponent stored in BIG ENDIAM. Negative values are 2 s complement numbers, so both mantissa and exponent
            // are signed integers.Transmit 6 => mantissa = 6, exponent = 0	Transmit 0x00 0x00 0x00 0x00 0x00 0x00 0x00 0x06
            bool bRoundedResult = false;

            int[] bits = decimal.GetBits(number);
            uint midBits = (uint)bits[2];
            ulong low = (uint)bits[0] + ((ulong)(uint)bits[1] << 32);

            bool negativeNumber = ((bits[3] & 0x80000000) == 0x80000000);
            byte expBits = (byte)((bits[3] & 0x00FF0000) >> 16);

            if (midBits != 0)
            {
                // the number doesn't fit in 64 bits, serialize it as 0
                bRoundedResult = true;
                low = 0;
                expBits = 0;
                negativeNumber = false;
            }

            // strip trailing 0s if we have any
            while (low % 10 == 0 && expBits > 0)
            {
                low = low / 10;
                expBits--;
            }

            // check to see if we have anything in our left over bits
            // if so, we need to isolate the 7 byte mantissa from our
            // remaining 8 byte value (stored in the writer variable).
            // We also need to increment the expBits value to maintain
            // the correct measurement. E.g. .11 = 11E-2, if we truncate
            // .11 -> .1 then our 1 is now 10E-2. We'll also round the number
            // ourselves.
            if ((low & 0xFF80000000000000) != 0)
            {
                bRoundedResult = true;

                // Same narrowing as the 3-byte form, but the mask leaves 55 bits of magnitude so a
                // negated value still fits the 7-byte two's complement mantissa.
                while ((low & 0xFF80000000000000) != 0 && expBits > 0)
                {
                    low = low / 10;
                    expBits--;
                }

                if ((low & 0xFF80000000000000) != 0)
                {
                    bRoundedResult = true;
                    low = 0;
                    expBits = 0;
                    negativeNumber = false;
                }
            }

            // now we'll isolate our 7 bytes into the low order bytes of a long, check for sign (long value) and move
            // the low order bytes into a byte[7] and write it to our binary writer
            long ourBigInt = (long)low; // to match our bits[0-3] array (which is ints).

            if (negativeNumber)
            {
                ourBigInt = -ourBigInt;
            }

            unsafe
            {
                byte* presult = (byte*)&ourBigInt;

                // write a 7 byte mantissa
                byte[] array = new byte[7];
                // On a little-endian machine these are the seven low-order bytes of the long. The
                // eighth byte is dropped, which is why the magnitude was held below bit 55.
                CopyBytesToByteArray(presult, array, 0, 7);
                writer.Write(array);
                writer.Write(expBits);
            }

            return bRoundedResult;
        }

        /// <summary>
        /// Serializes an integer number representing 24 hour military time into 2 bytes:
        /// the bytes represent hours and minutes, respectively
        /// </summary>
        /// <param name="writer">address of BinaryWriter where to serialize the time (hours and minutes)</param>
        /// <param name="number">number of minutes of time since midnight, e.g. 683 = 11:23</param>
        public static void SerializeAsHhMm(System.IO.BinaryWriter writer, int number)
        {
            // Example: 683 gives 11 and 23. Only the low 8 bits of the hour survive the byte cast,
            // so 15360 minutes or more wrap.
            byte hours = (byte)(number / 60);
            byte minutes = (byte)(number % 60);

            writer.Write(hours);
            writer.Write(minutes);
        }

        /// <summary>
        /// Copies block of memory from one location to another. This method is provided in the 
        /// Desktop Framework class library but not in the CF versions of the library.
        /// </summary>
        /// <param name="src">source data pointer</param>
        /// <param name="dst">destination byte array</param>
        /// <param name="dstIndex">starting destination array index</param>
        /// <param name="count">number of bytes to copy</param>
        /// <returns>always returns false</returns>
        public static unsafe bool CopyBytesToByteArray(byte* src, byte[] dst, int dstIndex, int count)
        {
            // A count of 0 returns before any check, so a null pointer or array is accepted in
            // that case. The caller must make sure src has count readable bytes, since only the
            // destination bounds are checked.
            const bool rv = false;

            /*
             * Quick exit
             */
            if (count == 0)
                return rv;

            /*
             * Validate the parameters
             */
            if (IntPtr.Zero == (IntPtr)src || dst == null || dstIndex < 0 || count < 0)
                throw new ArgumentException();

            if (dst.Length - dstIndex < count)
                throw new ArgumentException();

            // Pinning the destination keeps the garbage collector from moving the array while it
            // is written through a raw pointer.
            fixed (byte* pdst = &dst[dstIndex])
            {
                byte* psrc = src;
                byte* dstHold = pdst;

                /*
                 * Copy all the 4-byte blocks first
                 */
                int cPass = count / 4;

                for (int i = 0; i < cPass; i++)
                {
                    *((int*)dstHold) = *((int*)psrc);
                    dstHold += 4;
                    psrc += 4;
                }

                /*
                 * Copy the leftovers
                 */
                cPass = count % 4;

                for (int i = 0; i < cPass; i++)
                {
                    *dstHold = *psrc;
                    dstHold += 1;
                    psrc += 1;
                }
            }

            return rv;
        }

        /// <summary>
        /// Converts a hexadecimal string, two digits per byte as BytesToHex writes it, into a byte
        /// array of bytesCount size. Bytes the string does not reach stay zero, and digits past
        /// bytesCount are ignored.
        /// </summary>
        /// <param name="str">hexadecimal string</param>
        /// <param name="bytesCount">size of the returned array</param>
        /// <returns></returns>
        public static byte[] HexToBytes(string str, int bytesCount)
        {
            byte[] bytes = new byte[bytesCount];

            for (int i = 0; str != null && i < bytesCount && i * 2 + 1 < str.Length; i++)
            {
                bytes[i] = Convert.ToByte(str.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// Convert a byte array to an hexadecimal ascii string of no more than cb bytes. This method
        /// only converts the first cb bytes of the array rgb.
        /// </summary>
        /// <param name="rgb">byte array to be converted to a hexadecimal string</param>
        /// <param name="cb">maximum number of bytes of rgb to be converted</param>
        /// <returns>hexadecimal string being returned</returns>
        public static string BytesToHex(byte[] rgb, int cb)
        {
            // The output is always cb * 2 uppercase hex digits with no separators. Null input
            // gives all zeros, a short array is padded with "00" for each missing byte, and bytes
            // past cb are ignored. Example: {0x1A} with cb 3 gives "1A0000".
            System.Text.StringBuilder Sb;

            if (rgb == null)
                return (new string('0', cb * 2));

            Sb = new System.Text.StringBuilder(cb * 2);

            int i = 0;
            for (; i < rgb.Length && i < cb; i++)
            {
                Sb.Append(System.String.Format("{0:X2}", rgb[i]));
            }

            if (i < cb)
                Sb.Append('0', ((cb - i) * 2));

            return Sb.ToString();
        }

        //Convert Byte arrays to strings - include a space between the bytes
        public static string BytesToHex(byte[] bfr)
        {
            // Example: {0x01, 0xAB} gives "01 AB". The capacity is 3 characters per byte minus the
            // trailing space.
            System.Text.StringBuilder Sb;

            if (bfr == null || bfr.Length <= 0)
                return "";
            Sb = new System.Text.StringBuilder((bfr.Length * 3) - 1);

            for (int i = 0; i < bfr.Length; i++)
            {
                if (i > 0)
                {
                    Sb.Append(' ');
                }
                Sb.Append(System.String.Format("{0:X2}", bfr[i]));
            }

            return Sb.ToString();
        }

        /// <summary>
        /// Converts an Int64 in a PBCD Byte (4 bytes for simphony Identifier).
        /// </summary>
        /// <param name="iVar">The IVar to use.</param>
        /// <returns>PBCD Byte array(four bytes for Identifier).  0'ed in none available.</returns>
        public static byte[] Int2PBCD(Int64 iVar, int nSize)
        {

            // Digits are left-padded to nSize * 2 and packed two per byte, high nibble first, so
            // 1234 with nSize 3 gives 0x00 0x12 0x34. PadLeft never shortens, so a number with
            // more digits keeps only its first nSize * 2 digits: 12345 with nSize 2 gives 0x12
            // 0x34.
            int ii = 0;
            byte[] variable = new byte[nSize];
            string result = "";
            char Upper, Lower;

            result = iVar.ToString();
            result = result.PadLeft(nSize*2, '0');

            for (int i = 0; i < nSize; i++)
            {
                Upper = result[i*2];
                Lower = result[i*2+1];
                variable[ii++] = (byte)((((byte)char.GetNumericValue(Upper)) << 4) | ((byte)char.GetNumericValue(Lower)));
            }
            return variable;
        }

        /// <summary>
        /// Converts a Packed BCD(Compressed) Arrany into 
        /// an Int64 -  Logic from RevenueCenterConfiguration.cs in CalcControls
        /// </summary>
        /// <param name="arr">The byte array.</param>
        /// <returns></returns>
        public static Int64 PBCD2Int(byte[] arr, int nSize)
        {
            // Each byte yields its high nibble and then its low nibble as decimal text, so {0x00,
            // 0x12, 0x34} gives "001234" and then 1234. A nibble above 9 produces two digits. An
            // empty array returns 0, and more than 19 digits can overflow Int64 and throw.
            string retVal = "";
            long id;
            byte c, u, l;

            for (int i = 0; i < arr.Length; i++)
            {
                c = arr[i];
                u = (byte)((c >> 4) & 0x0f);
                l = (byte)(c & 0x0f);
                retVal += u.ToString() + l.ToString();
            }
            if (retVal == "")
            {
                return 0;
            }
            id = Convert.ToInt64(retVal, 10);
            return id;
        }

        /// <summary>
        /// Converts a string into a padded byte array which when casted as a Unicode String
        /// will give the same string (after being trimmed of course). This routine does not
        /// include a null terminator for the string since the embedded structure char members
        /// are defined as bytes[] (see subclasses of CGwEgwGatewayOperation) and will not automatically
        /// add a null terminator.
        /// </summary>
        /// <param name="str">string to convert to bytes</param>
        /// <param name="padSize">size of the destination array in number of chars (not bytes)</param>
        /// <returns>padded byte array for import into structure field</returns>
        public static byte[] StringToUnicodeZBytes(string str, int padSize)
        {
            // The array is always padSize * 2 bytes of UTF-16LE, zero-filled after the text.
            // Longer input is cut to padSize - 1 characters, which leaves the last character slot
            // zero. Input of exactly padSize characters fills the array with no zero slot. Null
            // str throws.
            if (str.Length > padSize)
            {
                str = str.Substring(0, padSize - 1);
            }

            byte[] strAsBytes = new System.Text.UnicodeEncoding().GetBytes(str);
            byte[] result = new byte[padSize * 2];

            strAsBytes.CopyTo(result, 0);

            return result;
        }

        public static byte[] StringToUnicodeBytes(string str, int padSize)
        {
            return StringToUnicodeBytes(str, padSize, ' ');
        }

        /// <summary>
        /// Converts a string into a padded byte array which when casted as a Unicode String
        /// will give the same string (after being trimmed of the pad character). This routine does not
        /// include a null terminator for the string since the embedded structure char members
        /// are defined as bytes[] (see subclasses of CGwEgwGatewayOperation) and will not automatically
        /// add a null terminator.
        /// </summary>
        /// <param name="str">string to convert to bytes</param>
        /// <param name="padSize">size of the destination array in number of chars (not bytes)</param>
        /// <param name="padCharacter">character to use as the pad character when padding the destination array</param>
        /// <returns></returns>
        public static byte[] StringToUnicodeBytes(string str, int padSize, char padCharacter)
        {
            // Truncates or pads to exactly padSize characters, so the result is padSize * 2 bytes
            // of UTF-16LE with no byte-order mark. Example: "ab" with padSize 4 gives 8 bytes for
            // "ab  ".
            if (str.Length > padSize)
            {
                str = str.Substring(0, padSize);
            }
            else if (str.Length < padSize)
            {
                str = str.PadRight(padSize, padCharacter);
            }

            byte[] result = new System.Text.UnicodeEncoding().GetBytes(str);

            return result;
        }

        public static byte[] StringToAsciiBytes(string str, int padSize)
        {
            // Always padSize bytes, since ASCII maps each character to one byte. Characters above
            // 0x7F become '?'.
            if (str.Length > padSize)
            {
                str = str.Substring(0, padSize);
            }
            else if (str.Length < padSize)
            {
                str = str.PadRight(padSize, ' ');
            }

            byte[] result = new System.Text.ASCIIEncoding().GetBytes(str);

            return result;
        }

        /// <summary>
        /// Replaces a string within another string with an option to ignore the case.
        /// </summary>
        /// <param name="sql">String being searched</param>
        /// <param name="oldvalue">Text to be replaced</param>
        /// <param name="newvalue">Replacement text</param>
        /// <returns></returns>
        public static string ReplaceNoCase(string sql, string oldValue, string newValue)
        {
            // Matching compares culture-sensitive upper-case copies. The search goes on after the
            // inserted text, so newValue may contain oldValue; oldValue must not be empty.
            string sqlUpper = sql.ToUpper();
            oldValue = oldValue.ToUpper();

            int foundIndex;
            int oldValueLength = oldValue.Length;
            foundIndex = sqlUpper.IndexOf(oldValue);
            while (foundIndex != -1)
            {
                sql = sql.Substring(0, foundIndex) + newValue
                    + sql.Substring(foundIndex + oldValueLength);

                sqlUpper = sql.ToUpper();
                foundIndex = sqlUpper.IndexOf(oldValue, foundIndex + newValue.Length);
            }

            return sql;
        }

        public static string ArrayListToCSV(ArrayList al)
        {
            // Items are written with their ToString and without quoting. A null item gives an
            // empty field, and an item containing a comma reads back as extra fields.
            if (al == null || al.Count <= 0)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();

            foreach (object o in al)
            {
                sb.Append(o);
                sb.Append(",");
            }
            if (sb[sb.Length - 1] == ',')
            {
                sb = sb.Remove(sb.Length - 1, 1);
            }

            return sb.ToString();
        }
           
        public static string ListToCSV<T>(System.Collections.Generic.List<T> list)
        {
            // Same output rules as ArrayListToCSV.
            if (list == null || list.Count <= 0)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();

            foreach (T o in list)
            {
                sb.Append(o);
                sb.Append(",");
            }
            if (sb[sb.Length - 1] == ',')
            {
                sb = sb.Remove(sb.Length - 1, 1);
            }

            return sb.ToString();
        }
        public static int GetIntFromSBytes(sbyte[] sBytes)
        {
            // The bytes must be ASCII digit text that Convert.ToInt32 accepts, such as "  42".
            // Other text throws FormatException, values outside int throw OverflowException, and
            // null input throws.
            System.Text.ASCIIEncoding asciiEncode = new System.Text.ASCIIEncoding();
            byte[] aBytes = new byte[sBytes.Length];

            for (int i = 0; i < sBytes.Length; i++)
            {
                aBytes[i] = (byte)sBytes[i];
            }

            return System.Convert.ToInt32(asciiEncode.GetString(aBytes, 0, aBytes.Length));
        }



        public static string NewDriverData(string driverMessage)
        {
            return GetTaggedData(driverMessage, false);
        }

        /// <summary>
        /// This method was added to get the embedded MaskedAcctnum from a buffer in a manner analogous to NewDriverdata() which gets
        /// the driverdata.
        /// </summary>
        /// <param name="driverMessage"></param>
        /// <returns></returns>
        public static string NewMaskedCardDataData(string driverMessage)
        {
            return GetTaggedData(driverMessage, true);
        }

        public static string GetTaggedData(string data, bool isMaskedCardData) 
        {
            string startMarker = ConvertUtils.DriverDataStartMarker;
            string endMarker = ConvertUtils.DriverDataEndMarker;

            if (isMaskedCardData)
            {
                startMarker = ConvertUtils.MaskedCardStartMarker;
                endMarker = ConvertUtils.MaskedCardEndMarker;
            }

            // Returns the text between the first start marker and the next end marker after it, or
            // null when either marker is missing. Adjacent markers give an empty string. Null data
            // throws.
            int start = data.IndexOf(startMarker);
            if (start != -1)
            {
                string sub1 = data.Substring(start + startMarker.Length);
                int end = sub1.IndexOf(endMarker);
                if (end != -1)
                {
                    return sub1.Substring(0, end);
                }
            }

            return null;
        }

        public static void AppendDriverData(ref byte[] driverMessage, string driverData)
        {
            AppendData(ref driverMessage, driverData, false);      
        }

        public static void AppendMaskedAcctNum(ref byte[] driverMessage, string maskedAcct)
        {
            AppendData(ref driverMessage, maskedAcct, true);
        }

        public static void AppendData(ref byte[] driverMessage, string accountAlias, bool isMaskedCardData)
        {
            string startMarker = ConvertUtils.DriverDataStartMarker;
            string endMarker = ConvertUtils.DriverDataEndMarker;

            if (isMaskedCardData)
            {
                startMarker = ConvertUtils.MaskedCardStartMarker;
                endMarker = ConvertUtils.MaskedCardEndMarker;
            }


            // A null or empty value leaves driverMessage unchanged, even when driverMessage is
            // null.
            if (string.IsNullOrEmpty(accountAlias))
                return;

            ASCIIEncoding encoding = new ASCIIEncoding();

            string originalAsString = "";
            // The existing message is decoded and re-encoded as ASCII, so any byte above 0x7F in
            // it comes back as '?'.
            if (driverMessage != null)
                originalAsString = encoding.GetString(driverMessage, 0, driverMessage.Length);

            // The value is not escaped, so a value containing the end marker is cut short when
            // GetTaggedData reads it back.
            string newAsString = originalAsString + startMarker + accountAlias + endMarker;

            driverMessage = encoding.GetBytes(newAsString);
        }
    }
}
