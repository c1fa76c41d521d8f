using System;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedCore.Request;
using TellaRen.Exceptions;
using TellaRen.Response;
namespace TellaRen.Request
{
    /// <summary>
    /// Focus Change request.
    /// Handles focus changes to evalute / handle apps temporary and permanent lock.
    /// </summary>
    public class FocusChangeRequest : AbstractActivatedLicenseRequest<FocusChangeResponse, RenritoPhoneCoreApi>
    {
        // constants
        private const string DEBUG_TAG = "FocusChangeRequest";

        /// <summary>
        /// Gets or sets a value indicating whether window got focus
        /// </summary>
        public bool GotFocus { get; set; }

        /// <summary>
        /// Make request execution.
        /// Evaluates all apps focus changed events
        /// </summary>
        protected override async Task<FocusChangeResponse> ProcessRequest()
        {
            // Any failure, including one from the lock-access schedule evaluation, is rewrapped as
            // an Unknown core error. Callers therefore see a single error type.
            try
            {
                // Losing focus does nothing. Locks are only evaluated when the app comes back into
                // view.
                if (GotFocus)
                {
                    if (Core.AssistedLivingManager.Authorization.IsAuthorized)
                    {
                        Logger.Debug(DEBUG_TAG, "Checking screenlock", "ProcessRequest", 21);
                        var shouldActivateScreenLock = Core.ShouldApplicationLockBeActive();

                        if (shouldActivateScreenLock)
                        {
                            // The screen lock is activated before the schedules are evaluated, so
                            // the lock is in place even if schedule evaluation throws.
                            await Core.ActivateScreenLockInternal();
                        }

                        // The schedules are evaluated on every focus gain by an authorized user,
                        // whether or not the screen lock was activated.
                        await Core.DigitalKeyManager.CurrentWorkspace.EvaluateLockAccessSchedule(Core.DigitalKeyManager.CurrentWorkspace.ActiveLockAccessSchedules);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Unahndled exception during FocusChangeRequest. Exception: {ex}", ex, "ProcessRequest", 31);
                throw new TellaRenException(TellaRenErrorCode.Unknown, ex);
            }

            return new FocusChangeResponse();
        }
    }
}
