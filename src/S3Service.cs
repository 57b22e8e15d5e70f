using System;
namespace Selrinor
{
	/// <summary>
	/// The S3 service; here only the error domain of S3 errors.
	/// </summary>
	public static class S3Service
	{
		/// <summary>
		/// The domain of errors that S3 requests and listings make.
		/// </summary>
		public static String GetErrorDomain() {
			return "S3ServiceErrorDomain";
		}
	}
}
