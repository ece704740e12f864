using System.Collections.Generic;

namespace Melradex.Core.Common.Collections
{
    /// <summary>
    /// The primary key values of a record, by column name.
    /// </summary>
    public class PrimaryKeysCollection : Dictionary<string, object>
    {
    }
}
