namespace Valnenix.PowerControls.Types.Exceptions {
	
	/// <summary>
	/// Datastore open exception
	/// </summary>
	public class DataStoreOpenException : System.Exception {
	
		/// <summary>
		/// Default constructor
		/// </summary>
		public DataStoreOpenException() {
		}

		/// <summary>
		/// Message constructor
		/// </summary>
		/// <param name="message">Message</param>
		public DataStoreOpenException(string message)
			: base(message) {
		}
		
		/// <summary>
		/// Message and inner exception constructor
		/// </summary>
		/// <param name="message">Message</param>
		/// <param name="innerException">Inner exception</param>
		public DataStoreOpenException(string message, System.Exception innerException)
			: base(message, innerException) {
		}
		
	}
}
