using Melradex.Shared.DataConnection;

namespace Melradex.DataModel.EntitiesFramework
{
    /// <summary>
    /// Gives a session on a database connection: the shared one of SqlExecuter.Instance, or one
    /// of its own, which the session's DbOpen opens and DbClose closes.
    /// </summary>
    public class OrmExecuter
    {
        private readonly OrmSession _session;

        /// <summary>
        /// Works on SqlExecuter.Instance's open connection.
        /// </summary>
        public OrmExecuter()
        {
            _session = new OrmSession(SqlExecuter.Instance.Connection);
        }

        public OrmExecuter(ConnectionInfo connectionInfo)
        {
            _session = new OrmSession(SqlExecuter.CreateConnection(connectionInfo));
        }

        public OrmSession Session
        {
            get { return _session; }
        }

        public OrmSession TemporarySession
        {
            get { return _session; }
        }
    }
}
