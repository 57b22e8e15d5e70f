using System;
using Selrinor;
using Xunit;

public class SignatureV4AuthorizationProviderTests
{
	// AWS's published Signature V4 examples for S3.
	[Theory]
	[InlineData("/test.txt", "bytes=0-9", "f0e8bdb87c964420e857bd35b5d6ed310bd44f0170aba48dd91039c6036bdb41")]
	[InlineData("/?max-keys=2&prefix=J", null, "34b48302e7b5fa45bde8084f4b7868a86f0a534bc59db6670ed5711ef69dc6f7")]
	public void SignsAsAWSExamples(string thePathAndQuery, string theRange, string theSignature) {
		HTTPConnection conn = new HTTPConnection("GET", new Uri("https://examplebucket.s3.amazonaws.com" + thePathAndQuery));
		if (theRange != null) {
			conn.SetRequestHeader("Range", theRange);
		}
		string contentSHA256 = SHA256Hash.HashData(new byte[0]);
		conn.SetRequestHeader("x-amz-content-sha256", contentSHA256);
		conn.SetRequestHeader("x-amz-date", "20130524T000000Z");
		SignatureV4AuthorizationProvider sap = new SignatureV4AuthorizationProvider("AKIAIOSFODNN7EXAMPLE", "wJalrXUtnFEMI/K7MDENG/bPxRfiCYEXAMPLEKEY", "us-east-1");
		string stringToSign = null;
		string canonicalRequest = null;
		FError error = null;

		Assert.True(sap.SetAuthorizationOnHTTPConnection(conn, contentSHA256, new DateTime(2013, 5, 24, 0, 0, 0, DateTimeKind.Utc), ref stringToSign, ref canonicalRequest, ref error));
		Assert.EndsWith(",Signature=" + theSignature, conn.GetRequestHeader("Authorization"));
	}
}
