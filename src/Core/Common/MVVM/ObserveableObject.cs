using System.ComponentModel;

namespace Melradex.Core.Common.MVVM
{
    /// <summary>
    /// Base of the view models: tells bindings when a property has changed.
    /// </summary>
    public class ObserveableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
