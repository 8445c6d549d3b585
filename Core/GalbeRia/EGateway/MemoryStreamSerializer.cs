/*
 * Writes and reads primitives, strings, byte arrays and dates on any Stream in a fixed
 * little-endian binary layout, with one static Serialize/Deserialize overload pair per type. The
 * stream carries no type tags, so a reader must call the matching overloads in exactly the order
 * the writer used. Strings and counted byte arrays are prefixed with a 4-byte length written by
 * the int overload. A DateTime is seven such ints in a row. Failures are rethrown as
 * SerializerException or DeserializerException, which record the operation, the kind of data and
 * the stream position at the moment of the throw.
 */
using System;
using System.IO;
using System.Text;


namespace GalbeRia.EGateway {
    public class MemoryStreamSerializer {
        /// <summary>
        /// Base of both exception kinds. It carries the operation, the data kind, the position and
        /// an optional description, and ToString joins them into one message.
        /// </summary>
        public class SerializerBaseException : System.Exception {

            /// <summary>
            /// EDT_ENCRYPTION, EDT_DECRYPTION and EDT_MEMORY take the implicit values 14, 15 and
            /// 16.
            /// </summary>
            public enum ESerExceptionDataType {
                EDT_INVALID_ARRAY_SIZE=0, EDT_BYTE=1, EDT_SBYTE=2, EDT_INT16=3, EDT_INT32=4, EDT_INT64=5, EDT_UINT16=6, EDT_UINT32=7, EDT_UINT64=8, EDT_STRING=9, EDT_BOOL=10, EDT_BYTEARR=11, EDT_DATE=12, EDT_INVALID_FRAME_PROTOCOL=13, EDT_ENCRYPTION, EDT_DECRYPTION, EDT_MEMORY
            }

            /// <summary>
            /// EOP_DESERIALIZEANDCHECK is used only by DeserializeAndCheck, which throws the base
            /// class directly.
            /// </summary>
            public enum ESerExceptionOperation {
                EOP_SERIALIZE=0, EOP_DESERIALIZE=1, EOP_DESERIALIZEANDCHECK=2
            }

            public ESerExceptionOperation mOperation;
            public ESerExceptionDataType mDataType;
            public int mStreamPosition;
            public string mDescription;
            /// <summary>
            /// As a field initializer, this runs each time an exception object is built, before
            /// either constructor body, so it captures whatever Win32Class.GetLastError returns at
            /// throw time.
            /// </summary>
            public int mSystemErrorCode = Win32Class.GetLastError();

            /// <summary>
            /// Private so that no exception can exist without an operation, a data kind and a
            /// position.
            /// </summary>
            private SerializerBaseException() {}

            public SerializerBaseException(ESerExceptionOperation eOp, ESerExceptionDataType eDt, int iPos) {
                mOperation = eOp;
                mDataType = eDt;
                mStreamPosition = iPos;
                // A null description makes ToString omit the " Detailed Description:" suffix.
                mDescription = null;
            }

            public SerializerBaseException(ESerExceptionOperation eOp, ESerExceptionDataType eDt, int iPos, string sDesc) {
                mOperation = eOp;
                mDataType = eDt;
                mStreamPosition = iPos;
                mDescription = sDesc;
            }

            /// <summary>
            /// Only EOP_SERIALIZE prints "Serializing"; both deserialize operations print
            /// "Deserializing". Example: with error code 0, EOP_DESERIALIZE, EDT_INT32, position 4
            /// and no description, the result is "System ErrorCode# 0 Occured While Deserializing
            /// EDT_INT32 At StreamPosition: 4.".
            /// </summary>
            public override string ToString() {
                return string.Format("System ErrorCode# {0} Occured While {1} {2} At StreamPosition: {3}.{4}",
                                     mSystemErrorCode,
                                     (mOperation == ESerExceptionOperation.EOP_SERIALIZE) ? "Serializing" : "Deserializing",
                                     mDataType.ToString(),
                                     mStreamPosition,
                                     ((mDescription != null)
                                         ? (" Detailed Description: " + mDescription)
                                         : ""));
            }
        }

        /// <summary>
        /// Fixes the operation to EOP_SERIALIZE. Every Serialize overload throws this type.
        /// </summary>
        public class SerializerException : SerializerBaseException {

            public SerializerException(ESerExceptionDataType eDt, int iPos) : base(ESerExceptionOperation.EOP_SERIALIZE, eDt, iPos) {
            }

            public SerializerException(ESerExceptionDataType eDt, int iPos, string sDesc) : base(ESerExceptionOperation.EOP_SERIALIZE, eDt, iPos, sDesc) {
            }
        }

        /// <summary>
        /// Fixes the operation to EOP_DESERIALIZE. The Deserialize overloads throw this type.
        /// </summary>
        public class DeserializerException : SerializerBaseException {

            public DeserializerException(ESerExceptionDataType eDt, int iPos) : base(ESerExceptionOperation.EOP_DESERIALIZE, eDt, iPos) {
            }

            public DeserializerException(ESerExceptionDataType eDt, int iPos, string sDesc) : base(ESerExceptionOperation.EOP_DESERIALIZE, eDt, iPos, sDesc) {
            }
        }

        /// <summary>
        /// Reads one byte and requires it to equal bByteToCheck. The byte reader returns 0 at end
        /// of stream instead of throwing, so an expected 0 also passes on an exhausted stream.
        /// </summary>
        public static void DeserializeAndCheck(Stream s, byte bByteToCheck) {
            byte b;
            MemoryStreamSerializer.Deserialize(s, out b);

            if (bByteToCheck != b) {
                // The position reported is the one after the byte was consumed. The {0,02:X}
                // format is hex with width 2, padded with spaces: expecting 0x7E and reading 0x05
                // gives "Expecting 7E, Got  5.".
                throw new SerializerBaseException(SerializerBaseException.ESerExceptionOperation.EOP_DESERIALIZEANDCHECK,
                                                  SerializerBaseException.ESerExceptionDataType.EDT_BYTE,
                                                  (int)s.Position,
                                                  string.Format("Expecting {0,02:X}, Got {1,02:X}.", bByteToCheck, b));
            }
        }

        // byte
        public static void Serialize(Stream s, byte b) {
            byte[] bData = new Byte[]{b};
            try {
                s.Write(bData, 0, bData.Length);
            } catch(System.Exception ee) {
                // The check compares the exact type, so only an OutOfMemoryException itself maps
                // to EDT_MEMORY. Any other write failure is reported with this overload's own data
                // kind. The caught exception is not attached as an inner exception.
                if (ee.GetType() == typeof(System.OutOfMemoryException)) {
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_MEMORY,
                        (int)s.Position
                        );
                } else {
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_BYTE,
                        (int)s.Position
                        );
                }
                
            }
        }

        public static void Deserialize(Stream s, out byte b) {
            byte[] bData = new Byte[1];
            b = 0;
            try {
                // A short read, such as at end of stream, leaves b at 0 without throwing. Only an
                // exception raised by Read becomes a DeserializerException.
                if (s.Read(bData, 0, bData.Length) == bData.Length)
                        b = bData[0];
            }
            catch(System.Exception) {
                throw new MemoryStreamSerializer.DeserializerException(
                    MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_BYTE,
                    (int)s.Position
                    );
            }
        }

        // sbyte
        public static void Serialize(Stream s, sbyte b) {
            // The cast keeps the bit pattern, so -1 is written as 0xFF.
            byte[] bData = new byte[]{(byte)b};
            try {
                s.Write(bData, 0, bData.Length);
            } catch(System.Exception ee) {
                if (ee.GetType() == typeof(System.OutOfMemoryException)) {
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_MEMORY,
                        (int)s.Position
                        );
                } else {
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_SBYTE,
                        (int)s.Position
                        );
                }
                
            }
        }

        public static void Deserialize(Stream s, out sbyte b) {
            byte[] bData = new byte[1];
            b = 0;
            try {
                if (s.Read(bData, 0, bData.Length) == bData.Length)
                        b = (sbyte)bData[0];
            }
            catch(System.Exception) {
                throw new MemoryStreamSerializer.DeserializerException(
                    MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_SBYTE,
                    (int)s.Position
                    );
            }
        }

        // bool
        public static void Serialize(Stream s, bool bo) {
            // True is written as 1 and false as 0 through the byte overload, so write failures are
            // reported as EDT_BYTE.
            byte b = bo?(byte)1:(byte)0;
            Serialize(s, b);
        }

        public static void Deserialize(Stream s, out bool bo) {
            bo = false;
            byte b;
            Deserialize(s, out b);
            // Any nonzero byte reads as true, for example 0x02. Because the byte reader returns 0
            // at end of stream, end of stream reads as false.
            bo = !(b==0);
        }


        // string
        public static void Serialize(Stream s, string str) {
            try {
                // UnicodeEncoding produces UTF-16 little-endian bytes with no byte-order mark. A
                // null string makes GetBytes throw ArgumentNullException, which reaches the
                // EDT_STRING throw below.
                byte[] bData = new  UnicodeEncoding().GetBytes(str);
                if (bData != null) {
                    int iLength = bData.Length;

                    // first serialize length of string (number of bytes)
                    Serialize(s, iLength);
                    s.Write(bData, 0, bData.Length);
                    // Returning here skips the EDT_STRING throw below. That throw is reached only
                    // when a non-memory exception was caught.
                    return;
                }
            } catch(System.Exception ee) {
                if (ee.GetType() == typeof(System.OutOfMemoryException)) {
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_MEMORY,
                        (int)s.Position
                        );
                }
            }
            throw new MemoryStreamSerializer.SerializerException(
                MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_STRING,
                (int)s.Position
                );
        }

        public static void Deserialize(Stream s, out string str) {
            str = null;
            int iLength = 0;

            // first Deserialize length of string (number of bytes)
            Deserialize(s, out iLength);

            Byte[] bData = new Byte[iLength];
            if (bData != null) {
                // A single Read must return every byte; a shorter read throws EDT_STRING. A length
                // of 0 yields an empty string.
                if (s.Read(bData, 0, bData.Length) == bData.Length)
                    str = (new  UnicodeEncoding()).GetString(bData, 0, bData.Length);
                else
                    throw new MemoryStreamSerializer.DeserializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_STRING,
                        (int)s.Position
                        );
            }
        }

        // short int
        public static void Serialize(Stream s, short i) {
            byte[] bData = new Byte[2];
            // The low byte goes first. 0x1234 is written as 34 12, and -2 (0xFFFE) as FE FF.
            bData[0] = (byte)(i & 0xFF);
            bData[1] = (byte)((i & 0xFF00) >> 8 );
            try {
                s.Write(bData, 0, bData.Length);
            } catch(System.Exception ee) {
                if (ee.GetType() == typeof(System.OutOfMemoryException)) {
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_MEMORY,
                        (int)s.Position
                        );
                } else {
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_INT16,
                        (int)s.Position
                        );
                }
                
            }
        }

        // int
        public static void Serialize(Stream s, int i) {
            byte[] bData = new Byte[4];
            bData[0] = (byte)(i & 0xFF);
            bData[1] = (byte)((i & 0xFF00) >> 8 );
            bData[2] = (byte)((i & 0xFF0000) >> 16 );
            // 0xff000000 is a uint literal, so the AND is done in long with i sign-extended, and
            // the top byte is still correct. 258 is written as 02 01 00 00, and -1 as FF FF FF FF.
            bData[3] = (byte)((i & 0xff000000) >> 24 );
            try {
                s.Write(bData, 0, bData.Length);
            } catch(System.Exception ee) {
                if (ee.GetType() == typeof(System.OutOfMemoryException)) {
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_MEMORY,
                        (int)s.Position
                        );
                } else {
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_INT32,
                        (int)s.Position
                        );
                }
                
            }
        }

        // long
        public static void Serialize(Stream s, long i) {
            byte[] bData = new Byte[8];
            // Shifting a long is arithmetic and the byte cast keeps the low 8 bits, so no masks
            // are needed.
            bData[0] = (byte)(i );
            bData[1] = (byte)(i >> 8 );
            bData[2] = (byte)(i >> 16 );
            bData[3] = (byte)(i >> 24 );
            bData[4] = (byte)(i >> 32 );
            bData[5] = (byte)(i >> 40 );
            bData[6] = (byte)(i >> 48 );
            bData[7] = (byte)(i >> 56 );
            try {
                s.Write(bData, 0, bData.Length);
            } catch(System.Exception ee) {
                if (ee.GetType() == typeof(System.OutOfMemoryException)) {
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_MEMORY,
                        (int)s.Position
                        );
                } else {
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_INT64,
                        (int)s.Position
                        );
                }
                
            }
        }


        // unsighed short int
        public static void Serialize(Stream s, ushort i) {
            byte[] bData = new Byte[2];
            // Same little-endian order as the short overload, so a short and a ushort with the
            // same bits produce identical bytes.
            bData[0] = (byte)(i & 0xFF);
            bData[1] = (byte)((i & 0xFF00) >> 8 );
            try {
                s.Write(bData, 0, bData.Length);
            } catch(System.Exception ee) {
                if (ee.GetType() == typeof(System.OutOfMemoryException)) {
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_MEMORY,
                        (int)s.Position
                        );
                } else {
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_UINT16,
                        (int)s.Position
                        );
                }
                
            }
        }

        // unsigned int
        public static void Serialize(Stream s, uint i) {
            byte[] bData = new Byte[4];
            bData[0] = (byte)(i & 0xFF);
            bData[1] = (byte)((i & 0xFF00) >> 8 );
            bData[2] = (byte)((i & 0xFF0000) >> 16 );
            bData[3] = (byte)((i & 0xff000000) >> 24 );
            try {
                s.Write(bData, 0, bData.Length);
            } catch(System.Exception ee) {
                if (ee.GetType() == typeof(System.OutOfMemoryException)) {
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_MEMORY,
                        (int)s.Position
                        );
                } else {
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_UINT32,
                        (int)s.Position
                        );
                }
                
            }
        }

        // unsigned long
        public static void Serialize(Stream s, ulong i) {
            byte[] bData = new Byte[8];
            // Eight bytes, lowest first, matching the long overload's layout.
            bData[0] = (byte)(i & 0xFF);
            bData[1] = (byte)((i & 0xFF00) >> 8 );
            bData[2] = (byte)((i & 0xFF0000) >> 16 );
            bData[3] = (byte)((i & 0xff000000) >> 24 );
            bData[4] = (byte)((i & 0xff00000000) >> 32 );
            bData[5] = (byte)((i & 0xff0000000000) >> 40 );
            bData[6] = (byte)((i & 0xff000000000000) >> 48 );
            bData[7] = (byte)((i & 0xff00000000000000) >> 56 );
            try {
                s.Write(bData, 0, bData.Length);
            } catch(System.Exception ee) {
                if (ee.GetType() == typeof(System.OutOfMemoryException)) {
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_MEMORY,
                        (int)s.Position
                        );
                } else {
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_UINT64,
                        (int)s.Position
                        );
                }
                
            }
        }

        public static void Deserialize(Stream s, out Int16 i) {
            byte[] bData = new Byte[2];
            i = 0;
            try {
                if (s.Read(bData, 0, bData.Length) == bData.Length) {
                    // bData[1] << 8 is an int, and the Int16 cast wraps it. For FE FF: 0xFF00
                    // casts to -256, then adding 0xFE gives -2.
                    i = (Int16)(bData[1] << 8);
                    i = (Int16)(i + bData[0]); 
                    return;
                }
            } catch(System.Exception) {
            }
            // Unlike the byte overloads, a short read throws here. Exceptions from Read are
            // swallowed above and end in this same throw.
            throw new MemoryStreamSerializer.DeserializerException(
                MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_INT16,
                (int)s.Position
                );
        }

        public static void Deserialize(Stream s, out int i) {
            byte[] bData = new Byte[4];
            i = 0;
            try {
                if (s.Read(bData, 0, bData.Length) == bData.Length) {
                    i = (int)bData[0];
                    i = i | ((int)bData[1] << 8);
                    i = i | ((int)bData[2] << 16);
                    // A high byte of 0x80 or more sets the sign bit, so FF FF FF FF reads as -1
                    // and 02 01 00 00 as 258.
                    i = i | ((int)bData[3] << 24);
                    return;
                }
            } catch(System.Exception) {
            }
            throw new MemoryStreamSerializer.DeserializerException(
                MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_INT32,
                (int)s.Position
                );
        }

        public static void Deserialize(Stream s, out long i) {
            byte[] bData = new Byte[8];
            i = 0;
            try {
                if (s.Read(bData, 0, bData.Length) == bData.Length) {
                    i = (long)bData[0];
                    // Each byte is widened to long before shifting. An int shift count is masked
                    // to 5 bits, so without the cast, shifts of 32 and above would wrap.
                    i = i | ((long)bData[1] << 8);
                    i = i | ((long)bData[2] << 16);
                    i = i | ((long)bData[3] << 24);
                    i = i | ((long)bData[4] << 32);
                    i = i | ((long)bData[5] << 40);
                    i = i | ((long)bData[6] << 48);
                    i = i | ((long)bData[7] << 56);
                    return;
                }
            } catch(System.Exception) {
            }
            throw new MemoryStreamSerializer.DeserializerException(
                MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_INT64,
                (int)s.Position
                );
        }

        public static void Deserialize(Stream s, out UInt16 i) {
            byte[] bData = new Byte[2];
            i = 0;
            try {
                if (s.Read(bData, 0, bData.Length) == bData.Length) {
                    i = bData[0];
                    // The shift yields an int, so it is cast back to UInt16 before and after the
                    // OR.
                    i = (UInt16)(i | (UInt16)(bData[1] << 8)); 
                    return;
                }
            } catch(System.Exception) {
            }
            throw new MemoryStreamSerializer.DeserializerException(
                MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_UINT16,
                (int)s.Position
                );
        }

        public static void Deserialize(Stream s, out uint i) {
            byte[] bData = new Byte[4];
            i = 0;
            try {
                if (s.Read(bData, 0, bData.Length) == bData.Length) {
                    i = (UInt32)bData[0];
                    // Widened to UInt32 first so the top byte lands in bits 24–31 without a signed
                    // intermediate.
                    i = i | ((UInt32)bData[1] << 8);
                    i = i | ((UInt32)bData[2] << 16);
                    i = i | ((UInt32)bData[3] << 24);
                    return;
                }
            } catch(System.Exception) {
            }
            throw new MemoryStreamSerializer.DeserializerException(
                MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_UINT32,
                (int)s.Position
                );
        }

        public static void Deserialize(Stream s, out ulong i) {
            byte[] bData = new Byte[8];
            i = 0;
            try {
                if (s.Read(bData, 0, bData.Length) == bData.Length) {
                    i = (UInt64)bData[0];
                    // Widened to UInt64 before shifting for the same reason as the long reader:
                    // the high shifts need a 64-bit operand.
                    i = i | ((UInt64)bData[1] << 8);
                    i = i | ((UInt64)bData[2] << 16);
                    i = i | ((UInt64)bData[3] << 24);
                    i = i | ((UInt64)bData[4] << 32);
                    i = i | ((UInt64)bData[5] << 40);
                    i = i | ((UInt64)bData[6] << 48);
                    i = i | ((UInt64)bData[7] << 56);
                    return;
                }
            } catch(System.Exception) {
            }
            throw new MemoryStreamSerializer.DeserializerException(
                MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_UINT64,
                (int)s.Position
                );
        }

        // byte array

        public static void Serialize(Stream s, byte[] a, int iOffset, int iLength) {
            // Writes iLength as an int prefix, then a[iOffset .. iOffset+iLength). With a length
            // of 0 or less, only the prefix is written. The prefix goes out before the body, so a
            // failed body write leaves a length with no data after it.
            try {
                Serialize(s, iLength);
                if (iLength > 0) {
                    s.Write(a, iOffset, iLength);
                }
            } catch(System.Exception ee) {
                if (ee.GetType() == typeof(System.OutOfMemoryException)) {
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_MEMORY,
                        (int)s.Position
                        );
                } else {
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_BYTEARR,
                        (int)s.Position
                        );
                }
                
            }
        }

        // length of array already known, so no need to send it to memory stream.
        public static void Serialize(Stream s, byte[] a, int iLength) {
            try {
                // No prefix is written, so the reader must call the fixed-length Deserialize with
                // this same length.
                s.Write(a, 0, iLength);
            } catch(System.Exception ee) {
                if (ee.GetType() == typeof(System.OutOfMemoryException)) {
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_MEMORY,
                        (int)s.Position
                        );
                } else {
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_BYTEARR,
                        (int)s.Position
                        );
                }
                
            }
        }

        /// <summary>
        /// Reads the prefix, then exactly that many bytes in one Read. The data always starts at
        /// index 0, so iOffset is always returned as 0.
        /// </summary>
        public static void Deserialize(Stream s, out byte[] a, out int iOffset, out int iLength) {
            a = null;
            iOffset = 0;
            iLength = 0;
            try {
                // deserialize length of byte array
                Deserialize(s, out iLength);

                // deserialize array
                a = new byte[iLength];
                // A zero length gives an empty array, and Read then returns 0, which counts as
                // success. A negative length makes the allocation throw, which is caught and
                // reported as EDT_BYTEARR.
                if (a != null) {
                    if (s.Read(a, 0, a.Length) == a.Length) return;
                }
            } catch(System.Exception){
            }
            throw new MemoryStreamSerializer.DeserializerException(
                MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_BYTEARR,
                (int)s.Position
                );
        }

        /// <summary>
        /// Pairs with the unprefixed writer. The caller supplies the length, and a single Read must
        /// fill the whole array or EDT_BYTEARR is thrown.
        /// </summary>
        public static void Deserialize(Stream s, out byte[] a, int iLength) {
            a = null;
            try {
                // deserialize array
                a = new byte[iLength];
                if (a != null) {
                    if (s.Read(a, 0, a.Length) == a.Length) return;
                }
            } catch(System.Exception){
            }
            throw new MemoryStreamSerializer.DeserializerException(
                MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_BYTEARR,
                (int)s.Position
                );
        }

        // DateTime
        public static void Serialize(Stream s, System.DateTime dt) {
            try {
                // Writes seven ints, 28 bytes in all. DateTime.Kind and ticks below one
                // millisecond are not written, so a round trip drops them.
                Serialize(s, dt.Year);
                Serialize(s, dt.Month);
                Serialize(s, dt.Day);
                Serialize(s, dt.Hour);
                Serialize(s, dt.Minute);
                Serialize(s, dt.Second);
                Serialize(s, dt.Millisecond);
            } catch(System.Exception ee) {
                if (ee.GetType() == typeof(System.OutOfMemoryException)) {
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_MEMORY,
                        (int)s.Position
                        );
                } else {
                    throw new MemoryStreamSerializer.SerializerException(
                        MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_DATE,
                        (int)s.Position
                        );
                }
                
            }
        }

        public static void Deserialize(Stream s, out System.DateTime dt) {
            // The preset value never reaches the caller on failure, because every failure path
            // throws.
            dt = System.DateTime.Now;
            try {
                int Year;
                Deserialize(s, out Year);

                int Month;
                Deserialize(s, out Month);

                int Day;
                Deserialize(s, out Day);

                int Hour;
                Deserialize(s, out Hour);

                int Minute;
                Deserialize(s, out Minute);

                int Second;
                Deserialize(s, out Second);

                int Millisecond;
                Deserialize(s, out Millisecond);

                // Components that do not form a valid date, such as a month of 13, make the
                // constructor throw ArgumentOutOfRangeException. This is caught and reported as
                // EDT_DATE. The result has Kind Unspecified.
                dt = new System.DateTime(Year, Month, Day, Hour, Minute, Second, Millisecond);
            } catch(System.Exception) {
                throw new MemoryStreamSerializer.DeserializerException(
                    MemoryStreamSerializer.SerializerBaseException.ESerExceptionDataType.EDT_DATE,
                    (int)s.Position
                    );
            }
        }
    }
}
