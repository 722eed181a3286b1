using System;

namespace FactoryIO.Scripting {
	/// <summary>
	/// The <see cref="EventArgs"/> used to pass a license message to the user.
	/// </summary>
	public class LicenseMessageEventArgs : EventArgs {

		/// <summary>
		/// Initializes a new instance of the <see cref="LicenseMessageEventArgs"/> class.
		/// </summary>
		/// <param name="message">The license message.</param>
		public LicenseMessageEventArgs(string message) {
			// Stored as given, with no null check; the private setter means no other code outside
			// this class can change it.
			Message = message;
		}

		/// <summary>
		/// Gets the license message.
		/// </summary>
		/// <value>
		/// The license message.
		/// </value>
		public string Message { get; private set; }
	}
}
