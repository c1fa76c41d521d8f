using System;
using System.Threading;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Request.Dependency;
using SharedCore.Response;

namespace SharedCore.Request
{
    /// <summary>
    /// A unit of work the app asks of the core. Process() first runs VerifyPreconditions and only
    /// when they pass ProcessRequest. A cancellable request can be cancelled while it runs; its
    /// work watches CancellationToken and HasBeenCancelled.
    /// </summary>
    public abstract class AbstractRequest<R> : IDisposable where R : AbstractResponse
    {
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private bool disposed;

        /// <summary>
        /// The core token the app got at registration; requests pass it on to the requests they
        /// start.
        /// </summary>
        public string Token { get; set; }

        public bool HasBeenCancelled { get; private set; }

        /// <summary>
        /// True while the core runs this request as a background task.
        /// </summary>
        public bool IsProcessingInBackground { get; internal set; }

        /// <summary>
        /// Cancelled when the request is cancelled.
        /// </summary>
        protected CancellationToken CancellationToken => cancellationTokenSource.Token;

        /// <summary>
        /// What the request needs (network, Bluetooth, a lock, NFC).
        /// </summary>
        public virtual RequestDependency[] GetRequestDependencies()
        {
            return new[] { new RequestDependency(RequestDependencyType.WithoutDependencies) };
        }

        public virtual bool IsCancellable()
        {
            return false;
        }

        /// <summary>
        /// Cancels a cancellable request that is not cancelled yet; false otherwise.
        /// </summary>
        public virtual bool Cancel()
        {
            if (!IsCancellable() || HasBeenCancelled || disposed)
            {
                return false;
            }

            Logger.Info(GetType().Name, "Request cancelled");
            HasBeenCancelled = true;
            cancellationTokenSource.Cancel();
            return true;
        }

        public virtual Task<bool> CancelAsync()
        {
            return Task.FromResult(Cancel());
        }

        /// <summary>
        /// Checks what must hold before the request may run; throws when something does not.
        /// Overrides call the base first.
        /// </summary>
        protected virtual Task VerifyPreconditions()
        {
            return Task.CompletedTask;
        }

        protected abstract Task<R> ProcessRequest();

        /// <summary>
        /// Runs the request: preconditions, then the work. A request cancelled before its work
        /// starts throws Cancelled.
        /// </summary>
        public async Task<R> Process()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            await VerifyPreconditions();

            if (HasBeenCancelled)
            {
                throw new SharedCoreException(SharedCoreErrorCode.Cancelled, $"{GetType().Name} was cancelled");
            }

            R response = await ProcessRequest();
            if (response != null && HasBeenCancelled)
            {
                response.HasBeenCancelled = true;
            }
            return response;
        }

        /// <summary>
        /// Tells whoever shows the core's progress what the request is doing. Requests without a
        /// core only log it.
        /// </summary>
        protected virtual void UpdateStatus(string message, bool cancelSupported = false, int progress = -1, string cancelText = null)
        {
            Logger.Debug(GetType().Name, $"Status: {message}");
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                cancellationTokenSource.Dispose();
            }
            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// A request that runs on a core of type C: the core hands itself to the request before
    /// running it (SetExecutingCore), and the request's status reaches the core's listeners.
    /// </summary>
    public abstract class AbstractCoreRequest<R, C> : AbstractRequest<R>, ICoreRequest where R : AbstractResponse where C : ISharedCore
    {
        private C core;

        /// <summary>
        /// The core this request runs on.
        /// </summary>
        protected C Core => core;

        protected C GetCore()
        {
            return core;
        }

        /// <summary>
        /// The core this request runs on (the same as SetExecutingCore).
        /// </summary>
        public ISharedCore ExecutingCore
        {
            set => SetExecutingCore(value);
        }


        /// <summary>
        /// Sets the core the request runs on (the core must be a C) and returns the request.
        /// </summary>
        public AbstractCoreRequest<R, C> SetExecutingCore(ISharedCore executingCore)
        {
            if (executingCore == null)
            {
                throw new ArgumentNullException(nameof(executingCore));
            }

            if (!(executingCore is C typedCore))
            {
                throw new SharedCoreException(SharedCoreErrorCode.CoreNotSupported, $"{GetType().Name} cannot run on a {executingCore.GetType().Name}");
            }

            core = typedCore;
            return this;
        }

        void ICoreRequest.SetExecutingCore(ISharedCore executingCore)
        {
            SetExecutingCore(executingCore);
        }

        protected override Task VerifyPreconditions()
        {
            if (core == null)
            {
                throw new SharedCoreException(SharedCoreErrorCode.CoreNotSupported, $"{GetType().Name} has no core to run on");
            }
            return base.VerifyPreconditions();
        }

        protected override void UpdateStatus(string message, bool cancelSupported = false, int progress = -1, string cancelText = null)
        {
            base.UpdateStatus(message, cancelSupported, progress, cancelText);
            if (core != null)
            {
                core.SetStatus(this, new CoreStatusUpdateEventArgs(message, cancelSupported, progress, cancelText));
            }
        }
    }

    /// <summary>
    /// What the core needs of a request it runs.
    /// </summary>
    public interface ICoreRequest
    {
        void SetExecutingCore(ISharedCore executingCore);
    }

    /// <summary>
    /// A request that needs an initialised core (InitRequest has run); otherwise it is refused with
    /// TellaRen_Not_Initialized.
    /// </summary>
    public abstract class AbstractInitializedRequest<R, C> : AbstractCoreRequest<R, C> where R : AbstractResponse where C : ISharedCore
    {
        protected override async Task VerifyPreconditions()
        {
            await base.VerifyPreconditions();

            if (!Core.InitCompleted)
            {
                throw new SharedCoreException(SharedCoreErrorCode.TellaRen_Not_Initialized, "The core is not initialised");
            }
        }
    }

    /// <summary>
    /// A request that only a registered (activated) device may make. A device that is not
    /// registered is refused with DockerCoreNotActivated, which sends the app to registration.
    /// </summary>
    public abstract class AbstractActivatedLicenseRequest<R, C> : AbstractInitializedRequest<R, C> where R : AbstractResponse where C : ISharedCore
    {
        protected override async Task VerifyPreconditions()
        {
            if (GetCore() == null)
            {
                throw new SharedCoreException(SharedCoreErrorCode.CoreNotSupported, $"{GetType().Name} has no core to run on");
            }

            if (!Core.IsCoreRegistered())
            {
                Logger.Info(GetType().Name, "Refused: this device is not registered");
                throw new SharedCoreException(SharedCoreErrorCode.DockerCoreNotActivated, "This device is not registered");
            }

            await base.VerifyPreconditions();
        }
    }
}
