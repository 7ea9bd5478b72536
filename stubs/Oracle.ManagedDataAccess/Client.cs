// Stands in for Oracle.ManagedDataAccess.dll (ODP.NET, managed driver): the ADO.NET classes the product uses.
// Commands, parameters and adapters work as ADO.NET containers; this stand-in does not speak Oracle's network
// protocol, so opening a connection fails with an OracleException, as the driver does when no server answers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType
    {
        BFile = 101, Blob = 102, Byte = 103, Char = 104, Clob = 105, Date = 106, Decimal = 107, Double = 108,
        Long = 109, LongRaw = 110, Int16 = 111, Int32 = 112, Int64 = 113, IntervalDS = 114, IntervalYM = 115,
        NClob = 116, NChar = 117, NVarchar2 = 119, Raw = 120, RefCursor = 121, Single = 122, TimeStamp = 123,
        TimeStampLTZ = 124, TimeStampTZ = 125, Varchar2 = 126, XmlType = 127, BinaryDouble = 132, BinaryFloat = 133,
        Boolean = 134,
    }

    public sealed class OracleException : DbException
    {
        internal OracleException(int number, string message) : base(message)
        {
            Number = number;
        }

        public int Number { get; }
    }

    public sealed class OracleConnection : DbConnection
    {
        private ConnectionState mState = ConnectionState.Closed;

        public OracleConnection() { }

        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; }
        public override string Database => string.Empty;
        public override string DataSource => new DbConnectionStringBuilder { ConnectionString = ConnectionString ?? string.Empty }.TryGetValue("Data Source", out var ds) ? ds as string : null;
        public override string ServerVersion => throw new InvalidOperationException("The connection is not open.");
        public override ConnectionState State => mState;

        /// <summary>Fails: this stand-in has no Oracle network client (ORA-12541, no listener).</summary>
        public override void Open()
        {
            throw new OracleException(12541, $"ORA-12541: Cannot connect to '{DataSource}'. No Oracle network client is available on this machine.");
        }

        public override void Close() => mState = ConnectionState.Closed;

        public override void ChangeDatabase(string databaseName) => throw new InvalidOperationException("The connection is not open.");

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new InvalidOperationException("The connection is not open.");

        protected override DbCommand CreateDbCommand() => new OracleCommand { Connection = this };
    }

    public sealed class OracleParameter : DbParameter
    {
        private OracleDbType mOracleDbType = OracleDbType.Varchar2;

        public OracleParameter() { }

        public OracleParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public OracleParameter(string parameterName, OracleDbType type)
        {
            ParameterName = parameterName;
            OracleDbType = type;
        }

        public OracleDbType OracleDbType
        {
            get => mOracleDbType;
            set { mOracleDbType = value; }
        }

        public override DbType DbType
        {
            get
            {
                switch (mOracleDbType)
                {
                    case OracleDbType.Int16: return DbType.Int16;
                    case OracleDbType.Int32: return DbType.Int32;
                    case OracleDbType.Int64: return DbType.Int64;
                    case OracleDbType.Decimal: return DbType.Decimal;
                    case OracleDbType.Double: case OracleDbType.BinaryDouble: return DbType.Double;
                    case OracleDbType.Single: case OracleDbType.BinaryFloat: return DbType.Single;
                    case OracleDbType.Date: case OracleDbType.TimeStamp: return DbType.DateTime;
                    case OracleDbType.Blob: case OracleDbType.Raw: case OracleDbType.LongRaw: return DbType.Binary;
                    case OracleDbType.Boolean: return DbType.Boolean;
                    default: return DbType.String;
                }
            }
            set
            {
                switch (value)
                {
                    case DbType.Int16: mOracleDbType = OracleDbType.Int16; break;
                    case DbType.Int32: mOracleDbType = OracleDbType.Int32; break;
                    case DbType.Int64: mOracleDbType = OracleDbType.Int64; break;
                    case DbType.Decimal: case DbType.Currency: mOracleDbType = OracleDbType.Decimal; break;
                    case DbType.Double: mOracleDbType = OracleDbType.Double; break;
                    case DbType.Single: mOracleDbType = OracleDbType.Single; break;
                    case DbType.Date: mOracleDbType = OracleDbType.Date; break;
                    case DbType.DateTime: case DbType.DateTime2: mOracleDbType = OracleDbType.TimeStamp; break;
                    case DbType.Binary: mOracleDbType = OracleDbType.Blob; break;
                    case DbType.Boolean: mOracleDbType = OracleDbType.Boolean; break;
                    default: mOracleDbType = OracleDbType.Varchar2; break;
                }
            }
        }

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }
        public override void ResetDbType() => mOracleDbType = OracleDbType.Varchar2;
    }

    public sealed class OracleParameterCollection : DbParameterCollection, IEnumerable<OracleParameter>
    {
        private readonly List<OracleParameter> mItems = new List<OracleParameter>();

        public override int Count => mItems.Count;
        public override object SyncRoot => ((ICollection)mItems).SyncRoot;

        public new OracleParameter this[int index] { get => mItems[index]; set => mItems[index] = value; }
        public new OracleParameter this[string name] { get => mItems[IndexOf(name)]; set => mItems[IndexOf(name)] = value; }

        public OracleParameter Add(OracleParameter parameter)
        {
            mItems.Add(parameter);
            return parameter;
        }

        public OracleParameter Add(string name, OracleDbType type) => Add(new OracleParameter(name, type));

        public override int Add(object value)
        {
            mItems.Add((OracleParameter)value);
            return mItems.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (var v in values) Add(v);
        }

        public override void Clear() => mItems.Clear();
        public override bool Contains(object value) => mItems.Contains(value as OracleParameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)mItems).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => mItems.GetEnumerator();
        IEnumerator<OracleParameter> IEnumerable<OracleParameter>.GetEnumerator() => mItems.GetEnumerator();
        public override int IndexOf(object value) => mItems.IndexOf(value as OracleParameter);
        public override int IndexOf(string parameterName) => mItems.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
        public override void Insert(int index, object value) => mItems.Insert(index, (OracleParameter)value);
        public override void Remove(object value) => mItems.Remove(value as OracleParameter);
        public override void RemoveAt(int index) => mItems.RemoveAt(index);
        public override void RemoveAt(string parameterName) => mItems.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => mItems[index];
        protected override DbParameter GetParameter(string parameterName) => mItems[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => mItems[index] = (OracleParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => mItems[IndexOf(parameterName)] = (OracleParameter)value;
    }

    [DesignerCategory("Code")]
    public sealed class OracleCommand : DbCommand
    {
        private readonly OracleParameterCollection mParameters = new OracleParameterCollection();

        public OracleCommand() { }

        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new OracleConnection Connection { get; set; }
        public new OracleParameterCollection Parameters => mParameters;
        protected override DbConnection DbConnection { get => Connection; set => Connection = (OracleConnection)value; }
        protected override DbParameterCollection DbParameterCollection => mParameters;
        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel() { }
        public override void Prepare() => RequireOpen();
        public override int ExecuteNonQuery() { RequireOpen(); return 0; }
        public override object ExecuteScalar() { RequireOpen(); return null; }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { RequireOpen(); return null; }
        protected override DbParameter CreateDbParameter() => new OracleParameter();

        private void RequireOpen()
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
            {
                throw new InvalidOperationException("Connection must be open for this operation.");
            }
        }
    }

    [DesignerCategory("Code")]
    public sealed class OracleDataAdapter : DbDataAdapter
    {
        public OracleDataAdapter() { }

        public OracleDataAdapter(OracleCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }
    }
}
