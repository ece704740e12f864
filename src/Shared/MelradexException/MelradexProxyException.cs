using System;

namespace Melradex.Shared.MelradexException
{
    [Serializable]
    public class MelradexProxyException :MelradexBaseException
    {
        /// <summary>
        /// Set only in a constructor; the overloads that take no code leave it at zero.
        /// </summary>
        private readonly int _errorCode;
        /// <summary>
        /// Exception from the communication layer. This is enough for errors that can't be negotiated with EFTPOS.
        /// </summary>
        /// <param name="message">The message.</param>
        public MelradexProxyException(string message) : this(message,0)
        {
        }

        /// <summary>
        /// Only overload that carries both a cause and a code; the others pass zero here or to the
        /// message-and-code overload.
        /// </summary>
        public MelradexProxyException(string message, Exception innerException, int errorCode) : base(message, innerException)
        {
            _errorCode = errorCode;
        }

        public MelradexProxyException(string message, Exception innerException) : this(message, innerException, 0)
        {
        }

        /// <summary>
        /// Use when the terminal reports a numeric code but no underlying exception exists.
        /// </summary>
        public MelradexProxyException(string message, int errorCode) : base(message)
        {
            _errorCode = errorCode;
        }

        /// <summary>
        /// Zero means no code was supplied, so callers cannot tell it apart from an explicit code
        /// of zero.
        /// </summary>
        public int ErrorCode => _errorCode;
    }
}
