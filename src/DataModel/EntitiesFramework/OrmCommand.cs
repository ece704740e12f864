using System;
using System.Collections.Generic;
using System.Linq;

namespace Melradex.DataModel.EntitiesFramework
{
    /// <summary>
    /// UPDATE table SET column = value, ... [WHERE column = value], or a raw SQL statement.
    /// </summary>
    public class OrmCommand : OrmStatement
    {
        private readonly string _table;
        private readonly string _sql;
        private readonly List<KeyValuePair<string, object>> _columns = new List<KeyValuePair<string, object>>();

        internal OrmCommand(OrmSession session, string table, string sql) : base(session)
        {
            _table = table;
            _sql = sql;
        }

        public OrmCommand Column(Func<dynamic, object> column, object value)
        {
            _columns.Add(new KeyValuePair<string, object>(OrmMember.NameOf(column), value));
            return this;
        }

        public OrmCommand Where(Func<dynamic, object> condition)
        {
            SetWhere(condition);
            return this;
        }

        /// <summary>
        /// Runs the statement; a database error is kept in LastException instead of thrown.
        /// </summary>
        public void Execute()
        {
            LastException = null;
            try
            {
                CreateCommand(() => _sql ?? "UPDATE " + _table + " SET "
                    + string.Join(", ", _columns.Select(c => c.Key + " = " + Parameter(c.Value))) + WhereClause())
                    .ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                LastException = ex;
            }
        }
    }
}
