// Stand-in for Mono.Data.Sqlite: SqliteConnection ("URI=file:<path>" or "Data Source=<path>") hands on to
// Microsoft.Data.Sqlite; commands made through it turn the engine's errors into Mono.Data.Sqlite.SqliteException.
using System;
using System.Data;
using System.Data.Common;
using Ms = Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlite
{
    public class SqliteException : DbException
    {
        public int ErrorCode { get; }

        public SqliteException(string message, int errorCode = 0, Exception inner = null) : base(message, inner) => ErrorCode = errorCode;

        internal static T Wrap<T>(Func<T> action)
        {
            try { return action(); }
            catch (Ms.SqliteException e) { throw new SqliteException(e.Message, e.SqliteErrorCode, e); }
        }
    }

    public class SqliteConnection : IDbConnection
    {
        private readonly Ms.SqliteConnection inner;

        public SqliteConnection(string connectionString) => inner = new Ms.SqliteConnection(Translate(connectionString));

        // Mono's keys (URI=file:..., Data Source=..., Version=3) to Microsoft's; no pooling, as in Mono, so a closed file can be deleted.
        private static string Translate(string connectionString)
        {
            var builder = new Ms.SqliteConnectionStringBuilder { Pooling = false };
            // Only URI, Data Source and Read Only are carried over in this stub; every other key
            // (Version, Password, Pooling and so on) is dropped, while Mono's connection reads
            // them.
            foreach (var part in (connectionString ?? "").Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0) continue;
                string key = part.Substring(0, eq).Trim(), value = part.Substring(eq + 1).Trim();
                if (key.Equals("URI", StringComparison.OrdinalIgnoreCase))
                    builder.DataSource = value.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? value.Substring(5) : value;
                else if (key.Equals("Data Source", StringComparison.OrdinalIgnoreCase) || key.Equals("DataSource", StringComparison.OrdinalIgnoreCase))
                    builder.DataSource = value;
                else if (key.Equals("Read Only", StringComparison.OrdinalIgnoreCase) && bool.TryParse(value, out var ro) && ro)
                    builder.Mode = Ms.SqliteOpenMode.ReadOnly;
            }
            return builder.ToString();
        }

        public string ConnectionString { get => inner.ConnectionString; set => inner.ConnectionString = Translate(value); }
        public int ConnectionTimeout => inner.ConnectionTimeout;
        public string Database => inner.Database;
        public ConnectionState State => inner.State;

        public void Open() => SqliteException.Wrap(() => { inner.Open(); return 0; });
        public void Close() => inner.Close();
        public void ChangeDatabase(string databaseName) => inner.ChangeDatabase(databaseName);
        /// <summary>
        /// Gives Microsoft.Data.Sqlite's transaction, not the Mono.Data.Sqlite.SqliteTransaction
        /// that Mono returns.
        /// </summary>
        public IDbTransaction BeginTransaction() => SqliteException.Wrap(() => inner.BeginTransaction());
        public IDbTransaction BeginTransaction(IsolationLevel il) => SqliteException.Wrap(() => inner.BeginTransaction(il));
        public SqliteCommand CreateCommand() => new SqliteCommand(this, inner.CreateCommand());
        IDbCommand IDbConnection.CreateCommand() => CreateCommand();
        public void Dispose() => inner.Dispose();
    }

    public class SqliteCommand : IDbCommand
    {
        private readonly Ms.SqliteCommand inner;
        private readonly SqliteConnection connection;

        internal SqliteCommand(SqliteConnection connection, Ms.SqliteCommand inner)
        {
            this.connection = connection;
            this.inner = inner;
        }

        public string CommandText { get => inner.CommandText; set => inner.CommandText = value; }
        public int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }
        public CommandType CommandType { get => inner.CommandType; set => inner.CommandType = value; }
        /// <summary>
        /// Setting Connection throws in this stub, while Mono's command accepts a new connection.
        /// </summary>
        public IDbConnection Connection { get => connection; set => throw new NotSupportedException("Create the command from its connection."); }
        public IDataParameterCollection Parameters => inner.Parameters;
        public IDbTransaction Transaction { get => inner.Transaction; set => inner.Transaction = (Ms.SqliteTransaction)value; }
        public UpdateRowSource UpdatedRowSource { get => inner.UpdatedRowSource; set => inner.UpdatedRowSource = value; }

        public void Cancel() => inner.Cancel();
        public IDbDataParameter CreateParameter() => inner.CreateParameter();
        public int ExecuteNonQuery() => SqliteException.Wrap(inner.ExecuteNonQuery);
        public IDataReader ExecuteReader() => SqliteException.Wrap(() => (IDataReader)inner.ExecuteReader());
        public IDataReader ExecuteReader(CommandBehavior behavior) => SqliteException.Wrap(() => (IDataReader)inner.ExecuteReader(behavior));
        public object ExecuteScalar() => SqliteException.Wrap(inner.ExecuteScalar);
        public void Prepare() => SqliteException.Wrap(() => { inner.Prepare(); return 0; });
        public void Dispose() => inner.Dispose();
    }
}
