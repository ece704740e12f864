namespace Melradex.Shared.DataConnection
{
    /// <summary>
    /// The database systems a connection can reach; Watcom is reached through an ODBC DSN.
    /// </summary>
    public enum DatabaseType
    {
        MsSql,
        MySql,
        Watcom
    }
}
