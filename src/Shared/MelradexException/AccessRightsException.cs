using System;
// ReSharper disable UnusedMember.Global
// ReSharper disable UnusedParameter.Local

namespace Melradex.Shared.MelradexException
{
    /// <summary>
    /// MelradexBaseException - Gets thrown when a caller tries to access restricted code.
    ///           Probably indicates a bug in Payment App.
    /// </summary>
    [Serializable()]
    public class AccessRightsException : MelradexBaseException
    {
        
		/// <summary>
		/// Wraps the underlying error when access to restricted code fails because of another
		/// exception.
		/// </summary>
		public AccessRightsException(string message, Exception innerException) : base(message,innerException)
        {
        }

        /// <summary>
        /// Message-only form for when a caller reaches restricted code and no underlying exception
        /// exists.
        /// </summary>
        public AccessRightsException(string message) : base(message)
        {
        }

    }
}
