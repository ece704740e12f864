using System;

namespace Melradex.Shared.MelradexException
{
    /// <summary>
    /// Base of every MELRADEX exception, so callers can catch the whole family with one catch
    /// (MelradexBaseException ex) placed after the more specific ones.
    /// </summary>
    [Serializable]
    public class MelradexBaseException : Exception
    {
        public MelradexBaseException()
        {
        }

        public MelradexBaseException(string message) : base(message)
        {
        }

        public MelradexBaseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
