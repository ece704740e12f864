using System;
using System.Collections.Generic;
using System.Dynamic;

namespace Melradex.DataModel.EntitiesFramework.Core
{
    /// <summary>
    /// One row: its values by column name, ignoring case, through the indexer or as dynamic
    /// members (row.login_name).
    /// </summary>
    public class OrmRecord : DynamicObject
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string column]
        {
            get { return _values[column]; }
            set { _values[column] = value; }
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            return _values.TryGetValue(binder.Name, out result);
        }
    }
}
