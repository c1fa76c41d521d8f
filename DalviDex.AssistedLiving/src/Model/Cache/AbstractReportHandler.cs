/*
 * Stores reports locally and pushes pending ones to the server in a background task. SubmitReport
 * marks a report pending, stores it through StoreReport and, when asked and the server reports
 * Connected, runs SyncAllUnsubmittedReports. That sync loads pending reports, sends them oldest
 * first through SyncUnsubmittedReport, and removes each with DeleteReport after success or after
 * an error that retrying cannot fix. ReportSubmissionTaskActive is the shared flag: a sync that
 * finds it set only logs a warning and returns. Subclasses supply the four storage and transport
 * operations.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Server;
using DalviDex.AssistedLiving.Model.Reports;
using DalviDex.AssistedLiving.Server;

namespace DalviDex.AssistedLiving.Model.Cache
{
	public abstract class AbstractReportHandler : IReportHandler
    {
        private readonly IConnectionStatusManager connectionStatus;
        
        /// <summary>
        /// Used as the log tag only for the unrecoverable-error entry; the other log calls use a
        /// literal tag.
        /// </summary>
        private readonly String DEBUG_TAG = "AbstractReportHandler";

        protected AbstractReportHandler(IConnectionStatusManager connectionStatusManager)
		{
            this.connectionStatus = connectionStatusManager;
        }

        /// <summary>
        /// Only this class sets it; callers can read it to see whether a sync is in progress.
        /// </summary>
        public bool ReportSubmissionTaskActive { get; private set; }
        
        /// <summary>
        /// Submits a given report.
        /// </summary>
        /// <param name="report"></param>
        /// <param name="attemptImmediateSync">if true, the report will no be delayed to be submitted in next sync, but attempt to submit immediately (if online)</param>
        /// <returns></returns>
        public async Task SubmitReport(Report report, bool attemptImmediateSync)
        {
            Logger.Info("RenritoPhoneSharedCore", "Time to create report; " + report + " (sync immediate = " + attemptImmediateSync + ")");
            // Reset before storing so the stored copy counts as pending; nothing here sets it back
            // to true, because a report leaves the store only through DeleteReport.
            report.Submitted = false;
            await StoreReport(report);
            // Short-circuits, so the connection is not queried when attemptImmediateSync is false;
            // when offline the report simply stays stored until a later sync.
            if (attemptImmediateSync && await connectionStatus.GetConnectionStatus<ServerConnection>(true) == ServerConnectionState.Connected)
            {
                // Sends every pending report, not just this one; if a sync is already running this
                // call only logs and returns.
                await SyncAllUnsubmittedReports();
            }
        }

        public async Task SyncAllUnsubmittedReports()
        {
            Logger.Debug("RenritoPhoneSharedCore", "Sync ALL unsubmitted reports!");
            
            // Start  thread
            if (!this.ReportSubmissionTaskActive)
            {
                Logger.Debug("RenritoPhoneSharedCore", "Sync thead NOT active!");
                this.ReportSubmissionTaskActive = true;
                try
                {
                // Task.Run moves loading and sending off the caller's thread; awaiting it means
                // the call finishes only when the whole sync has, and any exception reaches the
                // caller after the finally clears the flag.
                await Task.Run(async () =>
                {

                    var unsubmittedReports = await this.GetAllUnsubmittedReports();
                    // Sorted in place, oldest first: reports created at 10:00 and 09:00 are sent
                    // 09:00 first; lists fetched for later passes are not re-sorted.
                    unsubmittedReports.Sort((r1, r2) => DateTime.Compare(r1.Created, r2.Created));

                    if (unsubmittedReports.Count > 0)
                    {

                        var nbrOfSubmittedReports = 0;
                        // Checked once per sync, not per report; a connection lost mid-run shows
                        // up as exceptions from individual reports.
                        if (await connectionStatus.GetConnectionStatus<ServerConnection>(true) == ServerConnectionState.Connected) // check if server is reachable
                        {
                            Logger.Debug("RenritoPhoneSharedCore", "We're online -- proceed wth sync thread");
                            do
                            {
                                Logger.Info("RenritoPhoneSharedCore", "Starting submission of " + unsubmittedReports.Count + " reports");

                                // Reset each pass; it counts reports whose send returned without
                                // throwing, whatever bool it returned.
                                nbrOfSubmittedReports = 0;
                                foreach (var unsubmittedReport in unsubmittedReports)
                                {
                                    Exception exceptionFromReport = null;
                                    try
                                    {
                                        await SyncUnsubmittedReport(unsubmittedReport);
                                        nbrOfSubmittedReports++;
                                        await DeleteReport(unsubmittedReport);
                                    }
                                    catch (SharedCoreException e)
                                    {
                                        // Retryable codes keep the report stored for a later pass
                                        // or sync; any other code logs it as fatal and deletes it.
                                        switch (e.GetEnumErrorCode())
                                        {
                                            case SharedCoreErrorCode.CONNECTION_ERROR:
                                            case SharedCoreErrorCode.SERVER_UNAVAILABLE:
                                            case SharedCoreErrorCode.SERVER_STARTING:
                                            case SharedCoreErrorCode.GENERAL_ERROR:
                                            case SharedCoreErrorCode.OPERATION_TIMED_OUT:
                                                Logger.Info("RenritoPhoneSharedCore", $"Failed to submit lock report to backend. Due to: {e.Message}.");
                                                exceptionFromReport = e;
                                                break;
                                            default:
                                                // Delete report that will not work ... even if re-tried
                                                Logger.LogFatal(DEBUG_TAG, $"Unrecoverable exception when reporting report: {unsubmittedReport} Exception is: {e}, Report will be deleted", e);
                                                await DeleteReport(unsubmittedReport);
                                                break;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // Any exception that is not a SharedCoreException also
                                        // deletes the report instead of keeping it for retry.
                                        Logger.LogFatal("RenritoPhoneSharedCore", "Unknown generic exception while submitting report -- should not happen; Report will be deleted" + e.Message, e);
                                        await DeleteReport(unsubmittedReport);
                                    }
                                }

                                // The re-fetch sees reports stored during this pass and those kept
                                // after retryable errors. Example: 5 pending, 3 sent, 2 kept leads
                                // to another pass over 2; if that pass sends none, the loop stops
                                // and both stay stored.
                                unsubmittedReports = await this.GetAllUnsubmittedReports();
                                if (nbrOfSubmittedReports <= 0)
                                    break;

                                // Only run again if we have managed to submit something! otherwise connection may have broken, and we don't want an infinte thread
                            } while (unsubmittedReports.Count > 0);

                        } else
                        {
                            Logger.Debug("RenritoPhoneSharedCore", "Unable to submit reports: Server is not reachable");
                        }
                    }
                    else
                    {
                        Logger.Debug("RenritoPhoneSharedCore", "No found reports to submit");
                    }

                    // Cleared at the end of the task; the finally below also clears it when loading
                    // or the status check throws.
                    this.ReportSubmissionTaskActive = false;
                    Logger.Debug("RenritoPhoneSharedCore", "Submit thread finished!");
                });
                }
                finally
                {
                    this.ReportSubmissionTaskActive = false;
                }
            }
            else
            {
                // Returns at once without waiting for the running sync, so a caller here cannot
                // assume its reports have been sent.
                Logger.Warn("RenritoPhoneSharedCore", "Sync thread already running");
            }
        }

        /// <summary>
        /// The returned collection is sorted in place by the sync.
        /// </summary>
        protected abstract Task<ReportCollection<Report>> GetAllUnsubmittedReports();
        /// <summary>
        /// The caller ignores the bool; only a thrown exception counts as failure.
        /// </summary>
        protected abstract Task<Boolean> SyncUnsubmittedReport(Report report);
        protected abstract Task StoreReport(Report report);
        /// <summary>
        /// Called after a successful send or a non-retryable failure; it is the only way a report
        /// leaves the pending set.
        /// </summary>
        protected abstract Task DeleteReport(Report report);
    }
}
