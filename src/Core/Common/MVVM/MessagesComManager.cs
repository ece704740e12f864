/*
 * Lets COM clients take part in Synergy.MessagesManager messaging. Constructing an instance
 * registers it with the manager, and SendMessage passes a message and its parameter string on to
 * the manager's registrants. The manager delivers messages back through SendComMessage, which
 * raises the event as key and value arrays. Dispose unregisters the instance.
 */
using System.Runtime.InteropServices;

namespace Melradex.Core.Common.MVVM
{    
    public delegate void NotifyEvent(string message, ref string[] parameterKeys, ref string[] parameterValues);

    /// <summary>
    /// With ClassInterfaceType.None, COM sees only the implemented interfaces, and
    /// IMessageNotifyEvent is the source interface through which COM sinks receive the event.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IMessageNotifyEvent))]
    public class MessagesComManager : IMessegesManager, System.IDisposable
    {                        
        public event NotifyEvent MessegesManagerEvent;

        #region Construction

        public MessagesComManager()
        {            
            Synergy.MessagesManager.RegisterComManager(this);
        }

        #endregion

        #region ICom Interface Methods

        public void SendMessage(string message, string parameters)
        {           
            Synergy.MessagesManager.NotifyRegistrants(message, parameters);
        }

        #endregion

        #region Disposable Methods                
      
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        internal void Dispose(bool isDisposing)
        {
            // Unregisters only when isDisposing is true, as it is from Dispose().
            if (isDisposing)            
                Synergy.MessagesManager.UnRegisterComManager(this);            
        }
        #endregion

        #region Internal Methods

        internal void SendComMessage(string message, string[] parameterKeys, string[] parameterValues)
        {
            // When no handler is attached, the message is dropped.
            if (MessegesManagerEvent != null)
                MessegesManagerEvent(message, ref parameterKeys, ref parameterValues);
        }

        #endregion
    }
}
