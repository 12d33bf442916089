using UnityEngine;

namespace SRDebugger.Services
{
    /// <summary>
    /// Bug report sheet calls when report is complete.
    /// </summary>
    /// <param name="didSucceed">True if the report was sent successfully.</param>
    /// <param name="errorMessage">Error message, if didSucceed is false, otherwise null.</param>
    public delegate void BugReportCompleteCallback(bool didSucceed, string errorMessage);

    /// <summary>
    /// Reports progress of bug report sending.
    /// </summary>
    /// <param name="progress">Progress value (0-1).</param>
    public delegate void BugReportProgressCallback(float progress);

	/// <summary>
	/// Sending is asynchronous; the outcome arrives through completeHandler.
	/// </summary>
	public interface IBugReportService
    {
		/// <summary>
		/// Send the bug report.
		/// </summary>
		/// <param name="report"></param>
		/// <param name="completeHandler">Called when send succeeds or fails.</param>
		/// <param name="progressCallback">Optional. Called while sending, reporting progress of send.</param>
        void SendBugReport(BugReport report, BugReportCompleteCallback completeHandler, BugReportProgressCallback progressCallback = null);
    }
}
