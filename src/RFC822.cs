using System;
using System.Globalization;
namespace Selrinor
{
	/// <summary>
	/// Reads the dates that S3 sends: ISO 8601 in listings, RFC 822 in headers.
	/// </summary>
	public static class RFC822
	{
		private static readonly string[] FORMATS = {
			"yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK",
			"ddd, dd MMM yyyy HH:mm:ss 'GMT'",
		};

		/// <summary>
		/// The domain of errors that reading a date makes.
		/// </summary>
		public static String GetErrorDomain() {
			return "RFC822ErrorDomain";
		}

		/// <summary>
		/// Reads a date such as 2020-01-02T03:04:05.000Z or Thu, 02 Jan 2020 03:04:05 GMT.
		/// </summary>
		/// <returns><c>true</c> with theDate set in UTC, <c>false</c> with error set when the text is neither form.</returns>
		public static bool DateFromString(String theString, ref DateTime theDate, ref FError error) {
			DateTime parsed;
			if (!DateTime.TryParseExact(theString, FORMATS, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out parsed)) {
				error = new FError(RFC822.GetErrorDomain(), -1, "invalid date: " + theString);
				return false;
			}
			theDate = parsed;
			return true;
		}
	}
}
