using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Odbc;

namespace Melradex.DataModel.EntitiesFramework
{
    /// <summary>
    /// Queries and commands on one connection, inside its transaction while one is open. Tables
    /// and columns are named by lambdas over dynamic (x => x.project), conditions likewise
    /// (x => x.proj_id == id); compared and written values go to the database as parameters.
    /// </summary>
    public class OrmSession
    {
        private readonly DbConnection _connection;
        private DbTransaction _transaction;

        internal OrmSession(DbConnection connection)
        {
            _connection = connection;
        }

        public void DbOpen()
        {
            _connection.Open();
        }

        public void DbClose()
        {
            _connection.Close();
        }

        public void TransactionStart()
        {
            _transaction = _connection.BeginTransaction();
        }

        public void TransactionCommit()
        {
            _transaction.Commit();
            _transaction.Dispose();
            _transaction = null;
        }

        /// <summary>
        /// Rolls the open transaction back; with none open it does nothing.
        /// </summary>
        public void TransactionAbort()
        {
            if (_transaction == null)
            {
                return;
            }
            _transaction.Rollback();
            _transaction.Dispose();
            _transaction = null;
        }

        public OrmQuery From(Func<dynamic, object> table)
        {
            return new OrmQuery(this, OrmMember.NameOf(table));
        }

        public OrmCommand Update(Func<dynamic, object> table)
        {
            return new OrmCommand(this, OrmMember.NameOf(table), null);
        }

        public OrmCommand Raw(string sql)
        {
            return new OrmCommand(this, null, sql);
        }

        /// <summary>
        /// The marker of the index-th parameter in the SQL text: ODBC takes '?' in order.
        /// </summary>
        internal string ParameterMarker(int index)
        {
            return _connection is OdbcConnection ? "?" : "@p" + index;
        }

        internal DbCommand CreateCommand(string sql, IList<object> values)
        {
            DbCommand command = _connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = _transaction;
            for (int i = 0; i < values.Count; i++)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }
    }
}
