/*
 * Declares the contract a core offers to requests and to the app: a set of shared services
 * (settings, analytics, connection status, storage, native code, NFC, special features, blockers),
 * lifecycle flags such as InitCompleted and the sleep state, timer control, and request
 * processing. Progress reaches listeners through SetStatus and the CoreStatusUpdate event.
 * Requests can be awaited for their response or started as background tasks.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Analytics;
using SharedCore.ApplicationConfiguration;
using SharedCore.Device;
using SharedCore.NFC;
using SharedCore.Request;
using SharedCore.Response;
using SharedCore.Server;
using SharedCore.Settings;
using SharedCore.Storage.BaseSQLite;

namespace SharedCore
{
    /// <summary>
    /// Listeners get the fields of CoreStatusUpdateEventArgs as separate parameters; cancelText may
    /// be left out and is then null.
    /// </summary>
    public delegate void CoreStatusUpdateHandler(string message, bool cancelSupported, int progress, string cancelText = null);

    /// <summary>
    /// What every core offers its requests and the app.
    /// </summary>
    public interface ISharedCore
    {
        string AppVersion { get; }
        ISettingsManager Settings { get; }
        IAnalytics Analytics { get; }
        IConnectionStatusManager ConnectionStatus { get; }
        IBaseSQLiteStorage BaseStorage { get; }
        INativeImplementations NativeImplementations { get; }
        NfcManager NfcManager { get; }
        ISpecialFeatures SpecialFeatures { get; }
        CoreBlockers Coreblockers { get; }

        /// <summary>
        /// True once the app's InitRequest has finished.
        /// </summary>
        bool InitCompleted { get; set; }

        bool TimerIsCurrentlyTicking { get; }
        bool IsProcessingForegroundRequest { get; }
        bool IsInSleep { get; set; }
        DateTime EnteredSleepAt { get; set; }

        event CoreStatusUpdateHandler CoreStatusUpdate;

        /// <summary>
        /// True when this device is registered with the care service.
        /// </summary>
        bool IsCoreRegistered();

        /// <summary>
        /// Tells the status listeners what a request is doing.
        /// </summary>
        void SetStatus(object request, CoreStatusUpdateEventArgs status);

        void StartTimer();
        void RequestTimerPause();
        void RequestTimerResume();
        void ResetCore();

        /// <summary>
        /// The two-parameter form names the concrete request type; its constraint ties the response
        /// type to the one the request declares.
        /// </summary>
        Task<TResp> ProcessRequest<TReq, TResp>(TReq request) where TReq : AbstractRequest<TResp> where TResp : AbstractResponse;
        Task<TResp> ProcessRequest<TResp>(AbstractRequest<TResp> request) where TResp : AbstractResponse;
        /// <summary>
        /// The background variants return a plain Task, so the caller gets no response value back
        /// from them.
        /// </summary>
        Task ProcessRequestAsBackgroundTask<TReq, TResp>(TReq request) where TReq : AbstractRequest<TResp> where TResp : AbstractResponse;
        Task ProcessRequestAsBackgroundTask<TResp>(AbstractRequest<TResp> request) where TResp : AbstractResponse;
    }

    public class CoreStatusUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// With only a message, the status cannot be cancelled, has no cancel text and has Progress
        /// -1 (unknown), e.g. new CoreStatusUpdateEventArgs("Loading").
        /// </summary>
        public CoreStatusUpdateEventArgs(string message, bool cancelSupported = false, int progress = -1, string cancelText = null)
        {
            Message = message;
            CancelSupported = cancelSupported;
            Progress = progress;
            CancelText = cancelText;
        }

        public string Message { get; }

        public bool CancelSupported { get; }

        /// <summary>
        /// Percent done; -1 when unknown.
        /// </summary>
        public int Progress { get; }

        public string CancelText { get; }
    }
}
