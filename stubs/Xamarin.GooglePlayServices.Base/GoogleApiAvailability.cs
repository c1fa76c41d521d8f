// Stand-in for Google Play services (Xamarin.GooglePlayServices.Base and .Tasks): availability check and Task.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
        public const int ServiceVersionUpdateRequired = 2;
        public const int ServiceDisabled = 3;
        public const int ServiceInvalid = 9;
        public const int ServiceUpdating = 18;
    }

    /// <summary>The stand-in device has Google Play services (push messages come from the host).</summary>
    public class GoogleApiAvailability : Java.Lang.Object
    {
        private static readonly Dictionary<int, string> ErrorNames = new Dictionary<int, string>
        {
            [ConnectionResult.Success] = "SUCCESS",
            [ConnectionResult.ServiceMissing] = "SERVICE_MISSING",
            [ConnectionResult.ServiceVersionUpdateRequired] = "SERVICE_VERSION_UPDATE_REQUIRED",
            [ConnectionResult.ServiceDisabled] = "SERVICE_DISABLED",
            [ConnectionResult.ServiceInvalid] = "SERVICE_INVALID",
            [ConnectionResult.ServiceUpdating] = "SERVICE_UPDATING"
        };

        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context)
        {
            // Every context gives Success here, whatever the device holds, whereas Google Play
            // services checks the installed package and can return any of the error codes above.
            return ConnectionResult.Success;
        }

        /// <summary>The errors the user can fix: a missing, old, disabled, invalid or updating Play services.</summary>
        public bool IsUserResolvableError(int errorCode)
        {
            return errorCode == ConnectionResult.ServiceMissing || errorCode == ConnectionResult.ServiceVersionUpdateRequired
                || errorCode == ConnectionResult.ServiceDisabled || errorCode == ConnectionResult.ServiceInvalid || errorCode == ConnectionResult.ServiceUpdating;
        }

        public string GetErrorString(int errorCode)
        {
            // Only the six codes above get a name in this stub; other codes that the library
            // names, such as a sign-in error, come out as UNKNOWN_ERROR_CODE(n) here.
            return ErrorNames.TryGetValue(errorCode, out string name) ? name : "UNKNOWN_ERROR_CODE(" + errorCode + ")";
        }
    }
}

namespace Android.Gms.Tasks
{
    public interface IOnCompleteListener : Android.Runtime.IJavaObject
    {
        void OnComplete(Task task);
    }

    public interface IOnSuccessListener : Android.Runtime.IJavaObject
    {
        void OnSuccess(Java.Lang.Object result);
    }

    public interface IOnFailureListener : Android.Runtime.IJavaObject
    {
        void OnFailure(Java.Lang.Exception e);
    }

    /// <summary>The result of an asynchronous Play services call; listeners added after completion run at once.</summary>
    public class Task : Java.Lang.Object
    {
        private readonly object gate = new object();
        private readonly List<Action> pending = new List<Action>();
        private Java.Lang.Object result;
        private Java.Lang.Exception exception;

        public bool IsComplete { get; private set; }

        public bool IsSuccessful => this.IsComplete && this.exception == null;

        /// <summary>
        /// A task here is never cancelled, unlike a Play services task, which can report
        /// cancellation.
        /// </summary>
        public bool IsCanceled => false;

        public Java.Lang.Object Result
        {
            get
            {
                if (!this.IsComplete)
                    throw new Java.Lang.IllegalStateException("Task is not yet complete");
                if (this.exception != null)
                    throw new RuntimeExecutionException(this.exception);
                return this.result;
            }
        }

        public Java.Lang.Exception Exception => this.exception;

        /// <summary>Stand-in: a task completed with the result.</summary>
        public static Task FromResult(Java.Lang.Object result)
        {
            Task task = new Task();
            task.Complete(result, null);
            return task;
        }

        /// <summary>Stand-in: a task failed with the exception.</summary>
        public static Task FromException(Java.Lang.Exception exception)
        {
            Task task = new Task();
            task.Complete(null, exception);
            return task;
        }

        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            this.WhenDone(() => listener.OnComplete(this));
            return this;
        }

        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            this.WhenDone(() =>
            {
                if (this.IsSuccessful)
                    listener.OnSuccess(this.result);
            });
            return this;
        }

        public Task AddOnFailureListener(IOnFailureListener listener)
        {
            this.WhenDone(() =>
            {
                if (this.exception != null)
                    listener.OnFailure(this.exception);
            });
            return this;
        }

        internal void Complete(Java.Lang.Object value, Java.Lang.Exception error)
        {
            Action[] run;
            lock (this.gate)
            {
                this.result = value;
                this.exception = error;
                this.IsComplete = true;
                run = this.pending.ToArray();
                this.pending.Clear();
            }
            foreach (Action action in run)
                action();
        }

        /// <summary>
        /// Listeners run synchronously on the thread that adds them or completes the task, whereas
        /// Play services runs listeners added without an executor on the main thread.
        /// </summary>
        private void WhenDone(Action action)
        {
            lock (this.gate)
            {
                if (!this.IsComplete)
                {
                    this.pending.Add(action);
                    return;
                }
            }
            action();
        }
    }

    public class RuntimeExecutionException : Java.Lang.Exception
    {
        public RuntimeExecutionException(Java.Lang.Exception cause) : base(cause?.Message, cause)
        {
        }
    }
}
