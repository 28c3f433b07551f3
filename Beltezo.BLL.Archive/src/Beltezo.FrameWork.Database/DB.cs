using System;
using System.Data;
using System.Data.OracleClient;
using MySqlConnector;

namespace Beltezo.FrameWork.Database
{
    /// <summary>
    /// Data access base. A call runs on the connection and transaction set on the object, else on
    /// the thread's current ones (ServiceBase.CreateDBTransaction), else on a connection of its own.
    /// A DataTable read from one table carries that table's name in TableName, so that
    /// UpdateDataTable can write it back.
    /// </summary>
    public class DB
    {
        [ThreadStatic] private static OracleConnection _currentConnection;
        [ThreadStatic] private static OracleTransaction _currentTransaction;

        public OracleConnection DBConnection { get; set; }

        public OracleTransaction DBTransaction { get; set; }

        internal static void SetCurrent(OracleConnection conn, OracleTransaction trans)
        {
            _currentConnection = conn;
            _currentTransaction = trans;
        }

        /// <summary>Runs work on the connection this call belongs to (see the class summary).</summary>
        protected T Run<T>(Func<OracleConnection, T> work)
        {
            OracleConnection conn = DBConnection ?? _currentConnection;
            if (conn != null && conn.State == ConnectionState.Open) return work(conn);
            using (OracleConnection own = OracleConnect.Connect())
            {
                return work(own);
            }
        }

        /// <summary>A command with its parameters given as name, value, name, value, ...</summary>
        protected static OracleCommand Command(OracleConnection conn, string sql, object[] args)
        {
            OracleCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i + 1 < args.Length; i += 2)
                cmd.Parameters.AddWithValue((string)args[i], args[i + 1]);
            return cmd;
        }

        /// <summary>The rows of a query; parameters as name, value pairs.</summary>
        public DataTable Select(string sql, params object[] args)
        {
            return Run(conn =>
            {
                DataTable dt = new DataTable();
                using (OracleCommand cmd = Command(conn, sql, args))
                using (OracleDataAdapter da = new OracleDataAdapter(cmd))
                {
                    da.Fill(dt);
                }
                return dt;
            });
        }

        /// <summary>The first column of the first row as T; default(T) when there is no row.</summary>
        public T Select<T>(string sql, params object[] args)
        {
            DataTable dt = Select(sql, args);
            return dt.Rows.Count == 0 ? default(T) : dt.Rows[0][0].To<T>();
        }

        /// <summary>Runs a statement; parameters as name, value pairs.</summary>
        public int Execute(string sql, params object[] args)
        {
            return Run(conn =>
            {
                using (OracleCommand cmd = Command(conn, sql, args))
                {
                    return cmd.ExecuteNonQuery();
                }
            });
        }

        /// <summary>
        /// The rows of one table (all its columns) that match the condition, with TableName set so
        /// that the table can be written back; its columns are there even when no row matches.
        /// </summary>
        public DataTable GetTable(string tableName, string condition, params object[] args)
        {
            DataTable dt = Select("SELECT * FROM " + tableName + " WHERE " + condition, args);
            dt.TableName = tableName;
            return dt;
        }

        /// <summary>Writes the table's added, changed and deleted rows back to the table named by its TableName.</summary>
        public void UpdateDataTable(DataTable dt)
        {
            Run(conn =>
            {
                MySqlTransaction trans = conn.CurrentTransaction?.Transaction;
                using (MySqlDataAdapter da = new MySqlDataAdapter(new MySqlCommand("SELECT * FROM " + dt.TableName, conn.Connection, trans)))
                using (MySqlCommandBuilder builder = new MySqlCommandBuilder(da) { ConflictOption = ConflictOption.OverwriteChanges })
                {
                    da.InsertCommand = builder.GetInsertCommand();
                    da.UpdateCommand = builder.GetUpdateCommand();
                    da.DeleteCommand = builder.GetDeleteCommand();
                    da.InsertCommand.Transaction = da.UpdateCommand.Transaction = da.DeleteCommand.Transaction = trans;
                    return da.Update(dt);
                }
            });
        }
    }
}
