namespace Selrinor
{
	/**
	 * Protocol that clients like S3 use to communicate with the data transfer UI.
	 */
	public interface DataTransferDelegate
    {
		/// <summary>
		/// Supplies the throttle used when limiting transfer speed.
		/// </summary>
		HTTPThrottle DataTransferDelegateHTTPThrottle();
		/// <summary>
		/// Returning false asks the transfer to stop; error explains why.
		/// </summary>
		bool DataTransferShouldContinue(ref FError error);
		bool DataTransferDidUploadBytes(long theCount, ref FError error);
		void DataTransferDidRestart();
		void DataTransferDidCompleteWithError(FError theError);
	}
}
