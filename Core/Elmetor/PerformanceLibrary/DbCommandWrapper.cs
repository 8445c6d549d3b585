/*
 * Wraps a provider command so that its executions are timed with DateTime.Now and reported to
 * SqlPerfStats under the command text. ExecuteNonQuery and ExecuteScalar report every completed
 * call. ExecuteReader reports only calls that took at least SqlPerfStats.MIN_SQL_DURATION_MS, and
 * it always returns the reader inside a DataReaderWrapper. The other members forward to the inner
 * command. The exception is Connection, which remembers a DbConnectionWrapper assigned to it and
 * hands the underlying connection to the inner command.
 */
using System;
using System.Data;

namespace Elmetor.PerformanceLibrary
{
    public class DbCommandWrapper : IDbCommand
    {
        /// <summary>
        /// Every member forwards to this command, and the constructor does not check it for null,
        /// so a null command fails on first use.
        /// </summary>
        private IDbCommand mCommand;
        /// <summary>
        /// Set only when a DbConnectionWrapper is assigned to Connection, so that the getter can
        /// return that wrapper instead of the raw connection.
        /// </summary>
        private DbConnectionWrapper mConnection;

        public DbCommandWrapper(IDbCommand cmd)
        {
            mCommand = cmd;
        }

        /// <summary>
        /// Returns the inner command; executions run on it directly are not timed or recorded.
        /// </summary>
        public IDbCommand DbCommand
        {
            get
            {
                return mCommand;
            }
        }
        #region IDbCommand Members

        public void Cancel()
        {
            mCommand.Cancel();
        }

        public string CommandText
        {
            get
            {
                return mCommand.CommandText;
            }
            set
            {
                mCommand.CommandText = value;
            }
        }

        public int CommandTimeout
        {
            get
            {
                return mCommand.CommandTimeout;
            }
            set
            {
                mCommand.CommandTimeout = value;
            }
        }

        public CommandType CommandType
        {
            get
            {
                return mCommand.CommandType;
            }
            set
            {
                mCommand.CommandType = value;
            }
        }

        public IDbConnection Connection
        {
            get
            {
                if (mConnection != null)
                    return mConnection;
                else
                    return mCommand.Connection;
            }
            set
            {
                // The wrapper is unwrapped so that the provider's command receives the underlying
                // connection, while this object keeps the wrapper for its getter.
                if ( value is DbConnectionWrapper)
                {
                    mConnection = value as DbConnectionWrapper;
                    mCommand.Connection = mConnection.DbConnection;
                }
                else
                {
                    mCommand.Connection = value;
                }
            }
        }

        public IDbDataParameter CreateParameter()
        {
            return mCommand.CreateParameter();
        }

        public int ExecuteNonQuery()
        {
            // If execution throws, AddSql is never reached, so failed calls are not recorded.
            DateTime startTime = DateTime.Now;
            int nRes = mCommand.ExecuteNonQuery();
            TimeSpan executionTime = DateTime.Now - startTime;
            // The cast drops fractional milliseconds, and the call is recorded whatever its
            // duration.
            SqlPerfStats.AddSql(mCommand.CommandText, (long)executionTime.TotalMilliseconds);
            return nRes;
        }

        public IDataReader ExecuteReader(CommandBehavior behavior)
        {
            DateTime startTime = DateTime.Now;
            IDataReader reader = mCommand.ExecuteReader(behavior);
            // For example, 4.9 ms becomes 4, which is below the 5 ms threshold; that call is not
            // recorded, but the reader is still wrapped, only without the extra false argument.
            long milliseconds = (long)(DateTime.Now - startTime).TotalMilliseconds;
            if (milliseconds >= SqlPerfStats.MIN_SQL_DURATION_MS)
            {
                SqlPerfStats.AddSql(mCommand.CommandText, milliseconds);
                // Force measure when get data from reader
                return new DataReaderWrapper(reader, mCommand.CommandText, false);
            }
            else
            {
                return new DataReaderWrapper(reader, mCommand.CommandText);
            }
        }

        public IDataReader ExecuteReader()
        {
            DateTime startTime = DateTime.Now;
            IDataReader reader = mCommand.ExecuteReader();
            // Same timing and threshold as the overload that takes a CommandBehavior.
            long milliseconds = (long)(DateTime.Now - startTime).TotalMilliseconds;
            if (milliseconds >= SqlPerfStats.MIN_SQL_DURATION_MS)
            {
                SqlPerfStats.AddSql(mCommand.CommandText, milliseconds);
                // Force measure when get data from reader
                return new DataReaderWrapper(reader, mCommand.CommandText, false);
            }
            else
            {
                return new DataReaderWrapper(reader, mCommand.CommandText);
            }
        }

        public object ExecuteScalar()
        {
            DateTime startTime = DateTime.Now;
            object objRes = mCommand.ExecuteScalar();
            TimeSpan executionTime = DateTime.Now - startTime;
            // Like ExecuteNonQuery, every completed call is recorded, including 0 ms ones.
            SqlPerfStats.AddSql(mCommand.CommandText, (long)executionTime.TotalMilliseconds);
            return objRes;
        }

        public IDataParameterCollection Parameters
        {
            get
            {
                return mCommand.Parameters;
            }
        }

        public void Prepare()
        {
            mCommand.Prepare();
        }

        public IDbTransaction Transaction
        {
            get
            {
                return mCommand.Transaction;
            }
            set
            {
                mCommand.Transaction = value;
            }
        }

        public UpdateRowSource UpdatedRowSource
        {
            get
            {
                return mCommand.UpdatedRowSource;
            }
            set
            {
                mCommand.UpdatedRowSource = value;
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Only the inner command is disposed; any connection, wrapped or not, is left to its
            // owner.
            mCommand.Dispose();
        }

        #endregion
    }
}
