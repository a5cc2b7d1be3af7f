// Stand-in for the ODP.NET client (Oracle.ManagedDataAccess.Client): no Oracle server can be had here, so these
// classes carry only the members that src/ calls and hand the given Oracle SQL, translated by OracleSqlTranslator,
// on to a local PostgreSQL 15 with the orafce extension through Npgsql. Results come back as ODP.NET gives them:
// upper-case column names, NUMBER as decimal without trailing zeros, DATE as DateTime.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType { Char, NChar, Varchar2, Date, Double, Decimal, Int32, Int64 }

    public sealed class OracleConnection : DbConnection
    {
        private string oConnectionString = string.Empty;

        public OracleConnection(string tcConnectionString) { ConnectionString = tcConnectionString; }

        internal NpgsqlConnection Inner { get; private set; }

        internal OracleTransaction Current { get; set; }

        public override string ConnectionString
        {
            get => oConnectionString;
            set { oConnectionString = value ?? string.Empty; Inner = new NpgsqlConnection(ToNpgsql(oConnectionString)); }
        }

        /// <summary>Maps "User Id=..;Password=..;Data Source=host:port/database" onto Npgsql's keywords.</summary>
        internal static string ToNpgsql(string tcOracle)
        {
            var loOracle = new DbConnectionStringBuilder { ConnectionString = tcOracle };
            var loPg = new NpgsqlConnectionStringBuilder { SearchPath = "public,oracle,pg_catalog", Timezone = "UTC" };
            if (loOracle.TryGetValue("User Id", out object lcUser)) loPg.Username = lcUser.ToString();
            if (loOracle.TryGetValue("Password", out object lcPassword)) loPg.Password = lcPassword.ToString();
            if (loOracle.TryGetValue("Data Source", out object lcSource))
            {
                Match loMatch = Regex.Match(lcSource.ToString(), @"^(?:\(|//)?([^:/]+)(?::(\d+))?(?:/(\w+))?");
                loPg.Host = loMatch.Groups[1].Value;
                if (loMatch.Groups[2].Success) loPg.Port = int.Parse(loMatch.Groups[2].Value);
                if (loMatch.Groups[3].Success) loPg.Database = loMatch.Groups[3].Value;
            }
            return loPg.ConnectionString;
        }

        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        /// <summary>
        /// This reports the PostgreSQL server's version from Npgsql, so code that parses an Oracle
        /// version string gets a PostgreSQL one instead.
        /// </summary>
        public override string ServerVersion => Inner.PostgreSqlVersion.ToString();
        public override ConnectionState State => Inner?.State ?? ConnectionState.Closed;

        public override void Open() => Inner.Open();

        public override void Close() => Inner?.Close();

        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);

        public new OracleTransaction BeginTransaction() => (OracleTransaction)BeginDbTransaction(IsolationLevel.ReadCommitted);

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            Current = new OracleTransaction(this, Inner.BeginTransaction(isolationLevel));
            return Current;
        }

        public new OracleCommand CreateCommand() => new OracleCommand { Connection = this };

        protected override DbCommand CreateDbCommand() => CreateCommand();

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner?.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class OracleTransaction : DbTransaction
    {
        private readonly OracleConnection oConnection;

        internal OracleTransaction(OracleConnection toConnection, NpgsqlTransaction toInner)
        {
            oConnection = toConnection;
            Inner = toInner;
        }

        internal NpgsqlTransaction Inner { get; }

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        protected override DbConnection DbConnection => oConnection;

        public override void Commit() { Inner.Commit(); oConnection.Current = null; }

        public override void Rollback() { Inner.Rollback(); oConnection.Current = null; }
    }

    public sealed class OracleParameter : DbParameter
    {
        private object oValue;

        public OracleParameter() { }

        public OracleParameter(string tcName, object toValue) { ParameterName = tcName; Value = toValue; }

        public OracleParameter(string tcName, OracleDbType tnType) { ParameterName = tcName; OracleDbType = tnType; }

        public OracleParameter(string tcName, OracleDbType tnType, object toValue, ParameterDirection tnDirection)
        {
            ParameterName = tcName;
            OracleDbType = tnType;
            Value = toValue;
            Direction = tnDirection;
        }

        /// <summary>
        /// The type set here is stored but never read when binding: ToNpgsql picks the type from
        /// the value alone, while ODP.NET binds by the OracleDbType set here. This enum also has
        /// only eight of ODP.NET's types.
        /// </summary>
        public OracleDbType? OracleDbType { get; set; }
        public override DbType DbType { get; set; } = DbType.String;
        /// <summary>
        /// Direction is stored but ignored. No value is ever written back, so an Output or
        /// ReturnValue parameter keeps what it had, whereas ODP.NET fills it after the run.
        /// </summary>
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; } = true;
        public override string ParameterName { get; set; } = string.Empty;
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = string.Empty;
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get => oValue; set => oValue = value; }

        public override void ResetDbType() => OracleDbType = null;

        public void Dispose() { }

        /// <summary>The PostgreSQL parameter for one value: Oracle takes '' as NULL, and a string is sent untyped
        /// so that the server converts it as Oracle converts a character bind (to a number, a date, ...).</summary>
        internal NpgsqlParameter ToNpgsql(object toValue)
        {
            var loParameter = new NpgsqlParameter();
            if (toValue == null || toValue is DBNull || (toValue is string lcText && lcText.Length == 0))
            {
                loParameter.Value = DBNull.Value;
                loParameter.NpgsqlDbType = NpgsqlDbType.Unknown;
                return loParameter;
            }
            switch (toValue)
            {
                case DateTime ldDate:
                    loParameter.NpgsqlDbType = NpgsqlDbType.Timestamp;
                    loParameter.Value = DateTime.SpecifyKind(ldDate, DateTimeKind.Unspecified);
                    break;
                case string or char:
                    loParameter.NpgsqlDbType = NpgsqlDbType.Unknown;
                    loParameter.Value = toValue.ToString();
                    break;
                default:
                    loParameter.NpgsqlDbType = NpgsqlDbType.Numeric;
                    loParameter.Value = Convert.ToDecimal(toValue);
                    break;
            }
            return loParameter;
        }
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        private readonly List<OracleParameter> oItems = new List<OracleParameter>();

        public override int Count => oItems.Count;
        public override object SyncRoot => oItems;

        public OracleParameter Add(OracleParameter toParameter) { oItems.Add(toParameter); return toParameter; }

        public OracleParameter Add(string tcName, OracleDbType tnType) => Add(new OracleParameter(tcName, tnType));

        public override int Add(object value) { oItems.Add((OracleParameter)value); return oItems.Count - 1; }

        public override void AddRange(Array values) { foreach (object loValue in values) Add(loValue); }

        public new OracleParameter this[int index] => oItems[index];

        public override void Clear() => oItems.Clear();
        public override bool Contains(object value) => oItems.Contains((OracleParameter)value);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)oItems).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => oItems.GetEnumerator();
        public override int IndexOf(object value) => oItems.IndexOf((OracleParameter)value);

        public override int IndexOf(string parameterName) =>
            oItems.FindIndex(p => string.Equals(p.ParameterName.TrimStart(':'), parameterName.TrimStart(':'), StringComparison.OrdinalIgnoreCase));

        public override void Insert(int index, object value) => oItems.Insert(index, (OracleParameter)value);
        public override void Remove(object value) => oItems.Remove((OracleParameter)value);
        public override void RemoveAt(int index) => oItems.RemoveAt(index);
        public override void RemoveAt(string parameterName) => oItems.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => oItems[index];
        protected override DbParameter GetParameter(string parameterName) => oItems[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => oItems[index] = (OracleParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => oItems[IndexOf(parameterName)] = (OracleParameter)value;
    }

    public sealed class OracleCommand : DbCommand
    {
        public OracleCommand() { }

        public OracleCommand(string tcText, OracleConnection toConnection) { CommandText = tcText; Connection = toConnection; }

        public bool BindByName { get; set; }
        public int ArrayBindCount { get; set; }
        public new OracleConnection Connection { get; set; }
        public new OracleTransaction Transaction { get; set; }
        public new OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        public override string CommandText { get; set; } = string.Empty;
        /// <summary>
        /// The timeout is never passed to the Npgsql command, so it limits nothing here and
        /// Npgsql's own timeout applies. In ODP.NET this property bounds the run and defaults to 0,
        /// meaning no limit.
        /// </summary>
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get => Connection; set => Connection = (OracleConnection)value; }
        protected override DbParameterCollection DbParameterCollection => Parameters;
        protected override DbTransaction DbTransaction { get => Transaction; set => Transaction = (OracleTransaction)value; }

        /// <summary>
        /// Cancel and Prepare do nothing here; ODP.NET's Cancel tries to stop a running command.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new OracleParameter();

        /// <summary>One PostgreSQL command for one run; <paramref name="tnRow"/> picks the array element under ArrayBindCount.</summary>
        private NpgsqlCommand Build(int tnRow)
        {
            List<string> laBinds;
            string lcSql = OracleSqlTranslator.Translate(CommandText, out laBinds);
            var loCommand = new NpgsqlCommand(lcSql, Connection.Inner, (Transaction ?? Connection.Current)?.Inner);
            for (int i = 0; i < laBinds.Count; i++)
            {
                OracleParameter loParameter = BindByName ? Parameters.Cast<OracleParameter>().ElementAtOrDefault(Parameters.IndexOf(laBinds[i])) : i < Parameters.Count ? Parameters[i] : null;
                // This throws an InvalidOperationException carrying the ORA text, not the
                // OracleException that ODP.NET raises for this error, so a catch of
                // OracleException misses it.
                if (loParameter == null) throw new InvalidOperationException("ORA-01008: not all variables bound (:" + laBinds[i] + ")");
                object loValue = loParameter.Value;
                if (ArrayBindCount > 0 && loValue is Array laValues) loValue = laValues.GetValue(tnRow);
                loCommand.Parameters.Add(loParameter.ToNpgsql(loValue));
            }
            return loCommand;
        }

        public override int ExecuteNonQuery()
        {
            int lnRows = 0;
            for (int i = 0; i < Math.Max(ArrayBindCount, 1); i++)
            {
                using NpgsqlCommand loCommand = Build(i);
                // Negative counts become 0, so a statement with no row count gives 0 here, where
                // ODP.NET returns -1 for statements other than INSERT, UPDATE and DELETE.
                lnRows += Math.Max(loCommand.ExecuteNonQuery(), 0);
            }
            return lnRows;
        }

        public override object ExecuteScalar()
        {
            using DbDataReader loReader = ExecuteDbDataReader(CommandBehavior.Default);
            return loReader.Read() ? loReader.GetValue(0) : null;
        }

        /// <summary>
        /// The behavior argument is ignored, and every row is read into memory before the reader is
        /// returned. ODP.NET instead honors CommandBehavior, such as CloseConnection, and streams
        /// rows.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var loTable = new DataTable();
            using (NpgsqlCommand loCommand = Build(0))
            using (NpgsqlDataReader loReader = loCommand.ExecuteReader())
            {
                for (int i = 0; i < loReader.FieldCount; i++)
                {
                    string lcName = loReader.GetName(i);
                    Type loType = loReader.GetFieldType(i);
                    bool llNumber = loType == typeof(short) || loType == typeof(int) || loType == typeof(long) || loType == typeof(double) || loType == typeof(float);
                    if (lcName == lcName.ToLowerInvariant()) lcName = lcName.ToUpperInvariant();
                    string lcUnique = lcName;
                    for (int k = 1; loTable.Columns.Contains(lcUnique); k++) lcUnique = lcName + k;
                    loTable.Columns.Add(lcUnique, llNumber ? typeof(decimal) : loType);
                }
                while (loReader.Read())
                {
                    object[] laRow = new object[loReader.FieldCount];
                    for (int i = 0; i < laRow.Length; i++)
                    {
                        // a NUMBER comes back without trailing zeros (the division by 1.000... drops them)
                        object loValue = loReader.GetValue(i);
                        laRow[i] = loValue is DBNull || loTable.Columns[i].DataType != typeof(decimal) ? loValue : Convert.ToDecimal(loValue) / 1.000000000000000000000000000000000m;
                    }
                    loTable.Rows.Add(laRow);
                }
            }
            return loTable.CreateDataReader();
        }
    }

    public sealed class OracleDataAdapter : DbDataAdapter
    {
        public OracleDataAdapter(OracleCommand toCommand) { SelectCommand = toCommand; }

        public OracleDataAdapter(string tcText, OracleConnection toConnection) { SelectCommand = new OracleCommand(tcText, toConnection); }

        public new OracleCommand SelectCommand { get => (OracleCommand)base.SelectCommand; set => base.SelectCommand = value; }
    }
}
