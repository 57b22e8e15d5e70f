using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Selrinor;
using Xunit;

public class S3VersionListerTests
{
	private const string PAGE1 = "<ListVersionsResult xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\">"
		+ "<IsTruncated>true</IsTruncated><NextKeyMarker>2020/a.jpg</NextKeyMarker><NextVersionIdMarker>v2</NextVersionIdMarker>"
		+ "<Version><Key>2020/a.jpg</Key><VersionId>v2</VersionId><LastModified>2020-01-02T00:00:00.000Z</LastModified><ETag>\"e2\"</ETag><Size>20</Size></Version>"
		+ "<DeleteMarker><Key>2020/a.jpg</Key><VersionId>v3</VersionId><LastModified>2020-01-03T00:00:00.000Z</LastModified></DeleteMarker>"
		+ "</ListVersionsResult>";
	// a.jpg's oldest version, on the page after the one that holds its newer ones.
	private const string PAGE2 = "<ListVersionsResult xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\">"
		+ "<IsTruncated>true</IsTruncated><NextKeyMarker>2020/sub/</NextKeyMarker>"
		+ "<Version><Key>2020/a.jpg</Key><VersionId>v1</VersionId><LastModified>2020-01-01T00:00:00.000Z</LastModified><ETag>\"e1\"</ETag><Size>10</Size></Version>"
		+ "<CommonPrefixes><Prefix>2020/sub/</Prefix></CommonPrefixes></ListVersionsResult>";
	private const string PAGE3 = "<ListVersionsResult xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\">"
		+ "<IsTruncated>false</IsTruncated>"
		+ "<Version><Key>2020/b.jpg</Key><VersionId>null</VersionId><LastModified>2020-01-04T00:00:00.000Z</LastModified><ETag>\"eb\"</ETag><Size>5</Size><StorageClass>GLACIER</StorageClass></Version>"
		+ "<Version><Key>2020/c.jpg</Key><VersionId>c2</VersionId><LastModified>2020-01-06T00:00:00.000Z</LastModified><ETag>\"ec2\"</ETag><Size>2</Size></Version>"
		+ "<Version><Key>2020/c.jpg</Key><VersionId>c1</VersionId><LastModified>2020-01-05T00:00:00.000Z</LastModified><ETag>\"ec1\"</ETag><Size>1</Size></Version>"
		+ "</ListVersionsResult>";

	private class Refusing : OpDelegate
	{
		public bool OpShouldContinue(ref FError error) {
			error = new FError("Test", -7, "stopped");
			return false;
		}
		public void OpStatusMessageDidChange(Object theObject, String theStatusMessage, long theObjectCount) {
		}
	}

	/// <summary>
	/// Answers each request on 127.0.0.1 with the handler's status and body, and keeps what was asked.
	/// </summary>
	private class FakeS3 : IDisposable
	{
		public readonly List<HttpListenerRequest> Requests = new List<HttpListenerRequest>();
		public readonly int Port;
		private readonly HttpListener _listener = new HttpListener();

		public FakeS3(Func<HttpListenerRequest, Tuple<int, string>> theHandler) {
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			_listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
			_listener.Start();
			Task.Run(() => {
				while (_listener.IsListening) {
					HttpListenerContext context;
					try {
						context = _listener.GetContext();
					}
					catch (Exception) {
						return;
					}
					lock (Requests) {
						Requests.Add(context.Request);
					}
					Tuple<int, string> answer = theHandler(context.Request);
					byte[] body = Encoding.UTF8.GetBytes(answer.Item2);
					context.Response.StatusCode = answer.Item1;
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			});
		}

		public void Dispose() {
			_listener.Close();
		}
	}

	private static S3VersionLister Lister(FakeS3 theServer, string thePath) {
		return new S3VersionLister(new SignatureV4AuthorizationProvider("AKID", "SECRET", "us-east-1"), "127.0.0.1", theServer.Port, false, thePath, "/", true);
	}

	[Fact]
	public void ListsAllPagesMergingVersionsInTimeOrder() {
		using (FakeS3 server = new FakeS3(r => Tuple.Create(200, r.RawUrl.Contains("key-marker=2020%2Fsub") ? PAGE3 : r.RawUrl.Contains("key-marker=") ? PAGE2 : PAGE1))) {
			FError error = null;
			Dictionary<string, Item> items = Lister(server, "/photos/2020/").GetItemsByName(true, null, ref error);

			Assert.Null(error);
			Assert.Equal(new[] { "a.jpg", "b.jpg", "c.jpg", "sub" }, new SortedSet<string>(items.Keys));
			Assert.Equal("v1 v2 v3", items["a.jpg"].VersionIds);
			Assert.True(items["a.jpg"].IsDeleted);
			Assert.True(items["sub"].IsDirectory);
			Assert.Equal("", items["b.jpg"].VersionIds);
			Assert.Equal("md5:eb", items["b.jpg"].Checksum);
			Assert.Equal("GLACIER", items["b.jpg"].StorageClass);
			Assert.Equal(new DateTime(2020, 1, 4, 0, 0, 0, DateTimeKind.Utc), items["b.jpg"].FileLastModifiedUtc);
			// An item's size, date and checksum are its latest version's.
			Assert.Equal("c1 c2", items["c.jpg"].VersionIds);
			Assert.Equal(2UL, items["c.jpg"].FileSize);
			Assert.Equal("md5:ec2", items["c.jpg"].Checksum);
			Assert.Equal(new DateTime(2020, 1, 6, 0, 0, 0, DateTimeKind.Utc), items["c.jpg"].FileLastModifiedUtc);

			Assert.Equal(3, server.Requests.Count);
			Assert.Equal("/photos/?versions&prefix=2020%2F&delimiter=%2F&max-keys=500", server.Requests[0].RawUrl);
			Assert.Contains("&key-marker=2020%2Fa.jpg&version-id-marker=v2&", server.Requests[1].RawUrl);
			Assert.Contains("&key-marker=2020%2Fsub%2F&max-keys=", server.Requests[2].RawUrl);
			Assert.Contains("SignedHeaders=host;x-amz-content-sha256;x-amz-date,", server.Requests[0].Headers["Authorization"]);

			items = Lister(server, "/photos/2020/").GetItemsByName(false, null, ref error);
			Assert.Equal(new[] { "b.jpg", "c.jpg", "sub" }, new SortedSet<string>(items.Keys));
		}
	}

	[Fact]
	public void FailuresGiveNullAndTheirError() {
		string denied = "<Error><Code>AccessDenied</Code><Message>Access Denied</Message></Error>";
		using (FakeS3 server = new FakeS3(r => Tuple.Create(403, denied))) {
			FError error = null;
			Assert.Null(Lister(server, "/photos/2020/").GetItemsByName(true, null, ref error));
			Assert.Equal(S3Service.GetErrorDomain(), error.Domain);
			Assert.Equal(403, error.Code);
			Assert.Equal("AccessDenied: Access Denied", error.Message);

			error = null;
			Assert.Null(Lister(server, "/photos").GetItemsByName(true, null, ref error));
			Assert.Equal("path must contain S3 bucket name plus object path", error.Message);

			error = null;
			Assert.Null(Lister(server, "/photos/2020/").GetItemsByName(true, new Refusing(), ref error));
			Assert.Equal(-7, error.Code);
			Assert.Single(server.Requests);
		}
	}
}
