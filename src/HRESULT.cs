namespace Selrinor
{
	/// <summary>
	/// Windows HRESULT values that Streams compares with Marshal.GetHRForException.
	/// </summary>
	public static class HRESULT
	{
		/// <summary>
		/// The file is in use by another process.
		/// </summary>
		public const uint ERROR_SHARING_VIOLATION = 0x80070020;
		/// <summary>
		/// Another process has locked a portion of the file.
		/// </summary>
		public const uint ERROR_LOCK_VIOLATION = 0x80070021;
	}
}
