using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Melradex.DataModel.EntitiesFramework
{
    /// <summary>
    /// What queries and commands share: the session, the Where condition, the parameter values of
    /// the SQL being built and the command last run, which Dispose releases.
    /// </summary>
    public abstract class OrmStatement : IDisposable
    {
        private readonly List<object> _values = new List<object>();
        private OrmCondition _where;
        private DbCommand _command;

        internal OrmStatement(OrmSession session)
        {
            Session = session;
        }

        public Exception LastException { get; protected set; }

        internal OrmSession Session { get; }

        public void Dispose()
        {
            _command?.Dispose();
        }

        internal void SetWhere(Func<dynamic, object> condition)
        {
            _where = OrmMember.ConditionOf(condition);
        }

        /// <summary>
        /// The SQL text's marker for a value, which is added to the parameters.
        /// </summary>
        internal string Parameter(object value)
        {
            _values.Add(value);
            return Session.ParameterMarker(_values.Count - 1);
        }

        /// <summary>
        /// " WHERE column = marker", or nothing without a condition; built last, so its value is
        /// the last parameter.
        /// </summary>
        internal string WhereClause()
        {
            return _where == null ? "" : " WHERE " + _where.Column + " = " + Parameter(_where.Value);
        }

        /// <summary>
        /// Builds the SQL with fresh parameters and gives the command for it.
        /// </summary>
        internal DbCommand CreateCommand(Func<string> buildSql)
        {
            _values.Clear();
            string sql = buildSql();
            _command?.Dispose();
            _command = Session.CreateCommand(sql, _values);
            return _command;
        }
    }
}
