/*
 * Test helpers shared by the core and UI tests: temporary folders that delete themselves, a scope
 * that points the app data folder at such a folder, and an ISharedCore that runs requests in line.
 * TestCore keeps its settings in a SQLite file given by the test and reports itself registered as
 * the test sets it. It hands each request to itself before calling Process, with no timer, queue
 * or background thread.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.Analytics;
using SharedCore.ApplicationConfiguration;
using SharedCore.Device;
using SharedCore.NFC;
using SharedCore.Request;
using SharedCore.Response;
using SharedCore.Server;
using SharedCore.Settings;
using SharedCore.Storage.BaseSQLite;

namespace RalteVia.Tests.SharedCore
{
    /// <summary>
    /// A folder of its own for a test's database.
    /// </summary>
    internal sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            // The N format gives 32 hex digits without hyphens, so each folder name is unique and
            // contains no separators.
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sharedcore-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        public string File(string name) => System.IO.Path.Combine(Path, name);

        public void Dispose()
        {
            // Deleting recursively removes the database file too; an IOException, for example
            // while the file is still open, is ignored so that cleanup never fails a test.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// A folder of its own that is the app's data folder (where Preferences, SecureStorage and
    /// FileSystem keep their data) until it is disposed.
    /// </summary>
    internal sealed class TempDataDirectory : IDisposable
    {
        private readonly TempFolder folder = new TempFolder();
        /// <summary>
        /// Read as a field initializer, before the constructor body replaces it, so Dispose can put
        /// back what was there; restoring a null removes the variable again.
        /// </summary>
        private readonly string previousDataDirectory = Environment.GetEnvironmentVariable(Xamarin.Essentials.FileSystem.DataDirectoryVariable);

        public TempDataDirectory()
        {
            // An environment variable is process-wide, so tests running at the same time would
            // share this folder.
            Environment.SetEnvironmentVariable(Xamarin.Essentials.FileSystem.DataDirectoryVariable, folder.Path);
        }

        public string Path => folder.Path;

        public void Dispose()
        {
            // Restored before the folder is deleted, so nothing is left pointing at a removed
            // path.
            Environment.SetEnvironmentVariable(Xamarin.Essentials.FileSystem.DataDirectoryVariable, previousDataDirectory);
            folder.Dispose();
        }
    }

    /// <summary>
    /// A core for requests to run on: its own settings on a database file, registered or not.
    /// </summary>
    internal sealed class TestCore : ISharedCore
    {
        public TestCore(string databasePath, bool registered)
        {
            var storage = new BaseSQLiteStorage(databasePath);
            BaseStorage = storage;
            Settings = new SettingsManager(storage);
            Registered = registered;
            // InitCompleted starts true because this core runs no initialization of its own.
            InitCompleted = true;
        }

        public bool Registered { get; set; }

        public string AppVersion => "1.0.0";
        public ISettingsManager Settings { get; }
        public IAnalytics Analytics => null;
        public IConnectionStatusManager ConnectionStatus { get; } = new ConnectionStatusManager();
        public IBaseSQLiteStorage BaseStorage { get; }
        public INativeImplementations NativeImplementations => null;
        public NfcManager NfcManager { get; } = new NfcManager();
        public ISpecialFeatures SpecialFeatures { get; } = new SpecialFeatures();
        public CoreBlockers Coreblockers { get; } = new CoreBlockers();
        public bool InitCompleted { get; set; }
        public bool TimerIsCurrentlyTicking => false;
        public bool IsProcessingForegroundRequest => false;
        public bool IsInSleep { get; set; }
        public DateTime EnteredSleepAt { get; set; }
        public event CoreStatusUpdateHandler CoreStatusUpdate;

        /// <summary>
        /// Reads the settable flag, so a test can change registration between two requests on the
        /// same core.
        /// </summary>
        public bool IsCoreRegistered() => Registered;
        /// <summary>
        /// Passes the fields of the event arguments on to CoreStatusUpdate when anything is
        /// subscribed.
        /// </summary>
        public void SetStatus(object request, CoreStatusUpdateEventArgs status) => CoreStatusUpdate?.Invoke(status.Message, status.CancelSupported, status.Progress, status.CancelText);
        public void StartTimer() { }
        public void RequestTimerPause() { }
        public void RequestTimerResume() { }
        public void ResetCore() { }

        public Task<TResp> ProcessRequest<TReq, TResp>(TReq request) where TReq : AbstractRequest<TResp> where TResp : AbstractResponse
        {
            // Only requests that implement ICoreRequest are given this core before they run.
            if (request is ICoreRequest coreRequest)
            {
                coreRequest.SetExecutingCore(this);
            }
            // The returned task is the one from Process itself, so an exception from the request
            // reaches the test's await unchanged.
            return request.Process();
        }

        public Task<TResp> ProcessRequest<TResp>(AbstractRequest<TResp> request) where TResp : AbstractResponse => ProcessRequest<AbstractRequest<TResp>, TResp>(request);
        /// <summary>
        /// The background variants return the same task as ProcessRequest, so awaiting one waits
        /// for the request to finish.
        /// </summary>
        public Task ProcessRequestAsBackgroundTask<TReq, TResp>(TReq request) where TReq : AbstractRequest<TResp> where TResp : AbstractResponse => ProcessRequest<TReq, TResp>(request);
        public Task ProcessRequestAsBackgroundTask<TResp>(AbstractRequest<TResp> request) where TResp : AbstractResponse => ProcessRequest(request);
    }
}
