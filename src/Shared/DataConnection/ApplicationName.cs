namespace Melradex.Shared.DataConnection
{
    /// <summary>
    /// The application a connection is opened for.
    /// </summary>
    public enum ApplicationName
    {
        Melradex
    }
}
