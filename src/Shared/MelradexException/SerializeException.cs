using System;

namespace Melradex.Shared.MelradexException
{
    /// <summary>
    /// Marked serializable so the error can cross serialization boundaries along with its base
    /// type.
    /// </summary>
    [Serializable]
    public class SerializeException :MelradexBaseException
    {
        /// <summary>
        /// Exception thrown when serialization or deserialization fails.
        /// </summary>
        /// <param name="message">The message.</param>
        public SerializeException(string message)
            :base(message)
        {
        }

        /// <summary>
        /// Wraps the lower-level error raised while serializing or deserializing, so its details
        /// stay available.
        /// </summary>
        public SerializeException(string message, Exception innerException)
            :base(message, innerException)
        {
        }

    }
}
