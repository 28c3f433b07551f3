using System;
using System.Data.OracleClient;

namespace Beltezo.FrameWork.Database
{
    public static class OracleConnect
    {
        /// <summary>
        /// The connection string: the setting BELTEZO_DB, else the local server that db/start starts
        /// (port BELTEZO_DB_PORT, default 3306; default database zyhygiene, which holds the sequences).
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                string setting = Environment.GetEnvironmentVariable("BELTEZO_DB");
                if (!string.IsNullOrEmpty(setting)) return setting;
                string port = Environment.GetEnvironmentVariable("BELTEZO_DB_PORT");
                return "Server=127.0.0.1;Port=" + (string.IsNullOrEmpty(port) ? "3306" : port)
                    + ";User ID=root;Database=zyhygiene";
            }
        }

        /// <summary>A new, opened connection.</summary>
        public static OracleConnection Connect()
        {
            OracleConnection conn = new OracleConnection(ConnectionString);
            conn.Open();
            return conn;
        }
    }
}
