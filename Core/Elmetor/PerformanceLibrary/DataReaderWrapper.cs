/*
 * Wraps another IDataReader, passes every data call straight through, and times how long the
 * result takes to consume. The clock starts when the wrapper is built. The first Read that returns
 * false reports the elapsed milliseconds to SqlPerfStats under the command text, either counting
 * one more execution or only adding duration. Close and Dispose only forward, so a reader
 * abandoned before its last row records nothing.
 */
using System;
using System.Data;

namespace Elmetor.PerformanceLibrary
{
    public class DataReaderWrapper : IDataReader
    {
        private IDataReader mReader;
        private bool mAddCountToPerSql;
        private string mCommandText;
        /// <summary>
        /// Set at construction, so the measured time covers the whole consumption of the reader,
        /// including whatever work the caller does between rows, not just server time.
        /// </summary>
        private DateTime mStartReadTime;

        public string CommandText
        {
            get
            {
                return mCommandText;
            }
        }

        public DataReaderWrapper(IDataReader dataReader, string commandText)
        {
            mReader = dataReader;
            mCommandText = commandText;
            // Defaults to counting this read as one more execution of the statement.
            mAddCountToPerSql = true;
            mStartReadTime = DateTime.Now;
        }

        public DataReaderWrapper(IDataReader dataReader, string commandText, bool addCountToPerSql)
        {
            mReader = dataReader;
            mCommandText = commandText;
            // When false, Read later calls AddSqlNoIncCount instead of AddSql, so the duration is
            // recorded without adding to the statement count.
            mAddCountToPerSql = addCountToPerSql;
            mStartReadTime = DateTime.Now;
        }

        #region IDataReader Members

        public void Close()
        {
            mReader.Close();
        }

        public int Depth
        {
            get { return mReader.Depth; }
        }

        public DataTable GetSchemaTable()
        {
            return mReader.GetSchemaTable();
        }

        public bool IsClosed
        {
            get { return mReader.IsClosed; }
        }

        public bool NextResult()
        {
            return mReader.NextResult();
        }

        public bool Read()
        {
            // Timing is reported only when the inner reader runs out of rows. Any later Read that
            // also returns false reports again, measured from the same start time.
            bool readRes = mReader.Read();
            if(!readRes)
            {
                // The cast truncates: 4.9 ms becomes 4 and is not reported, while a read ending
                // 12.3 ms after construction is reported as 12.
                long execTimeMS = (long)(DateTime.Now - mStartReadTime).TotalMilliseconds;
                if (execTimeMS >= 5)
                {
                    if (mAddCountToPerSql)
                    {
                        SqlPerfStats.AddSql(mCommandText, execTimeMS);
                    }
                    else
                    {
                        SqlPerfStats.AddSqlNoIncCount(mCommandText, execTimeMS);
                    }
                }
            }
            return readRes;
        }

        public int RecordsAffected
        {
            get { return mReader.RecordsAffected; }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            mReader.Dispose();
        }

        #endregion

        #region IDataRecord Members

        public int FieldCount
        {
            get { return mReader.FieldCount; }
        }

        public bool GetBoolean(int i)
        {
            return mReader.GetBoolean(i);
        }

        public byte GetByte(int i)
        {
            return mReader.GetByte(i);
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            return mReader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
        }

        public char GetChar(int i)
        {
            return mReader.GetChar(i);
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            return mReader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
        }

        public IDataReader GetData(int i)
        {
            return mReader.GetData(i);
        }

        public string GetDataTypeName(int i)
        {
            return mReader.GetDataTypeName(i);
        }

        public DateTime GetDateTime(int i)
        {
            return mReader.GetDateTime(i);
        }

        public decimal GetDecimal(int i)
        {
            // Reads the value as an object and converts it, so a column stored as another numeric
            // type, such as a double 2.5, still yields 2.5m instead of failing a typed getter. A
            // DBNull value throws InvalidCastException.
            return Convert.ToDecimal(mReader.GetValue(i));
        }

        public double GetDouble(int i)
        {
            return mReader.GetDouble(i);
        }

        public Type GetFieldType(int i)
        {
            return mReader.GetFieldType(i);
        }

        public float GetFloat(int i)
        {
            return mReader.GetFloat(i);
        }

        public Guid GetGuid(int i)
        {
            return mReader.GetGuid(i);
        }

        public short GetInt16(int i)
        {
            return mReader.GetInt16(i);
        }

        public int GetInt32(int i)
        {
            return mReader.GetInt32(i);
        }

        public long GetInt64(int i)
        {
            return mReader.GetInt64(i);
        }

        public string GetName(int i)
        {
            return mReader.GetName(i);
        }

        public int GetOrdinal(string name)
        {
            return mReader.GetOrdinal(name);
        }

        public string GetString(int i)
        {
            return mReader.GetString(i);
        }

        public object GetValue(int i)
        {
            return mReader.GetValue(i);
        }

        public int GetValues(object[] values)
        {
            return mReader.GetValues(values);
        }

        public bool IsDBNull(int i)
        {
            return mReader.IsDBNull(i);
        }

        public object this[string name]
        {
            // IDataReader extends IDataRecord, so this cast always succeeds and simply reaches the
            // inner reader's indexer.
            get { return (mReader as IDataRecord)[name]; }
        }

        public object this[int i]
        {
            get { return (mReader as IDataRecord)[i]; }
        }

        #endregion
    }
}
