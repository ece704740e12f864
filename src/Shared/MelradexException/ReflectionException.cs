using System;
// ReSharper disable UnusedMember.Global
// ReSharper disable UnusedParameter.Local

namespace Melradex.Shared.MelradexException
{
    /// <summary>
    /// Exception thrown to reflection code.
    /// </summary>
    [Serializable]
    public class ReflectionException : MelradexBaseException
    {
        /// <summary>
        /// Keeps the original failure reachable through InnerException when a reflection call fails
        /// on another error.
        /// </summary>
        public ReflectionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Use when there is no underlying exception to wrap.
        /// </summary>
        public ReflectionException(string message)
            : base(message)
        {
        }
    }
}
