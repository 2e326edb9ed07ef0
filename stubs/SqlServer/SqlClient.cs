// Stand-in for System.Data.SqlClient (see README): the client types the tools call, on the SQLite-backed engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace System.Data.SqlClient
{
    /// <summary>
    /// The real SqlException is sealed, has no public constructors and carries Number and Errors;
    /// this one takes a message and has neither.
    /// </summary>
    public class SqlException : DbException
    {
        public SqlException(string message) : base(message) { }
        public SqlException(string message, Exception inner) : base(message, inner) { }
    }

    public sealed class SqlConnection : DbConnection
    {
        string mConnectionString;
        string mServer = ".", mDatabase = "master";
        ConnectionState mState = ConnectionState.Closed;
        internal TSqlEngine Engine;
        internal SqlDataReader OpenReader;

        public SqlConnection() { }
        public SqlConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get => mConnectionString;
            set
            {
                mConnectionString = value;
                // Parts without '=' and unknown keywords are skipped here, where the real
                // SqlConnection throws ArgumentException.
                foreach (var part in (value ?? "").Split(';'))
                {
                    int eq = part.IndexOf('=');
                    if (eq < 0) continue;
                    string key = part.Substring(0, eq).Trim().ToLowerInvariant(), val = part.Substring(eq + 1).Trim();
                    if (key == "server" || key == "data source" || key == "address") mServer = val;
                    if (key == "database" || key == "initial catalog") mDatabase = val;
                }
            }
        }

        public override string Database => Engine?.MainDb ?? mDatabase;
        public override string DataSource => mServer;
        /// <summary>
        /// A fixed string that is also returned when closed; the real property throws
        /// InvalidOperationException on a closed connection.
        /// </summary>
        public override string ServerVersion => "stand-in";
        public override ConnectionState State => mState;

        public override void Open()
        {
            // Opening an open connection returns quietly here, where the real Open throws
            // InvalidOperationException.
            if (mState == ConnectionState.Open) return;
            Engine = new TSqlEngine();
            try { Engine.Open(mServer, mDatabase); }
            catch (Exception e) when (!(e is SqlException)) { throw new SqlException("Cannot open database \"" + mDatabase + "\" on server " + mServer + ": " + e.Message, e); }
            mState = ConnectionState.Open;
        }

        public override void Close()
        {
            Engine?.Close();
            Engine = null;
            OpenReader = null;
            mState = ConnectionState.Closed;
        }

        public override void ChangeDatabase(string databaseName) { Engine.Connect(databaseName); }
        public override void EnlistTransaction(System.Transactions.Transaction transaction) { }
        /// <summary>
        /// The real class begins a SqlTransaction; here transactions are not supported.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException();
        protected override DbCommand CreateDbCommand() => new SqlCommand(null, this);
        protected override void Dispose(bool disposing) { if (disposing) Close(); base.Dispose(disposing); }
    }

    public sealed class SqlCommand : DbCommand
    {
        SqlConnection mConnection;
        readonly SqlParameterCollection mParameters = new SqlParameterCollection();

        public SqlCommand() { }
        public SqlCommand(string cmdText) { CommandText = cmdText; }
        public SqlCommand(string cmdText, SqlConnection connection) { CommandText = cmdText; mConnection = connection; }

        public override string CommandText { get; set; }
        /// <summary>
        /// Stored but never applied when commands run, unlike the real timeout.
        /// </summary>
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new SqlConnection Connection { get => mConnection; set => mConnection = value; }
        protected override DbConnection DbConnection { get => mConnection; set => mConnection = (SqlConnection)value; }
        protected override DbTransaction DbTransaction { get; set; }
        public new SqlParameterCollection Parameters => mParameters;
        protected override DbParameterCollection DbParameterCollection => mParameters;

        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new SqlParameter();

        TSqlEngine Run()
        {
            if (mConnection == null || mConnection.State != ConnectionState.Open)
                throw new InvalidOperationException("ExecuteReader requires an open and available Connection.");
            if (mConnection.OpenReader != null && !mConnection.OpenReader.IsClosed)
                throw new InvalidOperationException("There is already an open DataReader associated with this Command which must be closed first.");
            var e = mConnection.Engine;
            e.Results = new List<ResultSet>();
            e.RowsAffected = 0;
            try
            {
                // All statements run and all result sets are buffered before any reader exists,
                // unlike the streaming real client; only SqliteException becomes SqlException,
                // with the command text appended.
                if (CommandType == CommandType.StoredProcedure) e.ExecuteProcedure(CommandText, mParameters);
                else e.Execute(CommandText, mParameters);
            }
            catch (Microsoft.Data.Sqlite.SqliteException ex) { throw new SqlException(ex.Message + " [" + CommandText + "]", ex); }
            return e;
        }

        public override int ExecuteNonQuery()
        {
            var e = Run();
            return e.RowsAffected == 0 && e.Results.Count > 0 ? -1 : e.RowsAffected;
        }

        public override object ExecuteScalar()
        {
            var e = Run();
            var rs = e.Results.FirstOrDefault();
            return rs != null && rs.Rows.Count > 0 ? rs.Rows[0][0] : null;
        }

        public new SqlDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);

        public new SqlDataReader ExecuteReader(CommandBehavior behavior)
        {
            var e = Run();
            var reader = new SqlDataReader(e.Results, e.RowsAffected);
            if ((behavior & CommandBehavior.CloseConnection) != 0) reader.CloseConnection = mConnection;
            mConnection.OpenReader = reader;
            return reader;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader(behavior);
    }

    public sealed class SqlParameter : DbParameter
    {
        SqlDbType mType = SqlDbType.NVarChar;
        bool mTypeSet;

        public SqlParameter() { }
        public SqlParameter(string name, object value) { ParameterName = name; Value = value; }
        public SqlParameter(string name, SqlDbType type) { ParameterName = name; SqlDbType = type; }
        public SqlParameter(string name, SqlDbType type, int size) : this(name, type) { Size = size; }

        /// <summary>
        /// Setting Value leaves SqlDbType unchanged and DbType stays separate here; the real
        /// SqlParameter infers the type from the value and keeps both in step.
        /// </summary>
        public SqlDbType SqlDbType { get => mType; set { mType = value; mTypeSet = true; } }
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { }
        internal bool TypeSet => mTypeSet;
    }

    public sealed class SqlParameterCollection : DbParameterCollection
    {
        readonly List<SqlParameter> mList = new List<SqlParameter>();

        public SqlParameter Add(SqlParameter value) { mList.Add(value); return value; }
        public SqlParameter Add(string name, SqlDbType type) => Add(new SqlParameter(name, type));
        public SqlParameter Add(string name, SqlDbType type, int size) => Add(new SqlParameter(name, type, size));
        /// <summary>
        /// Turns null into DBNull.Value; the real AddWithValue keeps null, which leaves the
        /// parameter unsent.
        /// </summary>
        public SqlParameter AddWithValue(string name, object value) => Add(new SqlParameter(name, value ?? DBNull.Value));
        public new SqlParameter this[int index] { get => mList[index]; set => mList[index] = value; }
        /// <summary>
        /// A name not in the list fails with ArgumentOutOfRangeException from the list, not the
        /// IndexOutOfRangeException the real collection throws.
        /// </summary>
        public new SqlParameter this[string name] { get => mList[IndexOf(name)]; set => mList[IndexOf(name)] = value; }

        public override int Add(object value) { mList.Add((SqlParameter)value); return mList.Count - 1; }
        public override void AddRange(Array values) { foreach (var v in values) Add(v); }
        public override void Clear() => mList.Clear();
        public override bool Contains(object value) => mList.Contains(value as SqlParameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)mList).CopyTo(array, index);
        public override int Count => mList.Count;
        public override IEnumerator GetEnumerator() => mList.GetEnumerator();
        public override int IndexOf(object value) => mList.IndexOf(value as SqlParameter);
        public override int IndexOf(string name) => mList.FindIndex(p => string.Equals(p.ParameterName.TrimStart('@'), name.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
        public override void Insert(int index, object value) => mList.Insert(index, (SqlParameter)value);
        public override bool IsFixedSize => false;
        public override bool IsReadOnly => false;
        public override bool IsSynchronized => false;
        public override void Remove(object value) => mList.Remove(value as SqlParameter);
        public override void RemoveAt(int index) => mList.RemoveAt(index);
        public override void RemoveAt(string name) => mList.RemoveAt(IndexOf(name));
        public override object SyncRoot => mList;
        protected override DbParameter GetParameter(int index) => mList[index];
        protected override DbParameter GetParameter(string name) => this[name];
        protected override void SetParameter(int index, DbParameter value) => mList[index] = (SqlParameter)value;
        protected override void SetParameter(string name, DbParameter value) => this[name] = (SqlParameter)value;
    }

    public sealed class SqlDataReader : DbDataReader
    {
        readonly List<ResultSet> mResults;
        readonly int mRecordsAffected;
        int mSet, mRow = -1;
        bool mClosed;
        internal SqlConnection CloseConnection;

        internal SqlDataReader(List<ResultSet> results, int recordsAffected) { mResults = results; mRecordsAffected = recordsAffected; }

        ResultSet Current => mSet < mResults.Count ? mResults[mSet] : null;
        object[] Row
        {
            get
            {
                if (Current == null || mRow < 0 || mRow >= Current.Rows.Count) throw new InvalidOperationException("Invalid attempt to read when no data is present.");
                return Current.Rows[mRow];
            }
        }

        public override bool Read()
        {
            if (mClosed) throw new InvalidOperationException("Invalid attempt to call Read when reader is closed.");
            if (Current == null) return false;
            mRow++;
            return mRow < Current.Rows.Count;
        }

        public override bool NextResult() { mSet++; mRow = -1; return Current != null; }
        public override void Close() { mClosed = true; CloseConnection?.Close(); }
        protected override void Dispose(bool disposing) { Close(); base.Dispose(disposing); }
        public override bool IsClosed => mClosed;
        public override int Depth => 0;
        public override int FieldCount => Current?.Names.Length ?? 0;
        public override bool HasRows => Current != null && Current.Rows.Count > 0;
        public override int RecordsAffected => mRecordsAffected;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override string GetName(int ordinal) => Current.Names[ordinal];
        public override int GetOrdinal(string name)
        {
            int i = Array.FindIndex(Current.Names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (i < 0) throw new IndexOutOfRangeException(name);
            return i;
        }
        public override Type GetFieldType(int ordinal) => Current.Types[ordinal];
        public override string GetDataTypeName(int ordinal) => Current.DbTypes[ordinal];
        public override object GetValue(int ordinal) => Row[ordinal];
        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            Array.Copy(Row, values, n);
            return n;
        }
        public override bool IsDBNull(int ordinal) => Row[ordinal] is DBNull;
        T Get<T>(int ordinal)
        {
            object v = Row[ordinal];
            if (v is DBNull) throw new InvalidCastException("Data is Null. This method or property cannot be called on Null values.");
            return (T)v;
        }
        public override bool GetBoolean(int ordinal) => Get<bool>(ordinal);
        public override byte GetByte(int ordinal) => Get<byte>(ordinal);
        /// <summary>
        /// The real SqlDataReader.GetChar throws NotSupportedException; this returns the first
        /// character of a string value.
        /// </summary>
        public override char GetChar(int ordinal) => Get<string>(ordinal)[0];
        public override DateTime GetDateTime(int ordinal) => Get<DateTime>(ordinal);
        public override decimal GetDecimal(int ordinal) => Get<decimal>(ordinal);
        public override double GetDouble(int ordinal) => Get<double>(ordinal);
        public override float GetFloat(int ordinal) => Get<float>(ordinal);
        public override Guid GetGuid(int ordinal) => Get<Guid>(ordinal);
        /// <summary>
        /// Convert takes any convertible value, strings included, where the real getter throws
        /// InvalidCastException unless the column is already Int16.
        /// </summary>
        public override short GetInt16(int ordinal) => Convert.ToInt16(Get<object>(ordinal));
        /// <summary>
        /// Strings still throw InvalidCastException, but other numeric types are converted, which
        /// the real GetInt32 refuses.
        /// </summary>
        public override int GetInt32(int ordinal) => Row[ordinal] is string ? Get<int>(ordinal) : Convert.ToInt32(Get<object>(ordinal));
        public override long GetInt64(int ordinal) => Row[ordinal] is string ? Get<long>(ordinal) : Convert.ToInt64(Get<object>(ordinal));
        public override string GetString(int ordinal) => Get<string>(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            var b = Get<byte[]>(ordinal);
            if (buffer == null) return b.Length;
            int n = (int)Math.Min(length, b.Length - dataOffset);
            Array.Copy(b, dataOffset, buffer, bufferOffset, n);
            return n;
        }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            var s = Get<string>(ordinal);
            if (buffer == null) return s.Length;
            int n = (int)Math.Min(length, s.Length - dataOffset);
            s.CopyTo((int)dataOffset, buffer, bufferOffset, n);
            return n;
        }
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
    }

    public sealed class SqlDataAdapter : DbDataAdapter
    {
        public SqlDataAdapter() { }
        public SqlDataAdapter(SqlCommand selectCommand) { SelectCommand = selectCommand; }
    }
}
