using System;

namespace Melradex.Shared.MelradexException
{
    /// <summary>
    /// Serializable so a fatal runtime error can be carried across serialization boundaries.
    /// </summary>
    [Serializable]
    public class MelradexRuntimeException :MelradexBaseException
    {
        /// <summary>
        /// Exception thrown at a fatal event within the normal execution of MELRADEX.
        /// </summary>
        /// <param name="message">The message.</param>
        public MelradexRuntimeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Use for fatal events that have no underlying exception to wrap.
        /// </summary>
        public MelradexRuntimeException(string message)
            : base(message)
        {
        }
    }
}
