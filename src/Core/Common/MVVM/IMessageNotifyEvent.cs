using System.Runtime.InteropServices;

namespace Melradex.Core.Common.MVVM
{
    /// <summary>
    /// COM source interface of MessagesComManager: its member matches the MessegesManagerEvent
    /// event, with NotifyEvent's signature.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IMessageNotifyEvent
    {
        void MessegesManagerEvent(string message, ref string[] parameterKeys, ref string[] parameterValues);
    }
}
