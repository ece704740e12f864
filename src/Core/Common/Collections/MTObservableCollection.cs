using System.Collections.ObjectModel;

namespace Melradex.Core.Common.Collections
{
    /// <summary>
    /// Observable collection of the MELRADEX view models.
    /// </summary>
    public class MTObservableCollection<T> : ObservableCollection<T>
    {
    }
}
