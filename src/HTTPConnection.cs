using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
namespace Selrinor
{
	/// <summary>
	/// One HTTP request over System.Net: its method, URI and headers, and the call that sends it.
	/// </summary>
	public class HTTPConnection
	{
		// Redirects are not followed: the request is signed for its own host.
		private static readonly HttpClient CLIENT = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

		private string _method;
		private Uri _uri;
		private Dictionary<string, string> _requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Makes a request of the given method and URI, with a Host header of the URI's host and port.
		/// </summary>
		public HTTPConnection(String theMethod, Uri theURI) {
			_method = theMethod;
			_uri = theURI;
			_requestHeaders["Host"] = theURI.Authority;
		}

		/// <summary>
		/// The domain of errors that sending a request makes.
		/// </summary>
		public static String GetErrorDomain() {
			return "HTTPConnectionErrorDomain";
		}

		/// <summary>
		/// The HTTP method, for example GET.
		/// </summary>
		public string Method {
			get { return _method; }
		}

		/// <summary>
		/// The URI the request is sent to.
		/// </summary>
		public Uri URI {
			get { return _uri; }
		}

		/// <summary>
		/// The names of all request headers, Host among them.
		/// </summary>
		public ICollection<String> GetRequestHeaderKeys() {
			return _requestHeaders.Keys;
		}

		/// <summary>
		/// The value of the named request header.
		/// </summary>
		public String GetRequestHeader(String theName) {
			return _requestHeaders[theName];
		}

		/// <summary>
		/// Sets a request header, replacing one of the same name in any case.
		/// </summary>
		public void SetRequestHeader(String theName, String theValue) {
			_requestHeaders[theName] = theValue;
		}

		/// <summary>
		/// Sends the request with the headers as they are and the body, when given.
		/// </summary>
		/// <returns>The response body, which the caller disposes, with outStatusCode set; null with error set when no response came.</returns>
		public Stream Send(byte[] theBody, ref int outStatusCode, ref FError error) {
			try {
				HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(_method), _uri);
				if (theBody != null) {
					request.Content = new ByteArrayContent(theBody);
				}
				foreach (KeyValuePair<string, string> header in _requestHeaders) {
					// Content headers such as Content-Type belong to the body.
					if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null) {
						request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}
				HttpResponseMessage response = CLIENT.Send(request, HttpCompletionOption.ResponseHeadersRead);
				outStatusCode = (int)response.StatusCode;
				return response.Content.ReadAsStream();
			}
			catch (Exception e) {
				error = new FError(HTTPConnection.GetErrorDomain(), -1, e.Message);
				return null;
			}
		}
	}
}
