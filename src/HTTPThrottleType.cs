namespace Selrinor
{
	/**
	 * Used to limit upload speed to a constant rate in bytes/second.
	 */
	public enum HTTPThrottleType : int
    {
		/// <summary>
		/// No limit is applied to the upload rate.
		/// </summary>
		None = 0,
		Fixed = 2
	}
}
