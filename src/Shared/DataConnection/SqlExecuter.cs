using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.SqlClient;
using Melradex.Shared.Log;
using MySqlConnector;

namespace Melradex.Shared.DataConnection
{
    /// <summary>
    /// The process's shared database connection.
    /// </summary>
    public sealed class SqlExecuter
    {
        private SqlExecuter()
        {
        }

        public static SqlExecuter Instance { get; } = new SqlExecuter();

        /// <summary>
        /// The connection last set; OrmExecuter's sessions without their own connection use it.
        /// </summary>
        internal DbConnection Connection { get; private set; }

        public bool Connected
        {
            get { return Connection != null && Connection.State == ConnectionState.Open; }
        }

        /// <summary>
        /// Replaces the connection by one opened for info. A failed open is logged and leaves
        /// Connected false, for the caller to check.
        /// </summary>
        public void SetConnectionInfoAndConnect(ConnectionInfo info)
        {
            Connection?.Dispose();
            Connection = CreateConnection(info);
            try
            {
                Connection.Open();
            }
            catch (Exception ex)
            {
                MELRADEXLogger.LogException("Cannot connect to " + info.Server, ex);
            }
        }

        /// <summary>
        /// A connection, not yet opened, to info's server and database with info's login.
        /// </summary>
        internal static DbConnection CreateConnection(ConnectionInfo info)
        {
            switch (info.DBMS)
            {
                case DatabaseType.MsSql:
                    return new SqlConnection(new SqlConnectionStringBuilder
                    {
                        DataSource = info.Server,
                        InitialCatalog = info.Database,
                        UserID = info.Login,
                        Password = info.Password
                    }.ConnectionString);
                case DatabaseType.MySql:
                    return new MySqlConnection(new MySqlConnectionStringBuilder
                    {
                        Server = info.Server,
                        Database = info.Database,
                        UserID = info.Login,
                        Password = info.Password
                    }.ConnectionString);
                default:
                    var odbc = new OdbcConnectionStringBuilder { Dsn = info.Server };
                    odbc["UID"] = info.Login;
                    odbc["PWD"] = info.Password;
                    return new OdbcConnection(odbc.ConnectionString);
            }
        }
    }
}
