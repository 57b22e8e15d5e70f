using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Net;
using System.Xml;
using System.Security.Cryptography;

namespace Selrinor
{
	/// <summary>
	/// Lists all versions of all items rooted at a given path, with version ids.
	/// </summary>
	public class S3VersionLister
	{

		private string _host;
		private long? _port;
		private bool _useSSL;
		private string _path;
		private string _delimiter;

		private bool _usePathStyle;
		private string _s3BucketName;
		private string _s3Path;
		private string _escapedS3ObjectPathPrefix;
		private S3AuthorizationProvider _sap;


		private bool _isTruncated;
		private string _keyMarker;
		private string _versionIdMarker;

		public S3VersionLister(S3AuthorizationProvider theSAP, string theHost, long? thePort, bool theUseSSL, string thePath, string theDelimiter, bool theUsePathStyle) {
			_sap = theSAP;
			_host = theHost;
			_port = thePort;
			_useSSL = theUseSSL;
			_path = thePath;
			_delimiter = theDelimiter;

			_usePathStyle = theUsePathStyle;

			// Starts true so the loop in GetItemsByName fetches at least one page; GetNextPage
			// sets it from each response.
			_isTruncated = true;
		}
		public Dictionary<String, Item> GetItemsByName(bool theIncludeDeletedItems, OpDelegate theOD, ref FError error) {
			// The path is "/bucket/prefix". For example, "/photos/2020/" gives the bucket "photos"
			// and the prefix "2020/".
			if (!_path.StartsWith("/")) {
				error = new FError(S3Service.GetErrorDomain(), -1, "path must start with '/'");
				return null;
			}

			//get s3 bucket name from first part of path after '/'
			string pathWithoutSlash = _path.Substring(1);
			int firstSlashIndex = pathWithoutSlash.IndexOf('/');
			// A path with no second '/' has no object prefix, so it is rejected rather than
			// listing the whole bucket.
			if (firstSlashIndex < 0) {
				error = new FError(S3Service.GetErrorDomain(), -1, "path must contain S3 bucket name plus object path");
				return null;
			}
			_s3BucketName = pathWithoutSlash.Substring(0, firstSlashIndex);
			_s3Path = "/" + _s3BucketName + "/";

			//strip off the leading '/' and the bucket name
			string s3ObjectPathPrefix = pathWithoutSlash.Substring(firstSlashIndex + 1);
			// The prefix is escaped once here and reused for every page request.
			_escapedS3ObjectPathPrefix = Uri.EscapeDataString(s3ObjectPathPrefix);

			Dictionary<String, Item> ret = new Dictionary<string, Item>();
			// Stops when a response is not truncated. A failed page discards everything gathered
			// so far and returns null, with error set by GetNextPage.
			while (_isTruncated) {
				Dictionary<String, Item> nextPageItemsByName = GetNextPage(theOD, ref error);
				if (nextPageItemsByName == null) {
					ret = null;
					break;
				}
				foreach (Item item in nextPageItemsByName.Values) {
					// When a name appears again on a later page, the entry from the earlier page
					// is kept and the later page's version ids, which S3 lists after the newer
					// ones, go before its own.
					if (!ret.ContainsKey(item.Name)) {
						ret.Add(item.Name, item);
					}
					else {
						ret[item.Name].VersionIds = (item.VersionIds + " " + ret[item.Name].VersionIds).Trim();
					}
				}
			}
			if (ret != null && !theIncludeDeletedItems) {
				ret = ret.Values.Where(item => !item.IsDeleted).ToDictionary(item => item.Name);
			}
			return ret;
		}


		private Dictionary<String, Item> GetNextPage(OpDelegate theOD, ref FError error) {
			StringBuilder queryB = new StringBuilder();
			// "versions" has no value; the canonical query builder signs it as "versions=".
			queryB.Append("versions");
			queryB.Append("&prefix=");
			queryB.Append(_escapedS3ObjectPathPrefix);
			if (_delimiter != null) {
				queryB.Append("&delimiter=");
				queryB.Append(Uri.EscapeDataString(_delimiter));
			}
			if (_keyMarker !=null) {
				queryB.Append("&key-marker=");
				queryB.Append(Uri.EscapeDataString(_keyMarker));
			}
			if (!String.IsNullOrEmpty(_versionIdMarker)) {
				queryB.Append("&version-id-marker=");
				queryB.Append(Uri.EscapeDataString(_versionIdMarker));
			}
			queryB.Append("&max-keys=");
			// At most 500 entries per page; larger listings take more requests.
			queryB.Append(500);

			string host = _host;
			string path = "/" + _s3BucketName + "/";
			// Virtual-hosted style puts the bucket in the host name, so the path becomes "/".
			if (!_usePathStyle) {
				host = _s3BucketName + "." + _host;
				path = "/";
			}
			S3Request s3r = S3Request.New("GET", host, _port, _useSSL, path, queryB.ToString(), _sap, null, ref error);
			if (s3r == null) {
				return null;
			}

			using (MemoryStream ms = new MemoryStream()) {
				if (!s3r.Execute(null, 0, 0, ms, null, theOD, ref error)) {
					return null;
				}

				XmlDocument xd = new XmlDocument();
				try {
					// Execute leaves the stream positioned at its end, so it must be rewound
					// before parsing.
					ms.Position = 0;
					xd.Load(ms);
				}
				catch (Exception e) {
					error = new FError(S3Service.GetErrorDomain(), -1, "error parsing ListObjects XML response: " + e.Message);
					return null;
				}

				XmlNamespaceManager nsmgr = new XmlNamespaceManager(xd.NameTable);
				// Response elements live in this namespace; XPath without the "a" prefix would
				// match nothing.
				nsmgr.AddNamespace("a", "http://s3.amazonaws.com/doc/2006-03-01/");

				XmlNodeList nlist = xd.SelectNodes("//a:ListVersionsResult/a:IsTruncated", nsmgr);
				// A missing IsTruncated element is treated as the last page, which ends the paging
				// loop.
				if (nlist.Count == 0) {
					_isTruncated = false;
				}
				else {
					_isTruncated = nlist.Item(0).InnerText.Equals("true");
				}

				// Markers are only overwritten when present, so a page without them keeps the
				// previous values; a new key marker drops the old version id marker, which
				// belongs to the old key marker.
				nlist = xd.SelectNodes("//a:ListVersionsResult/a:NextKeyMarker", nsmgr);
				if (nlist.Count > 0) {
					_keyMarker = nlist[0].InnerText;
					_versionIdMarker = null;
				}
				nlist = xd.SelectNodes("//a:ListVersionsResult/a:NextVersionIdMarker", nsmgr);
				if (nlist.Count > 0) {
					_versionIdMarker = nlist[0].InnerText;
				}

				Dictionary<String, Item> newItemsByName = new Dictionary<string, Item>();

				XmlNodeList commonPrefixNodeList = xd.SelectNodes("//a:ListVersionsResult/a:CommonPrefixes/a:Prefix", nsmgr);
				foreach (XmlNode xn in commonPrefixNodeList) {
					string itemName = xn.InnerText;
					// Drops the trailing delimiter character, so the last path component is the
					// folder name.
					itemName = itemName.Substring(0, itemName.Length - 1); // remove trailing '/'

					Item item = new Item();
					item.Name = Strings.GetLastPathComponent(itemName);
					item.IsDirectory = true;

					// Folder entries are keyed by last component; an object of the same name
					// overwrites them later in this method.
					newItemsByName[item.Name] = item;
				}

				XmlNodeList objectNodeList = xd.SelectNodes("//a:ListVersionsResult/a:Version", nsmgr);
				Dictionary<string, List<Item>> itemsByName = new Dictionary<string, List<Item>>();
				foreach (XmlNode xn in objectNodeList) {
					Item item = new Item();
					item.IsDirectory = false;
					string itemPath = xn["Key"].InnerText;
					string longItemPath = "/" + _s3BucketName + "/" + itemPath;
					item.Name = Strings.GetLastPathComponent(longItemPath);

					string modDateString = xn["LastModified"].InnerText;
					// UtcNow is only an initial value; on a parse failure the whole page is
					// abandoned with error set.
					DateTime modDateUTC = DateTime.UtcNow;
					if (!RFC822.DateFromString(modDateString, ref modDateUTC, ref error)) {
						return null;
					}
					item.FileLastModifiedUtc = modDateUTC;

					string sizeString = xn["Size"].InnerText;
					item.FileSize = (ulong)Convert.ToInt64(sizeString);

					// Versions without a StorageClass element are reported as STANDARD.
					string sc = "STANDARD";
					if (xn["StorageClass"] != null) {
						sc = xn["StorageClass"].InnerText;
					}
					item.StorageClass = sc;

					string etagString = xn["ETag"].InnerText;
					if (etagString != null) {
						// ETags arrive quoted, so "\"abc\"" becomes "md5:abc".
						if (etagString.StartsWith("\"") && etagString.EndsWith("\"")) {
							etagString = etagString.Substring(1, etagString.Length - 2);
						}
						item.Checksum = "md5:" + etagString;
					}

					if (xn["VersionId"] != null) {
						string vid = xn["VersionId"].InnerText;
						// The literal version id "null" marks an unversioned object; VersionIds is
						// left unset for it.
						if (vid != "null") {
							item.VersionIds = vid;
						}
					}

					item.IsDeleted = false;

					if (!itemsByName.ContainsKey(item.Name)) {
						itemsByName[item.Name] = new List<Item>();
					}
					itemsByName[item.Name].Add(item);
				}

				// Delete markers carry no size, ETag or storage class, only a name, date and
				// version id.
				XmlNodeList deleteMarkerNodeList = xd.SelectNodes("//a:ListVersionsResult/a:DeleteMarker", nsmgr);
				foreach (XmlNode xn in deleteMarkerNodeList) {
					Item item = new Item();
					item.IsDirectory = false;
					string itemPath = xn["Key"].InnerText;
					string longItemPath = "/" + _s3BucketName + "/" + itemPath;
					item.Name = Strings.GetLastPathComponent(longItemPath);

					string modDateString = xn["LastModified"].InnerText;
					DateTime modDateUTC = DateTime.UtcNow;
					if (!RFC822.DateFromString(modDateString, ref modDateUTC, ref error)) {
						return null;
					}

					string vid = xn["VersionId"].InnerText;
					if (vid != "null") {
						item.VersionIds = vid;
					}
					item.FileLastModifiedUtc = modDateUTC;
					item.IsDeleted = true;
					if (!itemsByName.ContainsKey(item.Name)) {
						itemsByName[item.Name] = new List<Item>();
					}
					itemsByName[item.Name].Add(item);
				}

				// find latest item, set versionIds, isDeleted
				foreach (string itemName in itemsByName.Keys) {
					List<Item> itemsFound = itemsByName[itemName];
					// Ascending by modification time, so the first entry is the earliest. Each later
					// entry takes the version ids gathered so far before its own, space-separated in
					// time order, so the latest keeps its size, date, checksum, storage class and
					// IsDeleted. For example, v1 (put), v2 (delete) gives "v1 v2" with IsDeleted true.
					itemsFound.Sort((Item a, Item b) => a.FileLastModifiedUtc.CompareTo(b.FileLastModifiedUtc));
					Item newestItem = null;
					foreach (Item itemFound in itemsFound) {
						if (newestItem == null) {
							newestItem = itemFound;
						}
						else {
							if (newestItem.VersionIds.Length != 0) {
								itemFound.VersionIds = newestItem.VersionIds + " " + itemFound.VersionIds;
							}
							newestItem = itemFound;
						}
					}

					// One merged entry per name; this replaces a folder entry with the same name
					// from this page.
					newItemsByName[newestItem.Name] = newestItem;

				}

				return newItemsByName;
			}
		}
	}

	public class SHA256Hash
    {
		public SHA256Hash() {
		}
		public static byte[] ComputeHash(byte[] data) {
			using (var sha256 = new SHA256Managed()) {
				return sha256.ComputeHash(data);
			}
		}

		public static String HashData(byte[] data) {
			byte[] hash = SHA256Hash.ComputeHash(data);
			return Strings.HexStringWithBytes(hash);
		}

		public static String HashStream(MemoryStream stream) {
			using (var sha256 = new SHA256Managed()) {
				var hashBytes = sha256.ComputeHash(stream);
				return Strings.HexStringWithBytes(hashBytes);
			}
		}
	}

	/// <summary>
	/// Provides the Authorization HTTP request header according to AWS specification Signature Version 4.
	/// </summary>
	public class SignatureV4AuthorizationProvider : S3AuthorizationProvider
    {
		private string _accessKey;
		private string _secretKey;
		private string _regionName;
		private Dictionary<string, byte[]> _signingKeysByDateString = new Dictionary<string, byte[]>();

		public SignatureV4AuthorizationProvider(string theAccessKey, string theSecretKey, string theRegionName) {
			_accessKey = theAccessKey;
			_secretKey = theSecretKey;
			_regionName = theRegionName;
		}
		public int GetSignatureVersion() {
			return 4;
		}
		public bool SetAuthorizationOnHTTPConnection(HTTPConnection theConn, string theContentSHA256, DateTime theNowUtc, ref String outStringToSign, ref String outCanonicalRequest, ref FError error) {

			String signedHeaders = null;
			String canonicalRequest = CanonicalRequest(theConn, theContentSHA256, ref signedHeaders);
			outCanonicalRequest = canonicalRequest;
			String stringToSign = StringToSign(theConn, canonicalRequest, theContentSHA256, theNowUtc);
			outStringToSign = stringToSign;

			// The credential scope date must be the UTC date of the request, in invariant-culture
			// yyyyMMdd form.
			string dateString = theNowUtc.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
			byte[] signingKey = null;
			// The signing key depends only on the date, so it is derived once per day and cached.
			// The lock guards the cache against concurrent requests on one provider.
			lock (_signingKeysByDateString) {
				if (!_signingKeysByDateString.ContainsKey(dateString)) {
					signingKey = MakeSigningKey(dateString);
					_signingKeysByDateString.Add(dateString, signingKey);
				}
				else {
					signingKey = _signingKeysByDateString[dateString];
				}
			}

			byte[] hash = null;
			using (System.Security.Cryptography.HMACSHA256 hmac = new System.Security.Cryptography.HMACSHA256(signingKey)) {
				hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign));
			}
			string signatureString = Strings.HexStringWithBytes(hash);

			// The credential scope here must match the one built in StringToSign, or the signature
			// will not verify.
			string authString = "AWS4-HMAC-SHA256 Credential=" + _accessKey + "/" + dateString + "/" + _regionName + "/s3/aws4_request,SignedHeaders=" + signedHeaders + ",Signature=" + signatureString;
			theConn.SetRequestHeader("Authorization", authString);

			return true;
		}
		private byte[] MakeSigningKey(string theDateString) {
			// Each HMAC step keys the next: secret, then date, then region, then service, then
			// "aws4_request".
			string initialKey = "AWS4" + _secretKey;

			byte[] dateKey = null;
			using (System.Security.Cryptography.HMACSHA256 hmac = new System.Security.Cryptography.HMACSHA256(Encoding.UTF8.GetBytes(initialKey))) {
				dateKey = hmac.ComputeHash(Encoding.UTF8.GetBytes(theDateString));
			}

			byte[] dateRegionKey = null;
			using (System.Security.Cryptography.HMACSHA256 hmac = new System.Security.Cryptography.HMACSHA256(dateKey)) {
				dateRegionKey = hmac.ComputeHash(Encoding.UTF8.GetBytes(_regionName));
			}

			byte[] dateRegionServiceKey = null;
			using (System.Security.Cryptography.HMACSHA256 hmac = new System.Security.Cryptography.HMACSHA256(dateRegionKey)) {
				dateRegionServiceKey = hmac.ComputeHash(Encoding.UTF8.GetBytes("s3"));
			}

			byte[] signingKey = null;
			using (System.Security.Cryptography.HMACSHA256 hmac = new System.Security.Cryptography.HMACSHA256(dateRegionServiceKey)) {
				signingKey = hmac.ComputeHash(Encoding.UTF8.GetBytes("aws4_request"));
			}
			return signingKey;
		}
		private String StringToSign(HTTPConnection theConn, String theCanonicalRequest, String theContentSHA256, DateTime theNowUtc) {
			StringBuilder credScopeB = new StringBuilder();
			credScopeB.Append(theNowUtc.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture));
			credScopeB.Append("/");
			credScopeB.Append(_regionName);
			credScopeB.Append("/s3/aws4_request");

			StringBuilder stringToSignB = new StringBuilder();
			stringToSignB.Append("AWS4-HMAC-SHA256\n");
			// Request timestamp in basic ISO 8601 form, for example 20240101T120000Z.
			stringToSignB.Append(theNowUtc.ToString("yyyyMMddTHHmmssZ", System.Globalization.CultureInfo.InvariantCulture));
			stringToSignB.Append("\n");
			stringToSignB.Append(credScopeB.ToString());
			stringToSignB.Append("\n");
			// The canonical request is hashed and hex-encoded rather than signed directly.
			stringToSignB.Append(SHA256Hash.HashData(Encoding.UTF8.GetBytes(theCanonicalRequest)));
			return stringToSignB.ToString();
		}
		private String CanonicalRequest(HTTPConnection theConn, String theContentSHA256, ref String theSignedHeaders) {
			StringBuilder crb = new StringBuilder();
			// HTTPRequestMethod + '\n' +
			crb.Append(theConn.Method);
			crb.Append("\n");
			// CanonicalURI + '\n' +
			crb.Append(theConn.URI.AbsolutePath);
			crb.Append("\n");
			// CanonicalQueryString + '\n' +
			string sortedCanonicalQueryString = String.Empty;
			string q = theConn.URI.Query;
			if (q != null && q.Length > 0) {
				if (q.StartsWith("?")) {
					q = q.Substring(1);
				}
				// Values stay as they are escaped in the URI. A duplicate parameter name throws in
				// ToDictionary, and a bare name such as "versions" gets an empty value.
				var keyvalues = q
					.Split('&')
					.Select(p => p.Split('='))
					.ToDictionary(nameval => nameval[0], nameval => nameval.Length > 1 ? nameval[1] : "");

				StringBuilder canonicalB = new StringBuilder();
				List<String> sortedKeys = new List<string>(keyvalues.Keys);
				// Ordinal ordering is required by the signing scheme; culture-aware sorting could
				// order keys differently.
				sortedKeys.Sort(StringComparer.Ordinal);
				foreach (String sortedKey in sortedKeys) {
					if (canonicalB.Length > 0) {
						canonicalB.Append("&");
					}
					canonicalB.AppendFormat("{0}={1}", sortedKey, keyvalues[sortedKey]);
				}
				sortedCanonicalQueryString = canonicalB.ToString();
			}
			crb.Append(sortedCanonicalQueryString);
			crb.Append("\n");
			// CanonicalHeaders + '\n' +
			Dictionary<String, String> lowerCaseHeaders = new Dictionary<string, string>();
			foreach (String headerName in theConn.GetRequestHeaderKeys()) {
				// Header names are lowercased for signing. Two headers differing only in case
				// would throw on Add.
				lowerCaseHeaders.Add(headerName.ToLower(), theConn.GetRequestHeader(headerName));
			}
			List<String> sortedHeaderNames = new List<string>(lowerCaseHeaders.Keys);
			sortedHeaderNames.Sort();
			foreach (String sortedHeaderName in sortedHeaderNames) {
				crb.Append(sortedHeaderName.ToLower());
				crb.Append(":");
				// Values are trimmed of surrounding whitespace before signing.
				crb.Append(lowerCaseHeaders[sortedHeaderName].Trim());
				crb.Append("\n");
			}
			// The canonical header block ends with an extra blank line before the signed header
			// list.
			crb.Append("\n");
			// SignedHeaders + '\n' +
			StringBuilder signedHeadersB = new StringBuilder();
			Boolean pastFirst = false;
			// Same sorted order as the canonical headers, joined with ';', for example
			// "host;x-amz-date".
			foreach (String sortedHeaderName in sortedHeaderNames) {
				if (!pastFirst) {
					pastFirst = true;
				}
				else {
					signedHeadersB.Append(";");
				}
				signedHeadersB.Append(sortedHeaderName);
			}
			String signedHeaders = signedHeadersB.ToString();
			theSignedHeaders = signedHeaders;
			crb.Append(signedHeaders);
			crb.Append("\n");
			// HexEncode(Hash(RequestPayload))
			crb.Append(theContentSHA256);

			return crb.ToString();
		}
	}
	
	/// <summary>
	/// Provides utility methods dealing with streams.
	/// </summary>
	public static class Streams
	{
		private const int BUFSIZE = 64 * 1024;

		public static String GetErrorDomain() {
			return "StreamsErrorDomain";
		}

		/// <summary>
		/// Read the requested length of bytes from the specified stream.
		/// </summary>
		/// <returns>The array of bytes read.</returns>
		/// <param name="theFrom">The stream to read from.</param>
		/// <param name="length">The length of bytes to read.</param>
		/// <param name="error">Pointer to an FError, set if an error occurs.</param>
		public static byte[] ReadExactly(Stream theFrom, int length, ref FError error) {
			// Read may return fewer bytes than asked, so reading loops until length bytes arrive.
			byte[] ret = new byte[length];
			int totalBytesRead = 0;
			try {
				while (totalBytesRead < length) {
					int remaining = length - totalBytesRead;
					int bytesRead = theFrom.Read(ret, totalBytesRead, remaining);
					// Zero bytes means the stream ended early; this is reported as -4 with the
					// count received so far.
					if (bytesRead <= 0) {
						error = new FError(Streams.GetErrorDomain(), -4, "failed to read " + length + " bytes from stream (received " + totalBytesRead + ")");
						return null;
					}
					totalBytesRead += bytesRead;
				}
			}
			catch (Exception e) {
				error = new FError(Streams.GetErrorDomain(), -1, e.Message);
				return null;
			}
			return ret;
		}

		/// <summary>
		/// Copy the specified length of bytes from one stream to another.
		/// </summary>
		/// <returns><c>true</c>, if the copy succeeded, <c>false</c> otherwise.</returns>
		/// <param name="theFrom">The stream to read from.</param>
		/// <param name="offset">Offset to start reading from the From Stream.</param>
		/// <param name="length">Length of bytes to read/write.</param>
		/// <param name="theTo">The stream to write to.</param>
		/// <param name="error">Pointer to an FError, set if an error occurs.</param>
		public static bool CopyFromStreamToStream(Stream theFrom, long offset, long length, Stream theTo, ref FError error) {
			theFrom.Position = offset;
			return CopyFromStreamToStream(theFrom, length, theTo, ref error);
		}

		/// <summary>
		/// Copy the specified length of bytes from one stream to another.
		/// </summary>
		/// <returns><c>true</c>, if the copy succeeded, <c>false</c> otherwise.</returns>
		/// <param name="theFrom">The stream to read from.</param>
		/// <param name="length">Length of bytes to read/write.</param>
		/// <param name="theTo">The stream to write to.</param>
		/// <param name="error">Pointer to an FError, set if an error occurs.</param>
		public static bool CopyFromStreamToStream(Stream theFrom, long length, Stream theTo, ref FError error) {
			byte[] buf = new byte[BUFSIZE];
			long totalBytesRead = 0;
			try {
				while (totalBytesRead < length) {
					long remaining = length - totalBytesRead;
					// Each read is capped at the buffer size; the cast to int is within range
					// after the cap.
					if (remaining > BUFSIZE) {
						remaining = BUFSIZE;
					}
					int bytesRead = theFrom.Read(buf, 0, (int)remaining);
					if (bytesRead <= 0) {
						error = new FError(Streams.GetErrorDomain(), -4, "failed to read " + length + " bytes from stream (received " + totalBytesRead + ")");
						return false;
					}
					bool gotNonNull = false;
					for (int i = 0; i < bytesRead; i++) {
						if (buf[i] != 0) {
							gotNonNull = true;
							break;
						}
					}
					// A chunk of more than 128 zero bytes is refused before writing. Shorter
					// all-zero chunks are written normally.
					if (!gotNonNull && bytesRead > 128) {
						// very unlikely that more than 128 bytes in a row are nulls
						error = new FError(Streams.GetErrorDomain(), -1, "attempted to write " + bytesRead + " nulls");
						return false;
					}
					theTo.Write(buf, 0, bytesRead);
					totalBytesRead += bytesRead;
				}
				theTo.Flush();
			}
			catch (Exception e) {
				error = new FError(Streams.GetErrorDomain(), -1, e.Message);

				// Sharing and lock violations are reported under the file manager domain with code
				// -130, so callers can treat them as file-in-use.
				uint hresult = (uint)System.Runtime.InteropServices.Marshal.GetHRForException(e);

				if (hresult == HRESULT.ERROR_SHARING_VIOLATION) {
					error = new FError("FileManagerErrorDomain", -130, "Error reading stream: " + e.Message);
				}
				else if (hresult == HRESULT.ERROR_LOCK_VIOLATION) {
					error = new FError("FileManagerErrorDomain", -130, "Error reading stream: " + e.Message);
				}

				return false;
			}
			return true;
		}

		/// <summary>
		/// Copy to the other stream from the first until EOF is reached on read.
		/// </summary>
		/// <returns><c>true</c>, if the copy succeeded, <c>false</c> otherwise.</returns>
		/// <param name="theFrom">The stream to read from.</param>
		/// <param name="theTo">The stream to write to.</param>
		/// <param name="error">Pointer to an FError, set if an error occurs.</param>
		public static bool CopyFromStreamToStream(Stream theFrom, Stream theTo, ref FError error) {
			byte[] buf = new byte[BUFSIZE];
			try {
				while (true) {
					int bytesRead = theFrom.Read(buf, 0, BUFSIZE);
					// Only a return of zero ends the copy; negative counts are reported as
					// failures.
					if (bytesRead < 0) {
						error = new FError(Streams.GetErrorDomain(), -1, "failed to read bytes from stream");
						return false;
					}
					if (bytesRead > 0) {
						theTo.Write(buf, 0, bytesRead);
					}
					if (bytesRead == 0) {
						break;
					}
				}
				theTo.Flush();
			}
			catch (Exception e) {
				error = new FError(Streams.GetErrorDomain(), -1, e.Message);
				return false;
			}
			return true;
		}
	}


	public interface S3AuthorizationProvider
    {
		int GetSignatureVersion();
		bool SetAuthorizationOnHTTPConnection(HTTPConnection theConn, string theContentSHA256, DateTime theNow, ref String outStringToSign, ref String outCanonicalRequest, ref FError error);
	}
}
