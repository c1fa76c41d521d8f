// Stand-in for Android (Mono.Android): Android.App.Application, Activity and Instrumentation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    /// <summary>
    /// The app's process-wide context. The first Application made is the app's; when the host makes
    /// none, one is made on first use.
    /// </summary>
    public class Application : ContextWrapper
    {
        private static readonly object Gate = new object();
        private static Application instance;

        private readonly List<IActivityLifecycleCallbacks> lifecycleCallbacks = new List<IActivityLifecycleCallbacks>();

        public Application()
        {
            lock (Gate)
            {
                if (instance == null)
                    instance = this;
            }
            this.PackageNameValue = (Assembly.GetEntryAssembly()?.GetName().Name ?? "app").ToLowerInvariant();
        }

        /// <summary>The application context.</summary>
        public static Context Context => Instance;

        internal static Application Instance
        {
            get
            {
                lock (Gate)
                {
                    if (instance == null)
                        new Application();
                    return instance;
                }
            }
        }

        internal string PackageNameValue { get; private set; }

        /// <summary>Stand-in: the package name from the app's manifest.</summary>
        public void SetPackageName(string packageName)
        {
            this.PackageNameValue = packageName;
        }

        public virtual void OnCreate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (this.lifecycleCallbacks)
                this.lifecycleCallbacks.Add(callback);
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (this.lifecycleCallbacks)
                this.lifecycleCallbacks.Remove(callback);
        }

        internal void DispatchLifecycle(Action<IActivityLifecycleCallbacks> call)
        {
            IActivityLifecycleCallbacks[] callbacks;
            lock (this.lifecycleCallbacks)
                callbacks = this.lifecycleCallbacks.ToArray();
            foreach (IActivityLifecycleCallbacks callback in callbacks)
                call(callback);
        }

        public interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);

            void OnActivityStarted(Activity activity);

            void OnActivityResumed(Activity activity);

            void OnActivityPaused(Activity activity);

            void OnActivityStopped(Activity activity);

            void OnActivitySaveInstanceState(Activity activity, Bundle outState);

            void OnActivityDestroyed(Activity activity);
        }
    }

    /// <summary>
    /// A screen of the app. Its lifecycle methods are called by <see cref="Instrumentation"/> on the
    /// main thread, as Android's ActivityThread does.
    /// </summary>
    public class Activity : ContextWrapper
    {
        private readonly Dictionary<int, Intent> pendingResults = new Dictionary<int, Intent>();

        public Activity()
        {
        }

        /// <summary>The intent that started the activity; OnNewIntent does not change it.</summary>
        public Intent Intent { get; set; }

        public Application Application => Application.Instance;

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed { get; private set; }

        /// <summary>Stand-in: the requests of StartActivityForResult still waiting for their result.</summary>
        public IReadOnlyDictionary<int, Intent> PendingActivityResults
        {
            get
            {
                lock (this.pendingResults)
                    return new Dictionary<int, Intent>(this.pendingResults);
            }
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            this.Application.DispatchLifecycle(c => c.OnActivityCreated(this, savedInstanceState));
        }

        protected virtual void OnStart()
        {
            this.Application.DispatchLifecycle(c => c.OnActivityStarted(this));
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
            this.Application.DispatchLifecycle(c => c.OnActivityResumed(this));
        }

        protected virtual void OnPause()
        {
            this.Application.DispatchLifecycle(c => c.OnActivityPaused(this));
        }

        protected virtual void OnStop()
        {
            this.Application.DispatchLifecycle(c => c.OnActivityStopped(this));
        }

        protected virtual void OnDestroy()
        {
            this.IsDestroyed = true;
            this.Application.DispatchLifecycle(c => c.OnActivityDestroyed(this));
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        /// <summary>With nothing else to take the back press, the activity finishes.</summary>
        public virtual void OnBackPressed()
        {
            this.Finish();
        }

        public virtual void Finish()
        {
            this.IsFinishing = true;
        }

        /// <summary>Finishes this activity and the ones below it in the task; here the activity is the task's only one.</summary>
        public virtual void FinishAffinity()
        {
            this.Finish();
        }

        /// <summary>The intent is recorded in <see cref="IntentLog"/>; its result comes when the host delivers one (<see cref="Instrumentation.CallActivityOnActivityResult"/>).</summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            IntentLog.ActivityStarted(intent);
            if (requestCode >= 0)
            {
                lock (this.pendingResults)
                    this.pendingResults[requestCode] = intent;
            }
        }

        internal void PerformCreate(Bundle savedInstanceState) => this.OnCreate(savedInstanceState);

        internal void PerformStart() => this.OnStart();

        internal void PerformRestart() => this.OnRestart();

        internal void PerformResume() => this.OnResume();

        internal void PerformPause() => this.OnPause();

        internal void PerformStop() => this.OnStop();

        internal void PerformDestroy() => this.OnDestroy();

        internal void PerformNewIntent(Intent intent) => this.OnNewIntent(intent);

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data)
        {
            lock (this.pendingResults)
                this.pendingResults.Remove(requestCode);
            this.OnActivityResult(requestCode, resultCode, data);
        }
    }

    /// <summary>
    /// Drives activities through their lifecycle, as Android's system does. Each call runs on the
    /// main thread and returns when the method has returned there; an exception it throws comes back
    /// to the caller.
    /// </summary>
    public class Instrumentation : Java.Lang.Object
    {
        public void CallApplicationOnCreate(Application app) => RunOnMain(app.OnCreate);

        public void CallActivityOnCreate(Activity activity, Bundle icicle) => RunOnMain(() => activity.PerformCreate(icicle));

        public void CallActivityOnStart(Activity activity) => RunOnMain(activity.PerformStart);

        public void CallActivityOnRestart(Activity activity) => RunOnMain(activity.PerformRestart);

        public void CallActivityOnResume(Activity activity) => RunOnMain(activity.PerformResume);

        public void CallActivityOnPause(Activity activity) => RunOnMain(activity.PerformPause);

        public void CallActivityOnStop(Activity activity) => RunOnMain(activity.PerformStop);

        public void CallActivityOnDestroy(Activity activity) => RunOnMain(activity.PerformDestroy);

        public void CallActivityOnNewIntent(Activity activity, Intent intent) => RunOnMain(() => activity.PerformNewIntent(intent));

        /// <summary>Stand-in: delivers the result of a StartActivityForResult request.</summary>
        public void CallActivityOnActivityResult(Activity activity, int requestCode, Result resultCode, Intent data) => RunOnMain(() => activity.PerformActivityResult(requestCode, resultCode, data));

        /// <summary>Stand-in: the user presses the back button.</summary>
        public void SendBackPressed(Activity activity) => RunOnMain(activity.OnBackPressed);

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        public static void RunOnMain(Action action)
        {
            Looper main = Looper.MainLooper;
            if (main.IsCurrentThread)
            {
                action();
                return;
            }
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim(false))
            {
                new Handler(main).Post(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
