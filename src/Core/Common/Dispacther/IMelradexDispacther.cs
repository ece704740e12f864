using System;
using System.Windows.Threading;

namespace Melradex.Core.Common.Dispacther
{
    /// <summary>
    /// Runs calls on the dispatcher of the running WPF application.
    /// </summary>
    public interface IMelradexDispacther
    {
        DispatcherOperation BeginInvoke(Delegate method, params object[] args);

        void Invoke(Action callBack);

        object Invoke(Delegate method, params object[] args);
    }
}
