using System;
using System.Text;
namespace Selrinor
{
	/// <summary>
	/// Provides utility methods dealing with strings.
	/// </summary>
	public static class Strings
	{
		/// <summary>
		/// The text after the last '/' of the path, or the whole path when it has none.
		/// </summary>
		public static String GetLastPathComponent(String thePath) {
			return thePath.Substring(thePath.LastIndexOf('/') + 1);
		}

		/// <summary>
		/// The bytes as lowercase hex, two digits a byte.
		/// </summary>
		public static String HexStringWithBytes(byte[] theBytes) {
			StringBuilder sb = new StringBuilder(theBytes.Length * 2);
			foreach (byte b in theBytes) {
				sb.Append(b.ToString("x2"));
			}
			return sb.ToString();
		}
	}
}
