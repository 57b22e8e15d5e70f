using System;
using System.IO;
using System.Text;
using Selrinor;
using Xunit;

public class StreamsTests
{
	[Fact]
	public void HashesDataAndStreams() {
		byte[] abc = Encoding.ASCII.GetBytes("abc");
		string expected = "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad";
		Assert.Equal(expected, SHA256Hash.HashData(abc));
		Assert.Equal(expected, SHA256Hash.HashStream(new MemoryStream(abc)));
	}

	[Fact]
	public void ReadsAndCopiesExactly() {
		FError error = null;
		Assert.Null(Streams.ReadExactly(new MemoryStream(new byte[3]), 4, ref error));
		Assert.Equal(-4, error.Code);

		MemoryStream to = new MemoryStream();
		Assert.True(Streams.CopyFromStreamToStream(new MemoryStream(Encoding.ASCII.GetBytes("0123456789")), 2, 5, to, ref error));
		Assert.Equal("23456", Encoding.ASCII.GetString(to.ToArray()));

		error = null;
		Assert.False(Streams.CopyFromStreamToStream(new MemoryStream(new byte[129]), 129, new MemoryStream(), ref error));
		Assert.Equal(Streams.GetErrorDomain(), error.Domain);
	}

	[Fact]
	public void ReadsTheDatesS3Sends() {
		DateTime expected = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
		DateTime date = DateTime.MinValue;
		FError error = null;
		Assert.True(RFC822.DateFromString("2020-01-02T03:04:05.000Z", ref date, ref error));
		Assert.Equal(expected, date);
		Assert.Equal(DateTimeKind.Utc, date.Kind);
		Assert.True(RFC822.DateFromString("Thu, 02 Jan 2020 03:04:05 GMT", ref date, ref error));
		Assert.Equal(expected, date);
		Assert.False(RFC822.DateFromString("02/01/2020", ref date, ref error));
		Assert.Equal(RFC822.GetErrorDomain(), error.Domain);
	}
}
