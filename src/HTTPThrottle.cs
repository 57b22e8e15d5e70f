namespace Selrinor
{
	/// <summary>
	/// How a transfer is limited: not at all, or to a fixed rate.
	/// </summary>
	public class HTTPThrottle
	{
		/// <summary>
		/// Whether a limit applies.
		/// </summary>
		public HTTPThrottleType ThrottleType { get; set; }
		/// <summary>
		/// The fixed rate in bytes per second, for HTTPThrottleType.Fixed.
		/// </summary>
		public long BytesPerSecond { get; set; }
	}
}
