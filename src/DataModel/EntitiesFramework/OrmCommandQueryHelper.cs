using System;

namespace Melradex.DataModel.EntitiesFramework
{
    /// <summary>
    /// Starts queries on a session.
    /// </summary>
    public static class OrmCommandQueryHelper
    {
        public static OrmQuery From(OrmSession session, Func<dynamic, object> table)
        {
            return session.From(table);
        }
    }
}
