using System.Windows.Controls;
using System.Windows;


namespace Melradex.Core.Common.MVVM {
	/// <summary>MVVM Framework provides support for designing and building 
	/// Windows Presentation Foundation (WPF) applications with a strong emphasis on 
	/// testability and customizable user interfaces.</summary>
	/// <summary>The MVVM framework implements the Model-View-ViewModel 
	/// design pattern for a WPF application.</summary>
	public static class Synergy {
		#region Public methods


		/// <summary>Global access to MessagesManager functionalities.</summary>
		public static MessagesManager MessagesManager {
			get { return messagesManager; }
		}

		#endregion

		/// <summary>
		/// One hub for the whole process; every caller of Synergy.MessagesManager shares its
		/// registrations.
		/// </summary>
		private static readonly MessagesManager messagesManager = new MessagesManager();

		/// <summary>
		/// This method will check if the element is loaded.
		/// </summary>
		/// <param name="element">The element need to checked if loaded</param>
		/// <returns>bool indecates if the element is loaded or not</returns>
		internal static bool IsElementLoaded(FrameworkElement element) {
			return element.IsLoaded;
		}

	}
}
