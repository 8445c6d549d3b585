/*
 * Holds a query result in memory as an array of rows. Each row is an object array whose slots
 * follow the order of the column names given to the constructor. A name-to-position dictionary,
 * built once in the constructor, lets each getter take either a column name or an index; the name
 * overloads resolve the index and delegate to the index overloads. Rows come either from Fill,
 * which runs a command and copies every column of every row, reading BLOB columns fully into byte
 * arrays, or from a ready list of row arrays. Database nulls are stored as null, the typed getters
 * turn them into default values, and other values go through Convert.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using RENRILIO.Data.Sql;

namespace CalnoNia
{
    /// <summary>
    /// A container of named and typed data items (a row in a database). Objects in mValues
    /// can be a byte[] or the underlying type (that additionally are de-interlaced, more 
    /// stongly typed if possible, etc)
    /// </summary>
    public class BinaryDataStore
    {
        /// <summary>
        /// Column description data, with positon of data in each row array indexed
        /// by relative column number (although columns are named as well as numbered,
        /// think 'flat' representation of a query result).
        /// </summary>
        internal String[] mColDesc;

        /// <summary>
        /// Data for read (first index is rows), data items within a row array are
        /// accessed by the associated index given in mColDesc
        /// </summary>
        internal Object[] mValues;

        /// <summary>
        /// Lookup of relateive (index) position of column by the column's name.
        /// </summary>
        Dictionary<string, int> mColNameIndexDict;

        /// <summary>
        /// Count of rows held; equals mValues.Length when rows exist and is 0 while mValues is
        /// null.
        /// </summary>
        int mRows;

        /// <summary>
        /// Responsible for storing query results (named and typed) which are readable
        /// primarily by column name. These are serializable and store arbitrary,
        /// denormalized data set.
        /// </summary>
        /// <param name="colDesc"></param>
        public BinaryDataStore(String[] colDesc)
        {
            // Column names are required, so a null or empty array is rejected before any state is
            // set.
            if (colDesc == null)
            {
                throw new ArgumentNullException("colDesc");
            }
            if (colDesc.Length == 0)
            {
                throw new ArgumentOutOfRangeException("colDesc");
            }

            // The array is kept, not copied, and defines both the field count and the slot order
            // in each row.
            mColDesc = colDesc;

            // As a speed optimization, store a lookup table of column names to relative position
            mColNameIndexDict = new Dictionary<string, int>(colDesc.Length);

            for (int i = 0; i < colDesc.Length; i++)
            {
                // Dictionary.Add throws ArgumentException on a duplicate name, so column names
                // must be unique.
                mColNameIndexDict.Add(colDesc[i], i);               
            }

            mRows = 0;
        }

        /// <summary>
        /// Responsible for storing query results (named and typed) which are readable
        /// primarily by column name. These are serializable and store arbitrary,
        /// denormalized data set.
        /// </summary>
        public BinaryDataStore(String[] colDesc, List<object> values)
            : this(colDesc)
        {
            // The list holds one object array per row, each laid out like colDesc; rows taken from
            // another store with GetRow have exactly that layout.
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            // An empty list leaves mValues null and Rows at 0, the same state as a Fill that reads
            // no rows.
            if (values.Count > 0)
            {
                mValues = values.ToArray();
                mRows = mValues.Length;
            }
        }

        /// <summary>
        /// Executes the given command and fills the self object with the data.
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns>The number of rows read in</returns>
        public int Fill(IDbCommand cmd)
        {
            // Reset mValues
            mValues = null;
            // Only the first cols columns of each reader row are copied; the count comes from
            // colDesc, not from the reader.
            int cols = mColDesc.Length;
            mRows = 0;
            ArrayList list = new ArrayList();
            Object[] values;

            // The data reader is disposed when the loop ends, so every value is copied out inside
            // it.
            using (IDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // A fresh array is made for each row, because each array is stored in the list
                    // as that row.
                    values = new Object[cols];
                    for (int i = 0; i < cols; i++)
                    {
                        // Database nulls become plain null, which the typed getters map to their
                        // default values.
                        if (reader.IsDBNull(i))
                        {
                            values[i] = null;
                        }
                        else
                        {
                            /// Check for special types that are hidden behind a dynamic fetch
                            /// by the data providers and are hidden from the reader
                            if (reader.GetFieldType(i) == typeof(Byte[]))
                            {
                                // BLOB
                                int length = (int)reader.GetBytes(i, 0, null, 0, 0);
                                // The first GetBytes call, with a null buffer, returned the field
                                // length; this array is then filled by one second call, so a
                                // 10-byte BLOB gives length 10 and fills offsets 0 to 9.
                                byte[] tmp = new byte[length];
                                reader.GetBytes(i, 0L, tmp, 0, length);
                                values[i] = tmp;
                            }
                            else
                            {
                                // Everything else, use default implementation
                                values[i] = reader[i];
                            }
                        }
                    }

                    list.Add(values);
                    mRows++;
                }
            }

            if (list.Count > 0)
            {
                // ToArray with typeof(Object[]) gives an array whose elements are the per-row
                // arrays; with no rows, mValues stays null.
                mValues = (Object[])list.ToArray(typeof(Object[]));
            }

            // Equals the number of rows read, which is also the new value of Rows.
            return mRows;
        }

        /// <summary>
        /// Executes the given query and fills the self object with the data.
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="query"></param>
        /// <returns>The number of rows read in</returns>
        public int Fill(DatabaseConnection conn, string query)
        {
            // The command made for the query is disposed once Fill has read all its rows.
            using (IDbCommand cmd = DbUtils.CreateCommandWithParam(conn, query))
            {
                return Fill(cmd);
            }
        }

        public int Fill(DatabaseConnection conn, IDbTransaction trans, string query)
        {
            // Same as the overload above, except that the transaction is also passed when the
            // command is created.
            using (IDbCommand cmd = DbUtils.CreateCommandWithParam(conn, trans, query))
            {
                return Fill(cmd);
            }
        }

        /// <summary>
        /// Returns the number of data rows (indexed by the physical row number in the query result
        /// [non-zero based]).
        /// </summary>
        public int Rows
        {
            get { return mRows; }
        }

        public bool IsNull(int row, string colName)
        {
            int col;
            // Name overloads resolve the column index through the dictionary built in the
            // constructor and delegate to the index overload; an unknown name throws a plain
            // Exception naming the column.
            if (!mColNameIndexDict.TryGetValue(colName, out col))
                throw new System.Exception("Unknown column: " + colName);
            return IsNull(row, col);
        }

        public bool IsNull(int row, int colIndex)
        {
            // Row is a zero-based index into mValues, and the cell is read from that row's object
            // array by column position.
            if (row < 0 || row > Rows) throw new System.IndexOutOfRangeException("GetInt32 for " + colIndex);
            Object[] list = mValues[row] as Object[];
            Object value = list[colIndex];
            // Null is the only marker of a database null in stored rows.
            return (value == null);
        }

        public Int32 GetInt32(int row, string colName)
        {
            int col;
            if (!mColNameIndexDict.TryGetValue(colName, out col))
                throw new System.Exception("Unknown column: " + colName);
            return GetInt32(row, col);
        }
        public Int32 GetInt32(int row, int colIndex)
        {
            if (row < 0 || row > Rows) throw new System.IndexOutOfRangeException("GetInt32 for " + colIndex);
            Object[] list = mValues[row] as Object[];
            Object value = list[colIndex];

            // A null cell reads as 0; any other value goes through Convert.ToInt32, which parses
            // strings and throws OverflowException out of range, e.g. for 3000000000 stored as a
            // long.
            if (value == null)
                return 0;
            else
                return Convert.ToInt32(value);
        }
        public UInt32 GetUInt32(int row, string colName)
        {
            int col;
            if (!mColNameIndexDict.TryGetValue(colName, out col))
                throw new System.Exception("Unknown column: " + colName);
            return GetUInt32(row, col);
        }
        public UInt32 GetUInt32(int row, int colIndex)
        {
            if (row < 0 || row > Rows) throw new System.IndexOutOfRangeException("GetUInt32 for " + colIndex);
            Object[] list = mValues[row] as Object[];
            Object value = list[colIndex];

            // Same null default; Convert.ToUInt32 throws OverflowException for negative values
            // such as -1.
            if (value == null)
                return 0;
            else
                return Convert.ToUInt32(value);
        }
        public Int16 GetInt16(int row, string colName)
        {
            int col;
            if (!mColNameIndexDict.TryGetValue(colName, out col))
                throw new System.Exception("Unknown column: " + colName);
            return GetInt16(row, col);
        }
        public Int16 GetInt16(int row, int colIndex)
        {
            if (row < 0 || row > Rows) throw new System.IndexOutOfRangeException("GetInt16 for " + colIndex);
            Object[] list = mValues[row] as Object[];
            Object value = list[colIndex];

            // Int16 holds -32768 to 32767, so a stored 40000 throws OverflowException.
            if (value == null)
                return 0;
            else
                return Convert.ToInt16(value);
        }
        public UInt16 GetUInt16(int row, string colName)
        {
            int col;
            if (!mColNameIndexDict.TryGetValue(colName, out col))
                throw new System.Exception("Unknown column: " + colName);
            return GetUInt16(row, col);
        }
        public UInt16 GetUInt16(int row, int colIndex)
        {
            if (row < 0 || row > Rows) throw new System.IndexOutOfRangeException("GetUInt16 for " + colIndex);
            Object[] list = mValues[row] as Object[];
            Object value = list[colIndex];

            // UInt16 holds 0 to 65535, so both negative values and 65536 throw OverflowException.
            if (value == null)
                return 0;
            else
                return Convert.ToUInt16(value);
        }
        public Int64 GetInt64(int row, string colName)
        {
            int col;
            if (!mColNameIndexDict.TryGetValue(colName, out col))
                throw new System.Exception("Unknown column: " + colName);
            return GetInt64(row, col);
        }
        public Int64 GetInt64(int row, int colIndex)
        {
            if (row < 0 || row > Rows) throw new System.IndexOutOfRangeException("GetInt64 for " + colIndex);
            Object[] list = mValues[row] as Object[];
            Object value = list[colIndex];

            // Filter on the reader indexes rows through this method, so there a null cell counts
            // as the value 0.
            if (value == null)
                return 0;
            else
                return Convert.ToInt64(value);
        }
        public Byte GetByte(int row, string colName)
        {
            int col;
            if (!mColNameIndexDict.TryGetValue(colName, out col))
                throw new System.Exception("Unknown column: " + colName);
            return GetByte(row, col);
        }
        public Byte GetByte(int row, int colIndex)
        {
            if (row < 0 || row > Rows) throw new System.IndexOutOfRangeException("GetByte for " + colIndex);
            Object[] list = mValues[row] as Object[];
            Object value = list[colIndex];

            // Byte holds 0 to 255, so a stored 256 throws OverflowException.
            if (value == null)
                return 0;
            else
                return Convert.ToByte(value);
        }
        public Byte[] GetBytes(int row, string colName)
        {
            int col;
            if (!mColNameIndexDict.TryGetValue(colName, out col))
                throw new System.Exception("Unknown column: " + colName);
            return GetBytes(row, col);
        }
        public Byte[] GetBytes(int row, int colIndex)
        {
            if (row < 0 || row > Rows) throw new System.IndexOutOfRangeException("GetBytes for " + colIndex);
            Object[] list = mValues[row] as Object[];
            Object value = list[colIndex];

            // Returns the stored array itself, as Fill built it for BLOB columns; a cell of any
            // other type throws InvalidCastException at this cast.
            if (value == null)
                return null;
            else
                return (Byte[])value;
        }
        public Char GetChar(int row, string colName)
        {
            int col;
            if (!mColNameIndexDict.TryGetValue(colName, out col))
                throw new System.Exception("Unknown column: " + colName);
            return GetChar(row, col);
        }

        public Char GetChar(int row, int colIndex)
        {
            if (row < 0 || row > Rows) throw new System.IndexOutOfRangeException("GetChar for " + colIndex);
            Object[] list = mValues[row] as Object[];
            Object value = list[colIndex];

            // A null cell reads as a space character rather than the default char.
            if (value == null)
                return ' ';
            else
                return Convert.ToChar(value);
        }

        public Boolean GetBoolean(int row, string colName)
        {
            int col;
            if (!mColNameIndexDict.TryGetValue(colName, out col))
                throw new System.Exception("Unknown column: " + colName);
            return GetBoolean(row, col);
        }

        public Boolean GetBoolean(int row, int colIndex)
        {
            if (row < 0 || row > Rows) throw new System.IndexOutOfRangeException("GetBoolean for " + colIndex);
            Object[] list = mValues[row] as Object[];
            Object value = list[colIndex];

            // Null reads as false; Convert.ToBoolean treats any non-zero number as true and also
            // accepts the strings "True" and "False".
            if (value == null)
                return false;
            else
                return Convert.ToBoolean(value);
        }
        public Decimal GetDecimal(int row, string colName)
        {
            int col;
            if (!mColNameIndexDict.TryGetValue(colName, out col))
                throw new System.Exception("Unknown column: " + colName);
            return GetDecimal(row, col);
        }
        public Decimal GetDecimal(int row, int colIndex)
        {
            if (row < 0 || row > Rows) throw new System.IndexOutOfRangeException("GetDecimal for " + colIndex);
            Object[] list = mValues[row] as Object[];
            Object value = list[colIndex];

            // Null reads as zero.
            if (value == null)
                return new Decimal(0);
            else
                return Convert.ToDecimal(value);
        }
        public DateTime GetDateTime(int row, string colName)
        {
            int col;
            if (!mColNameIndexDict.TryGetValue(colName, out col))
                throw new System.Exception("Unknown column: " + colName);
            return GetDateTime(row, col);
        }
        public DateTime GetDateTime(int row, int colIndex)
        {
            if (row < 0 || row > Rows) throw new System.IndexOutOfRangeException("GetDateTime for " + colIndex);
            Object[] list = mValues[row] as Object[];
            Object value = list[colIndex];

            // Null reads as DateTime.MinValue.
            if (value == null)
                return DateTime.MinValue;
            else
                return Convert.ToDateTime(value);
        }
        public String GetString(int row, string colName)
        {
            int col;
            if (!mColNameIndexDict.TryGetValue(colName, out col))
                throw new System.Exception("Unknown column: " + colName);
            return GetString(row, col);
        }
        public String GetString(int row, int colIndex)
        {
            if (row < 0 || row > Rows) throw new System.IndexOutOfRangeException("GetString for " + colIndex);
            Object[] list = mValues[row] as Object[];
            Object value = list[colIndex];

            // Unlike the numeric getters, null stays null here; any other value becomes its string
            // form through Convert.ToString.
            if (value == null)
                return null;
            else
                return Convert.ToString(value);
        }

        public Object[] GetRow(int row)
        {
            if (row < 0 || row > Rows) throw new System.IndexOutOfRangeException("GetRow for row " + row);
            // Returns the row's own array, not a copy, so changes made through it are seen by
            // every store or reader sharing that row.
            Object[] list = mValues[row] as Object[];
            return list;
        }

        public Object GetObject(int row, string colName)
        {
            int col;
            if (!mColNameIndexDict.TryGetValue(colName, out col))
                throw new System.Exception("Unknown column: " + colName);
            return GetObject(row, col);
        }
        public Object GetObject(int row, int colIndex)
        {
            if (row < 0 || row > Rows) throw new System.IndexOutOfRangeException("GetObject for " + colIndex);
            Object[] list = mValues[row] as Object[];
            // Raw stored value, unconverted, as placed by Fill or by the list constructor.
            return list[colIndex];
        }        
    }
}
