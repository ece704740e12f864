using System;

namespace Melradex.Services
{
    /// <summary>
    /// The arguments of a service call, in the order the caller gave them.
    /// </summary>
    public class ServiceEventArgs : EventArgs
    {
        private readonly object[] _arguments;

        public ServiceEventArgs(params object[] arguments)
        {
            _arguments = arguments ?? new object[0];
        }

        public int Count
        {
            get { return _arguments.Length; }
        }

        public object this[int index]
        {
            get { return _arguments[index]; }
        }
    }
}
