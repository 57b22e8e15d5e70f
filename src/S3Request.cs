using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
namespace Selrinor
{
	/// <summary>
	/// One signed request to S3.
	/// </summary>
	public class S3Request
	{
		private HTTPConnection _conn;
		private S3AuthorizationProvider _sap;

		private S3Request(HTTPConnection theConn, S3AuthorizationProvider theSAP) {
			_conn = theConn;
			_sap = theSAP;
		}

		/// <summary>
		/// Makes a request of http(s)://host[:port]path?query, with the query kept as it is escaped.
		/// </summary>
		/// <returns>The request; null with error set when no URI can be made of the parts.</returns>
		/// <param name="thePort">The port; null for the scheme's default.</param>
		/// <param name="theRequestHeaders">Headers to send besides those Execute sets; may be null.</param>
		public static S3Request New(String theMethod, String theHost, long? thePort, bool theUseSSL, String thePath, String theQuery, S3AuthorizationProvider theSAP, Dictionary<String, String> theRequestHeaders, ref FError error) {
			string uriString = (theUseSSL ? "https" : "http") + "://" + theHost + (thePort != null ? ":" + thePort : "") + thePath;
			if (!String.IsNullOrEmpty(theQuery)) {
				uriString += "?" + theQuery;
			}
			Uri uri;
			if (!Uri.TryCreate(uriString, UriKind.Absolute, out uri)) {
				error = new FError(S3Service.GetErrorDomain(), -1, "invalid URI " + uriString);
				return null;
			}
			HTTPConnection conn = new HTTPConnection(theMethod, uri);
			if (theRequestHeaders != null) {
				foreach (KeyValuePair<String, String> header in theRequestHeaders) {
					conn.SetRequestHeader(header.Key, header.Value);
				}
			}
			return new S3Request(conn, theSAP);
		}

		/// <summary>
		/// Signs and sends the request, and copies a successful response body to theResponseBody.
		/// </summary>
		/// <returns><c>true</c> on a 2xx status; <c>false</c> with error set otherwise, in S3Service's domain for an S3 error, with the HTTP status as code.</returns>
		/// <param name="theRequestBody">The stream to send theLength bytes of, from theOffset; null for no body.</param>
		/// <param name="theResponseBody">Where the response body goes; may be null.</param>
		/// <param name="theDTD">Asked before sending and told the bytes sent; may be null.</param>
		/// <param name="theOD">Asked first whether to go on; may be null.</param>
		public bool Execute(Stream theRequestBody, long theOffset, long theLength, Stream theResponseBody, DataTransferDelegate theDTD, OpDelegate theOD, ref FError error) {
			if (theOD != null && !theOD.OpShouldContinue(ref error)) {
				return false;
			}
			byte[] body = null;
			string contentSHA256 = SHA256Hash.HashData(new byte[0]);
			if (theRequestBody != null) {
				using (MemoryStream ms = new MemoryStream()) {
					if (!Streams.CopyFromStreamToStream(theRequestBody, theOffset, theLength, ms, ref error)) {
						return false;
					}
					ms.Position = 0;
					contentSHA256 = SHA256Hash.HashStream(ms);
					body = ms.ToArray();
				}
			}

			// The signer must get the same instant that x-amz-date carries.
			DateTime nowUtc = DateTime.UtcNow;
			_conn.SetRequestHeader("x-amz-date", nowUtc.ToString("yyyyMMddTHHmmssZ", CultureInfo.InvariantCulture));
			_conn.SetRequestHeader("x-amz-content-sha256", contentSHA256);
			String stringToSign = null;
			String canonicalRequest = null;
			if (!_sap.SetAuthorizationOnHTTPConnection(_conn, contentSHA256, nowUtc, ref stringToSign, ref canonicalRequest, ref error)) {
				return false;
			}

			if (theDTD != null && !theDTD.DataTransferShouldContinue(ref error)) {
				return false;
			}
			int statusCode = 0;
			Stream response = _conn.Send(body, ref statusCode, ref error);
			if (response == null) {
				return false;
			}
			using (response) {
				if (theDTD != null && !theDTD.DataTransferDidUploadBytes(body == null ? 0 : body.Length, ref error)) {
					return false;
				}
				if (statusCode >= 200 && statusCode < 300) {
					return theResponseBody == null || Streams.CopyFromStreamToStream(response, theResponseBody, ref error);
				}

				// S3 explains a failure in <Error><Code>…</Code><Message>…</Message></Error>.
				string message = "HTTP status " + statusCode;
				try {
					XmlDocument xd = new XmlDocument();
					xd.Load(response);
					XmlElement root = xd.DocumentElement;
					if (root["Code"] != null) {
						message = root["Code"].InnerText + ": " + (root["Message"] != null ? root["Message"].InnerText : "");
					}
				}
				catch (Exception) {
					// No XML error body: the status alone tells.
				}
				error = new FError(S3Service.GetErrorDomain(), statusCode, message);
				return false;
			}
		}
	}
}
