using System;

namespace Melradex.Shared.DataConnection
{
    /// <summary>
    /// What a connection is opened with: the database system, server (the DSN for Watcom),
    /// database and login, and the project context it serves.
    /// </summary>
    public class ConnectionInfo
    {
        public ConnectionInfo(ApplicationName application, DatabaseType dbms, string server, string database,
                              string login, string password, string plant, string area, string unit,
                              string schema, string engProjId, string projectId)
        {
            Application = application;
            DBMS = dbms;
            Server = server;
            Database = database;
            Login = login;
            Password = password;
            Plant = plant;
            Area = area;
            Unit = unit;
            Schema = schema;
            EngProjId = engProjId;
            ProjectId = projectId;
        }

        public ApplicationName Application { get; }

        public DatabaseType DBMS { get; }

        public string Server { get; }

        public string Database { get; }

        public string Login { get; }

        public string Password { get; }

        public string Plant { get; }

        public string Area { get; }

        public string Unit { get; }

        public string Schema { get; }

        public string EngProjId { get; }

        public string ProjectId { get; }

        /// <summary>
        /// Reads the DBMS value of intools.ini: MSSQL, MYSQL or ODBC (Watcom), in any case and with
        /// surrounding blanks; any other value throws ArgumentException.
        /// </summary>
        public static DatabaseType ConvertDbmsStringToType(string dbms)
        {
            switch ((dbms ?? "").Trim().ToUpperInvariant())
            {
                case "MSSQL":
                    return DatabaseType.MsSql;
                case "MYSQL":
                    return DatabaseType.MySql;
                case "ODBC":
                    return DatabaseType.Watcom;
                default:
                    throw new ArgumentException(string.Format("Unknown DBMS '{0}'", dbms), "dbms");
            }
        }
    }
}
