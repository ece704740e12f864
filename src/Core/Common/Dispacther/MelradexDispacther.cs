/*
 * Runs delegates on the dispatcher of the running WPF application. BeginInvoke queues the work and
 * returns at once, while both Invoke overloads block until the delegate has run on that
 * dispatcher's thread.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Melradex.Core.Common.Dispacther
{
    public class MelradexDispacther : IMelradexDispacther
    {
        #region IMelradexDispacther Members

        /// <summary>
        /// Application.Current is read afresh on every call. Outside a running application, or
        /// without its dispatcher, each method throws InvalidOperationException instead of running
        /// the delegate on the caller's thread.
        /// </summary>
        private Dispatcher CurrentDispatcher
        {
            get
            {
                if (Application.Current == null)
                {
                    throw new InvalidOperationException("You must call this method from within a running application!");
                }
                if (Application.Current.Dispatcher == null)
                {
                    throw new InvalidOperationException("You must call this method from within a running application with an active dispatcher!");
                }
                return Application.Current.Dispatcher;
            }
        }

        public DispatcherOperation BeginInvoke(Delegate method, params object[] args)
        {
            // Returns the DispatcherOperation, so callers can wait on the queued call or check its
            // status.
            return CurrentDispatcher.BeginInvoke(method, args);
        }

        public void Invoke(Action callBack)
        {
            CurrentDispatcher.Invoke(callBack);
        }

        public object Invoke(Delegate method, params object[] args)
        {
            return CurrentDispatcher.Invoke(method, args);
        }

        #endregion IMelradexDispacther Members
    }
}
