using System;
using System.Data.Common;
using System.Linq;
using Melradex.DataModel.EntitiesFramework.Core;

namespace Melradex.DataModel.EntitiesFramework
{
    /// <summary>
    /// SELECT columns FROM table [WHERE column = value].
    /// </summary>
    public class OrmQuery : OrmStatement
    {
        private readonly string _table;
        private string _columns = "*";

        internal OrmQuery(OrmSession session, string table) : base(session)
        {
            _table = table;
        }

        public OrmQuery Select(params Func<dynamic, object>[] columns)
        {
            _columns = string.Join(", ", columns.Select(OrmMember.NameOf));
            return this;
        }

        public OrmQuery Where(Func<dynamic, object> condition)
        {
            SetWhere(condition);
            return this;
        }

        /// <summary>
        /// The first row as an OrmRecord, read as dynamic (row.login_name), or null when there is
        /// none; a database error is thrown from here.
        /// </summary>
        public dynamic First()
        {
            try
            {
                using (DbDataReader reader = CreateCommand(() => "SELECT " + _columns + " FROM " + _table + WhereClause()).ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        return null;
                    }
                    var record = new OrmRecord();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        record[reader.GetName(i)] = reader.GetValue(i);
                    }
                    return record;
                }
            }
            catch (Exception ex)
            {
                LastException = ex;
                throw;
            }
        }
    }
}
