using System;

namespace Melradex.Shared.MelradexException
{
    /// <summary>
    /// The TranslationException class is thrown when there is an exception in the Translation. This should be caught with a
    /// catch (TranslationException ex). To ensure only this exception is caught ensure it is caught BEFORE the base MelradexException
    /// when there are more then one catch blocks.
    /// </summary>
    [Serializable]
    public class TranslationException : MelradexBaseException
    {
        /// <summary>
        /// Keeps the original translation failure available through InnerException.
        /// </summary>
        public TranslationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Because this derives from MelradexBaseException, a catch block for the base type placed
        /// earlier would take this exception first.
        /// </summary>
        public TranslationException(string message)
            : base(message)
        {
        }
    }
}
