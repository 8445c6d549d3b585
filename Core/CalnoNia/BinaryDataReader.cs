/*
 * Exposes a BinaryDataStore, which holds query rows in memory, through the IDataReader interface.
 * A cursor, mCurrentRow, starts before the first row. Read advances it, and every typed getter
 * passes it to the store as the row index, so Read must succeed before any value is read. The
 * reader is built either by running a command into a new store or by wrapping a given store.
 * Filter indexes the rows by an Int64 column on its first call, then returns a new reader over
 * only the rows holding a given value, built from the same row arrays.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace CalnoNia
{
    /// <summary>
    /// An implementation of IDataReader that stores database results in a series of
    /// serializable arrays for each row.
    /// </summary>
    public class BinaryDataReader : IDataReader
    {
        #region IDataReader and IDataRecord members

        /// <summary>
        /// Source of all row data; set by either constructor and set to null by Dispose.
        /// </summary>
        BinaryDataStore mDataStore;
        /// <summary>
        /// Cursor into the store; -1 means before the first row, so the first successful Read moves
        /// it to row 0.
        /// </summary>
        int mCurrentRow = -1;

        /// <summary>
        /// Filters this data store based on the given val in col. The val MUST be an Int64!
        /// </summary>
        /// <param name="col"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public BinaryDataReader Filter(int col, long val)
        {
            // The index is built only on the first call and reused by every later call, whatever
            // column those calls pass.
            if (mFilteredList == null)
            {
                mFilteredList = new Dictionary<long, object>();
                
                // Rewinds the cursor so the scan below visits every row from row 0; when the scan
                // ends the cursor stays on the last row.
                mCurrentRow = -1;
                while (Read())
                {
                    // Values are read through GetInt64, so a null cell is indexed under 0 and any
                    // other value goes through Convert.ToInt64.
                    Int64 thisval = this.GetInt64(col);
                    // A value seen once maps to a plain int row index, so no list is made for a
                    // single match.
                    if (!mFilteredList.ContainsKey(thisval))
                        mFilteredList.Add(thisval, mCurrentRow);
                    else
                    {
                        // On a second hit the stored int is replaced by a list holding it, and
                        // every further hit just appends; for example, column values 5, 7, 5 give
                        // {5: [0, 2], 7: 1}.
                        if (mFilteredList[thisval] is int)
                        {
                            //point it to a list instead
                            int j = (int)mFilteredList[thisval];
                            mFilteredList[thisval] = new List<int>();
                            ((List<int>)(mFilteredList[thisval])).Add(j);
                        }
                        
                        ((List<int>)(mFilteredList[thisval])).Add(mCurrentRow);
                    }
                }
            }

            // The collected row arrays become the rows of the new store; a value with no match
            // leaves this empty, giving a reader with zero rows.
            List<object> resultList = new List<object>();

            if (mFilteredList.ContainsKey(val))
            {
                //is this a list or an index?
                if (mFilteredList[val] is int)
                {
                    int i2 = (int)mFilteredList[val];
                    // GetRow returns the stored row array itself, so the filtered reader shares
                    // row objects with this one.
                    resultList.Add(mDataStore.GetRow(i2));
                }
                else
                {
                    List<int> indexList = (List<int>)mFilteredList[val];
                    foreach (int i3 in indexList)
                    {
                        // Indexes were appended in scan order, so matching rows keep their
                        // original order.
                        resultList.Add(mDataStore.GetRow(i3));
                    }
                }
            }

            // The new store reuses this store's column names, so names and indexes mean the same
            // in the result; with the example above, Filter(col, 5) yields a reader over rows 0
            // and 2.
            return new BinaryDataReader(new BinaryDataStore(mDataStore.mColDesc, resultList));
        }

        /// <summary>
        /// Maps each filter column value to the row index (or list of row indexes) holding it
        /// </summary>
        Dictionary<long, object> mFilteredList = null;

        #region IDataReader members

        /// <summary>
        /// Creates a BinaryDataReader by executing the given cmd when creating this object
        /// </summary>
        /// <param name="cmd"></param>
        public BinaryDataReader(IDbCommand cmd, String[] colDesc)
		{
            // Runs the command at once, so all rows are in memory before the constructor returns.
            mDataStore = new BinaryDataStore(colDesc);
            mDataStore.Fill(cmd);
		}

        public BinaryDataReader(BinaryDataStore bds)
        {
            // Wraps the store as given, without copying; the cursor starts at -1.
            mDataStore = bds;
        }

        #region IDataReader members

        public void Close()
        {
            throw new NotImplementedException();
        }

        public int Depth
        {
            get { throw new NotImplementedException(); }
        }

        public DataTable GetSchemaTable()
        {
            throw new NotImplementedException();
        }

        public bool IsClosed
        {
            get { return false; }
        }

        public bool NextResult()
        {
            throw new NotImplementedException();
        }

        public bool Read()
        {
            // Advances only while a next row exists; with Rows = 2 the cursor goes from -1 to 0 to
            // 1, and the third call sees 1 + 1 >= 2 and returns false without moving.
            if (mCurrentRow + 1 >= mDataStore.Rows)
                return false;

            mCurrentRow++;
            return true;
        }

        public int RecordsAffected
        {
            get { throw new NotImplementedException(); }
        }

        public void Dispose()
        {
            // Drops the reference to the store, so any later Read or getter throws
            // NullReferenceException.
            mDataStore = null;
        }

        #endregion

        #region IDataRecord members

        public int FieldCount
        {
            // The count comes from the column names, not from any row, so it holds for a store
            // with no rows.
            get { return mDataStore.mColDesc.Length; }
        }

        public Boolean GetBoolean(int i)
        {
            // Each typed getter forwards the cursor row and the column index to the store method
            // of the same name, which applies its own null default and conversion.
            return mDataStore.GetBoolean(mCurrentRow, i);
        }

        public Byte GetByte(int i)
        {
            return mDataStore.GetByte(mCurrentRow, i);
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            throw new NotImplementedException();
        }

        public Byte[] GetBytes(int i)
        {
            // Returns the whole stored byte array, or null for a database null, unlike the
            // offset-based overload.
            return mDataStore.GetBytes(mCurrentRow, i);
        }

        public Char GetChar(int i)
        {
            return mDataStore.GetChar(mCurrentRow, i);
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            throw new NotImplementedException();
        }

        public IDataReader GetData(int i)
        {
            throw new NotImplementedException();
        }

        public string GetDataTypeName(int i)
        {
            throw new NotImplementedException();
        }

        public DateTime GetDateTime(int i)
        {
            return mDataStore.GetDateTime(mCurrentRow, i);
        }

        public Decimal GetDecimal(int i)
        {
            return mDataStore.GetDecimal(mCurrentRow, i);
        }

        public double GetDouble(int i)
        {
            throw new NotImplementedException();
        }

        public Type GetFieldType(int i)
        {
            throw new NotImplementedException();
        }

        public float GetFloat(int i)
        {
            throw new NotImplementedException();
        }

        public Guid GetGuid(int i)
        {
            throw new NotImplementedException();
        }

        public Int16 GetInt16(int i)
        {
            return mDataStore.GetInt16(mCurrentRow, i);
        }

        public Int32 GetInt32(int i)
        {
            return mDataStore.GetInt32(mCurrentRow, i);
        }

        public Int64 GetInt64(int i)
        {
            return mDataStore.GetInt64(mCurrentRow, i);
        }

        public String GetName(int i)
        {
            throw new NotImplementedException();
        }

        public int GetOrdinal(String name)
        {
            throw new NotImplementedException();
        }

        public String GetString(int i)
        {
            return mDataStore.GetString(mCurrentRow, i);
        }

        public Object GetValue(int i)
        {
            throw new NotImplementedException();
        }

        public int GetValues(object[] values)
        {
            throw new NotImplementedException();
        }

        public bool IsDBNull(int i)
        {
            // True when the stored cell is null, which is how Fill records a database null.
            return mDataStore.IsNull(mCurrentRow, i);
        }

        public object this[string name]
        {
            // The name is looked up in the store's column dictionary, and an unknown name throws
            // there.
            get { return mDataStore.GetObject(mCurrentRow, name); }
        }

        public object this[int i]
        {
            // Returns the raw stored object with no conversion, so a database null comes back as
            // null rather than DBNull.Value.
            get { return mDataStore.GetObject(mCurrentRow, i); }
        }

        public UInt16 GetUInt16(int i)
        {
            return mDataStore.GetUInt16(mCurrentRow, i);
        }

        public UInt32 GetUInt32(int i)
        {
            return mDataStore.GetUInt32(mCurrentRow, i);
        }
        #endregion

        #endregion

        #endregion
    }
}
