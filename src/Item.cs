using System;
namespace Selrinor
{
	/// <summary>
	/// A file or folder found in a listing, with its version ids.
	/// </summary>
	public class Item
	{
		/// <summary>
		/// The last path component of the item.
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// True for a folder.
		/// </summary>
		public bool IsDirectory { get; set; }
		/// <summary>
		/// The last modification time, in UTC.
		/// </summary>
		public DateTime FileLastModifiedUtc { get; set; }
		/// <summary>
		/// The size in bytes.
		/// </summary>
		public ulong FileSize { get; set; }
		/// <summary>
		/// The storage class, for example STANDARD.
		/// </summary>
		public string StorageClass { get; set; }
		/// <summary>
		/// The checksum, for example "md5:" and the hex digest.
		/// </summary>
		public string Checksum { get; set; }
		/// <summary>
		/// The version ids, space-separated in time order; empty when there are none.
		/// </summary>
		public string VersionIds { get; set; } = String.Empty;
		/// <summary>
		/// True when the latest version is a delete marker.
		/// </summary>
		public bool IsDeleted { get; set; }
	}
}
