using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Selrinor
{
	/// <summary>
	/// Lists every version of the items under /bucket/prefix on an S3 server:
	/// dotnet run --project examples/ListVersions -- HOST PORT PATH [DELIMITER]
	/// </summary>
	public static class ListVersions
	{
		/// <summary>
		/// Prints one line per item, sorted by name; on failure prints the error and exits 1.
		/// </summary>
		public static int Main(string[] theArgs) {
			if (theArgs.Length < 3) {
				Console.Error.WriteLine("usage: ListVersions HOST PORT PATH [DELIMITER]");
				return 2;
			}
			string region = Environment.GetEnvironmentVariable("AWS_REGION") ?? "us-east-1";
			SignatureV4AuthorizationProvider sap = new SignatureV4AuthorizationProvider(Environment.GetEnvironmentVariable("AWS_ACCESS_KEY_ID"), Environment.GetEnvironmentVariable("AWS_SECRET_ACCESS_KEY"), region);
			S3VersionLister lister = new S3VersionLister(sap, theArgs[0], long.Parse(theArgs[1]), false, theArgs[2], theArgs.Length > 3 ? theArgs[3] : null, true);
			FError error = null;
			Dictionary<string, Item> items = lister.GetItemsByName(true, null, ref error);
			if (items == null) {
				Console.Error.WriteLine(error.Domain + " " + error.Code + ": " + error.Message);
				return 1;
			}
			foreach (Item item in items.Values.OrderBy(item => item.Name, StringComparer.Ordinal)) {
				if (item.IsDirectory) {
					Console.WriteLine(item.Name + "\tfolder");
					continue;
				}
				string lastModified = item.FileLastModifiedUtc.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
				Console.WriteLine(String.Join("\t", item.Name, item.IsDeleted ? "deleted" : "file", item.FileSize, lastModified, item.StorageClass, item.Checksum, item.VersionIds));
			}
			return 0;
		}
	}
}
