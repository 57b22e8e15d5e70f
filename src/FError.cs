using System;
namespace Selrinor
{
	/// <summary>
	/// An error with the domain that made it, a code within that domain and a message.
	/// </summary>
	public class FError
	{
		private string _domain;
		private int _code;
		private string _message;

		/// <summary>
		/// Makes an error of the given domain, code and message.
		/// </summary>
		public FError(String theDomain, int theCode, String theMessage) {
			_domain = theDomain;
			_code = theCode;
			_message = theMessage;
		}
		/// <summary>
		/// The domain of the class that made the error, for example Streams.GetErrorDomain().
		/// </summary>
		public string Domain {
			get { return _domain; }
		}
		/// <summary>
		/// The code within the domain.
		/// </summary>
		public int Code {
			get { return _code; }
		}
		/// <summary>
		/// What went wrong.
		/// </summary>
		public string Message {
			get { return _message; }
		}
	}
}
