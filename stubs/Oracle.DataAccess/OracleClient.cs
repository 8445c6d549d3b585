// Stand-in for the Oracle client (Oracle.DataAccess.Client) with only the types and members that
// OraDbHelper calls. It hands the work on to MariaDB, run in its Oracle mode, through MySqlConnector:
// host, port, service name (the database), user and password are read out of the Oracle connection
// string, :name parameter markers become @name, and "DELETE <table> WHERE" becomes
// "DELETE FROM <table> WHERE", the one statement form MariaDB lacks; the key tables' Oracle DDL is
// adapted as Ddl below lists. Nothing else of the SQL is changed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Oracle.DataAccess.Client
{
    public enum OracleDbType
    {
        Byte,
        Char,
        Date,
        Decimal,
        Double,
        Int16,
        Int32,
        Int64,
        Raw,
        Single,
        TimeStamp,
        Varchar2,
    }

    public sealed class OracleConnection : DbConnection
    {
        internal readonly MySqlConnection Inner;
        private string mConnectionString;

        public OracleConnection(string connectionString)
        {
            Inner = new MySqlConnection();
            ConnectionString = connectionString;
        }

        private static string Part(string text, string pattern)
        {
            Match m = Regex.Match(text, pattern, RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value.Trim() : null;
        }

        public override string ConnectionString
        {
            get { return mConnectionString; }
            set
            {
                mConnectionString = value;
                MySqlConnectionStringBuilder b = new MySqlConnectionStringBuilder();
                b.Server = Part(value, @"\(HOST=([^)]*)\)") ?? "localhost";
                b.Port = uint.Parse(Part(value, @"\(PORT=(\d+)\)") ?? "1521");
                b.Database = Part(value, @"\(SERVICE_NAME=([^)]*)\)") ?? "";
                b.UserID = Part(value, @"USER ID=([^;]*)") ?? "";
                b.Password = Part(value, @"Password=([^;]*)") ?? "";
                // A command runs in the connection's open transaction, as on Oracle, whether or
                // not its Transaction is set.
                b.IgnoreCommandTransaction = true;
                Inner.ConnectionString = b.ConnectionString;
            }
        }

        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
        public override void Open() { Inner.Open(); }
        public override void Close() { Inner.Close(); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // This gives back MySqlConnector's transaction, where Oracle's client returns an
            // OracleTransaction.
            return Inner.BeginTransaction(isolationLevel);
        }

        public new OracleCommand CreateCommand()
        {
            return new OracleCommand { Connection = this };
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }

        public static void ClearPool(OracleConnection connection)
        {
            MySqlConnection.ClearPool(connection.Inner);
        }

        public static void ClearAllPools()
        {
            MySqlConnection.ClearAllPools();
        }
    }

    public sealed class OracleParameter : DbParameter
    {
        private DbType? mDbType;

        public OracleParameter() { }

        public OracleParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public override DbType DbType
        {
            get { return mDbType ?? DbType.Object; }
            set { mDbType = value; }
        }

        public override void ResetDbType() { mDbType = null; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override int Size { get; set; }

        /// <summary>
        /// The MariaDB parameter: named @name, and an Oracle DATE, which keeps the time of day,
        /// sent as a date and time.
        /// </summary>
        internal MySqlParameter ToMySql(int row)
        {
            object value = row >= 0 && Value is Array ? ((Array)Value).GetValue(row) : Value;
            MySqlParameter p = new MySqlParameter("@" + ParameterName.TrimStart(':', '@'), value ?? DBNull.Value);
            if (mDbType.HasValue && mDbType.Value != DbType.Object)
                p.DbType = mDbType.Value == DbType.Date ? DbType.DateTime : mDbType.Value;
            // Direction is passed on, but after the command runs no value is copied back into this
            // parameter, whereas Oracle's client sets an output parameter's Value.
            p.Direction = Direction;
            return p;
        }
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        private readonly List<OracleParameter> mItems = new List<OracleParameter>();

        public OracleParameter Add(string name, object value)
        {
            OracleParameter p = new OracleParameter(name, value);
            mItems.Add(p);
            return p;
        }

        private static readonly DbType[] DbTypes =
        {
            DbType.Byte, DbType.StringFixedLength, DbType.DateTime, DbType.Decimal, DbType.Double, DbType.Int16,
            DbType.Int32, DbType.Int64, DbType.Binary, DbType.Single, DbType.DateTime, DbType.String,
        };

        public OracleParameter Add(string name, OracleDbType type, object value, ParameterDirection direction)
        {
            OracleParameter p = new OracleParameter(name, value) { DbType = DbTypes[(int)type], Direction = direction };
            mItems.Add(p);
            return p;
        }

        public new OracleParameter this[string name]
        {
            get { return mItems[IndexOf(name)]; }
        }

        internal IEnumerable<OracleParameter> Items { get { return mItems; } }

        public override int Add(object value) { mItems.Add((OracleParameter)value); return mItems.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() { mItems.Clear(); }
        public override bool Contains(object value) { return mItems.Contains((OracleParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)mItems).CopyTo(array, index); }
        public override int Count { get { return mItems.Count; } }
        public override IEnumerator GetEnumerator() { return mItems.GetEnumerator(); }
        public override int IndexOf(object value) { return mItems.IndexOf((OracleParameter)value); }
        public override int IndexOf(string parameterName) { return mItems.FindIndex(p => p.ParameterName == parameterName); }
        public override void Insert(int index, object value) { mItems.Insert(index, (OracleParameter)value); }
        public override bool IsFixedSize { get { return false; } }
        public override bool IsReadOnly { get { return false; } }
        public override bool IsSynchronized { get { return false; } }
        public override void Remove(object value) { mItems.Remove((OracleParameter)value); }
        public override void RemoveAt(int index) { mItems.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { mItems.RemoveAt(IndexOf(parameterName)); }
        public override object SyncRoot { get { return mItems; } }
        protected override DbParameter GetParameter(int index) { return mItems[index]; }
        protected override DbParameter GetParameter(string parameterName) { return this[parameterName]; }
        protected override void SetParameter(int index, DbParameter value) { mItems[index] = (OracleParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { mItems[IndexOf(parameterName)] = (OracleParameter)value; }
    }

    public sealed class OracleCommand : DbCommand
    {
        private readonly OracleParameterCollection mParameters = new OracleParameterCollection();
        private OracleConnection mConnection;
        private DbTransaction mTransaction;

        /// <summary>
        /// InitialLONGFetchSize and InitialLOBFetchSize are only stored here; in Oracle's client
        /// they set how much LONG and LOB data is fetched with each row.
        /// </summary>
        public int InitialLONGFetchSize { get; set; }
        public int InitialLOBFetchSize { get; set; }
        /// <summary>
        /// BindByName is stored but never read, and parameters are always matched by name; Oracle's
        /// client binds by position unless it is true.
        /// </summary>
        public bool BindByName { get; set; }
        /// <summary>With a count, each parameter's value is an array and the statement runs once a row.</summary>
        public int ArrayBindCount { get; set; }
        /// <summary>
        /// FetchSize is only stored, because the reader fetches every row at once; in Oracle's
        /// client it sets the bytes fetched per round trip.
        /// </summary>
        public long FetchSize { get; set; } = 131072;
        /// <summary>The bytes of one row of the last result read: its columns' sizes summed.</summary>
        public long RowSize { get; private set; }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new OracleParameterCollection Parameters { get { return mParameters; } }
        protected override DbParameterCollection DbParameterCollection { get { return mParameters; } }

        protected override DbConnection DbConnection
        {
            get { return mConnection; }
            set { mConnection = (OracleConnection)value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return mTransaction; }
            set { mTransaction = value; }
        }

        /// <summary>
        /// Cancel does nothing here, unlike Oracle's client, which tries to stop the command
        /// running on the connection.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new OracleParameter(); }

        /// <summary>
        /// Oracle DDL forms MariaDB lacks, with what it takes in their place: the NOORDER sequence
        /// option, the LONG RAW type, the REFERENCING clause of a trigger, and a trigger's
        /// SELECT seq.NEXTVAL INTO :NEW.col FROM DUAL.
        /// </summary>
        private static readonly string[][] Ddl =
        {
            new[] { @"\s+NOORDER\b", "" },
            new[] { @"\bLONG\s+RAW\b", "BLOB" },
            new[] { @"\s+REFERENCING\s+OLD\s+AS\s+OLD\s+NEW\s+AS\s+NEW\b", "" },
            new[] { @"SELECT\s+(\w+)\.NEXTVAL\s+INTO\s+:NEW\.(\w+)\s+FROM\s+DUAL\s*;", ":NEW.$2 := $1.NEXTVAL;" },
        };

        /// <summary>
        /// The statement as MariaDB takes it: :name markers outside quoted text become @name, and
        /// DELETE without FROM gets it.
        /// </summary>
        internal static string ToMariaDb(string sql)
        {
            StringBuilder sb = new StringBuilder();
            string[] parts = Regex.Split(sql, @"('(?:[^']|'')*'|""[^""]*"")");
            foreach (string part in parts)
            {
                sb.Append(part.StartsWith("'") || part.StartsWith("\"") ? part : Regex.Replace(part, @"(?<![:\w]):(\w+)(?![.\w])", "@$1"));
            }
            string text = Regex.Replace(sb.ToString(), @"^(\s*DELETE\s+)(?!FROM\b)(?=[\w.]+\s+WHERE\b)", "$1FROM ", RegexOptions.IgnoreCase);
            if (text.TrimStart().StartsWith("CREATE", StringComparison.OrdinalIgnoreCase))
            {
                foreach (string[] ddl in Ddl)
                {
                    text = Regex.Replace(text, ddl[0], ddl[1], RegexOptions.IgnoreCase);
                }
            }
            return text;
        }

        private MySqlCommand Build(int row = -1)
        {
            MySqlCommand cmd = new MySqlCommand(ToMariaDb(CommandText), mConnection.Inner, mTransaction as MySqlTransaction);
            cmd.CommandTimeout = CommandTimeout;
            cmd.CommandType = CommandType;
            foreach (OracleParameter p in mParameters.Items)
            {
                cmd.Parameters.Add(p.ToMySql(row));
            }
            return cmd;
        }

        public override int ExecuteNonQuery()
        {
            int rows = 0;
            for (int row = ArrayBindCount > 0 ? 0 : -1; row < ArrayBindCount; row++)
            {
                using (MySqlCommand cmd = Build(row))
                    rows += cmd.ExecuteNonQuery();
            }
            return rows;
        }

        public override object ExecuteScalar()
        {
            using (MySqlCommand cmd = Build())
                return cmd.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            OracleDataReader reader = new OracleDataReader(Build().ExecuteReader(behavior));
            DataTable schema = reader.GetSchemaTable();
            RowSize = 0;
            for (int i = 0; schema != null && i < schema.Rows.Count; i++)
            {
                RowSize += Convert.ToInt64(schema.Rows[i]["ColumnSize"]);
            }
            return reader;
        }
    }

    /// <summary>
    /// The result as Oracle's client gives it: fetched ahead, so it stays readable after its
    /// connection closes and other commands can run on the connection while it is open, and with
    /// numbers that convert to each numeric type, as an Oracle NUMBER does.
    /// </summary>
    internal sealed class OracleDataReader : DbDataReader
    {
        private readonly List<object[]> mRows = new List<object[]>();
        private readonly string[] mNames;
        private readonly Type[] mTypes;
        private readonly string[] mTypeNames;
        private readonly DataTable mSchema;
        private readonly int mRecordsAffected;
        private int mPos = -1;
        private bool mClosed;

        internal OracleDataReader(MySqlDataReader reader)
        {
            using (reader)
            {
                mNames = new string[reader.FieldCount];
                mTypes = new Type[reader.FieldCount];
                mTypeNames = new string[reader.FieldCount];
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    mNames[i] = reader.GetName(i);
                    mTypes[i] = reader.GetFieldType(i);
                    mTypeNames[i] = reader.GetDataTypeName(i);
                }
                mSchema = reader.FieldCount > 0 ? reader.GetSchemaTable() : null;
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    mRows.Add(row);
                }
                mRecordsAffected = reader.RecordsAffected;
            }
        }

        public override object GetValue(int ordinal) { return mRows[mPos][ordinal]; }
        public override bool IsDBNull(int ordinal) { return GetValue(ordinal) is DBNull; }
        public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal)); }
        public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal)); }
        public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal)); }
        public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal)); }
        public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal)); }
        public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal)); }
        public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal)); }
        public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal)); }
        public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(GetValue(ordinal)); }
        public override string GetString(int ordinal) { return Convert.ToString(GetValue(ordinal)); }
        public override char GetChar(int ordinal) { return GetString(ordinal)[0]; }

        public override Guid GetGuid(int ordinal)
        {
            object value = GetValue(ordinal);
            return value is Guid ? (Guid)value : new Guid((byte[])value);
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            byte[] data = (byte[])GetValue(ordinal);
            if (buffer == null)
                return data.Length;
            int count = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            Array.Copy(data, dataOffset, buffer, bufferOffset, count);
            return count;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            string text = GetString(ordinal);
            if (buffer == null)
                return text.Length;
            int count = (int)Math.Max(0, Math.Min(length, text.Length - dataOffset));
            text.CopyTo((int)dataOffset, buffer, bufferOffset, count);
            return count;
        }

        public override int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, mNames.Length);
            Array.Copy(mRows[mPos], values, count);
            return count;
        }

        public override string GetDataTypeName(int ordinal) { return mTypeNames[ordinal]; }
        public override Type GetFieldType(int ordinal) { return mTypes[ordinal]; }
        public override string GetName(int ordinal) { return mNames[ordinal]; }
        public override int GetOrdinal(string name)
        {
            int i = Array.FindIndex(mNames, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (i < 0)
                throw new IndexOutOfRangeException(name);
            return i;
        }
        public override DataTable GetSchemaTable() { return mSchema; }
        public override int FieldCount { get { return mNames.Length; } }
        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public override int RecordsAffected { get { return mRecordsAffected; } }
        public override bool HasRows { get { return mRows.Count > 0; } }
        public override bool IsClosed { get { return mClosed; } }
        public override int Depth { get { return 0; } }
        public override bool NextResult() { return false; }
        public override bool Read() { return !mClosed && ++mPos < mRows.Count; }
        public override void Close() { mClosed = true; }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
    }

    public sealed class OracleDataAdapter : DbDataAdapter
    {
        public OracleDataAdapter() { }

        public OracleDataAdapter(OracleCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }
    }
}
