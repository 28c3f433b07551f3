// Stand-in for System.Data.OracleClient (the .NET Framework's Oracle provider, not served for this
// target). Each type keeps the Oracle name and hands the work on to MySqlConnector against MariaDB
// running with sql_mode=ORACLE. Only the members the project calls are here.
using System.Text;
using MySqlConnector;

namespace System.Data.OracleClient
{
    /// <summary>
    /// Unlike the framework's OracleConnection, which derives from DbConnection, this wraps a
    /// MySqlConnection and has only these members, so it cannot stand where a DbConnection is
    /// expected.
    /// </summary>
    public sealed class OracleConnection : IDisposable
    {
        public OracleConnection(string connectionString)
        {
            Connection = new MySqlConnection(connectionString);
        }

        /// <summary>The MySqlConnector connection behind this one.</summary>
        public MySqlConnection Connection { get; }

        /// <summary>The transaction begun last on this connection, while it is open.</summary>
        public OracleTransaction CurrentTransaction { get; internal set; }

        public ConnectionState State => Connection.State;

        public void Open() => Connection.Open();

        public void Close() => Connection.Close();

        public OracleTransaction BeginTransaction()
        {
            CurrentTransaction = new OracleTransaction(this, Connection.BeginTransaction());
            return CurrentTransaction;
        }

        public OracleCommand CreateCommand() => new OracleCommand { Connection = this };

        public void Dispose() => Connection.Dispose();
    }

    public sealed class OracleTransaction : IDisposable
    {
        internal OracleTransaction(OracleConnection connection, MySqlTransaction transaction)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public OracleConnection Connection { get; }

        public MySqlTransaction Transaction { get; }

        /// <summary>False once committed or rolled back.</summary>
        public bool IsActive { get; private set; } = true;

        public void Commit()
        {
            Transaction.Commit();
            End();
        }

        public void Rollback()
        {
            Transaction.Rollback();
            End();
        }

        private void End()
        {
            IsActive = false;
            if (Connection.CurrentTransaction == this) Connection.CurrentTransaction = null;
        }

        public void Dispose() => Transaction.Dispose();
    }

    public sealed class OracleCommand : IDisposable
    {
        public OracleCommand()
        {
            Parameters = new OracleParameterCollection(Command.Parameters);
        }

        public OracleCommand(string commandText, OracleConnection connection) : this()
        {
            CommandText = commandText;
            Connection = connection;
        }

        /// <summary>The MySqlConnector command behind this one, prepared for execution.</summary>
        public MySqlCommand Command { get; } = new MySqlCommand();

        public string CommandText { get; set; }

        public OracleConnection Connection { get; set; }

        /// <summary>When left unset, the connection's open transaction is used.</summary>
        public OracleTransaction Transaction { get; set; }

        public OracleParameterCollection Parameters { get; }

        public object ExecuteScalar() => Prepare().ExecuteScalar();

        public int ExecuteNonQuery() => Prepare().ExecuteNonQuery();

        internal MySqlCommand Prepare()
        {
            Command.CommandText = BindMarkers(CommandText);
            Command.Connection = Connection?.Connection;
            Command.Transaction = (Transaction ?? Connection?.CurrentTransaction)?.Transaction;
            return Command;
        }

        /// <summary>Rewrites Oracle bind markers (:name) to MySqlConnector's (@name), leaving quoted text alone.</summary>
        public static string BindMarkers(string sql)
        {
            if (sql == null || sql.IndexOf(':') < 0) return sql;
            var sb = new StringBuilder(sql.Length);
            char quote = '\0';
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == ':' && i + 1 < sql.Length && (char.IsLetter(sql[i + 1]) || sql[i + 1] == '_')
                         && (i == 0 || sql[i - 1] != ':'))
                {
                    // The framework provider passes the text to Oracle as written. Here a colon
                    // outside quotes becomes @ only before a letter or underscore and not after
                    // another colon, so ':1', '::x' and ':=' stay.
                    c = '@';
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        public void Dispose() => Command.Dispose();
    }

    public sealed class OracleParameterCollection
    {
        private readonly MySqlParameterCollection _inner;

        internal OracleParameterCollection(MySqlParameterCollection inner)
        {
            _inner = inner;
        }

        public int Count => _inner.Count;

        /// <summary>
        /// Returns a MySqlParameter, where the framework's collection returns an OracleParameter.
        /// </summary>
        public MySqlParameter AddWithValue(string parameterName, object value)
        {
            string name = parameterName.TrimStart(':', '@');
            return _inner.AddWithValue("@" + name, value ?? DBNull.Value);
        }

        public void Clear() => _inner.Clear();
    }

    public sealed class OracleDataAdapter : IDisposable
    {
        private readonly OracleCommand _command;

        public OracleDataAdapter(OracleCommand selectCommand)
        {
            _command = selectCommand;
        }

        public int Fill(DataTable dataTable)
        {
            using (var adapter = new MySqlDataAdapter(_command.Prepare()))
            {
                return adapter.Fill(dataTable);
            }
        }

        public void Dispose()
        {
        }
    }
}
