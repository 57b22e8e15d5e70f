using System;
namespace Selrinor
{
	/**
	 * Lets worker threads report progress.
	 */
	public interface OpDelegate
    {
		/// <summary>
		/// Returning false asks the worker to stop early.
		/// </summary>
		bool OpShouldContinue(ref FError error);
		void OpStatusMessageDidChange(Object theObject, String theStatusMessage, long theObjectCount);
	}
}
