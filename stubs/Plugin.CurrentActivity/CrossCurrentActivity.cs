// Stand-in for Plugin.CurrentActivity: keeps the activity in front, fed by the application's lifecycle callbacks.
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        private static readonly Lazy<ICurrentActivity> implementation = new Lazy<ICurrentActivity>(() => new CurrentActivityImplementation());

        public static ICurrentActivity Current => implementation.Value;
    }

    public interface ICurrentActivity
    {
        /// <summary>The activity created or resumed last.</summary>
        Activity Activity { get; set; }

        Context AppContext { get; }

        void Init(Application application);

        void Init(Activity activity, Bundle bundle);
    }

    /// <summary>Follows the activities through the application's lifecycle callbacks; destroying the current one clears it.</summary>
    public class CurrentActivityImplementation : Java.Lang.Object, ICurrentActivity, Application.IActivityLifecycleCallbacks
    {
        private readonly object gate = new object();
        private WeakReference<Activity> activity;
        private Application application;

        public Activity Activity
        {
            get
            {
                lock (this.gate)
                    return this.activity != null && this.activity.TryGetTarget(out Activity current) ? current : null;
            }
            set
            {
                lock (this.gate)
                    this.activity = value == null ? null : new WeakReference<Activity>(value);
            }
        }

        public Context AppContext => Application.Context;

        public void Init(Application application)
        {
            lock (this.gate)
            {
                if (this.application == application)
                    return;
                this.application?.UnregisterActivityLifecycleCallbacks(this);
                this.application = application;
            }
            application.RegisterActivityLifecycleCallbacks(this);
        }

        public void Init(Activity activity, Bundle bundle)
        {
            this.Init(activity.Application);
            this.Activity = activity;
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState) => this.Activity = activity;

        public void OnActivityResumed(Activity activity) => this.Activity = activity;

        public void OnActivityStarted(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityDestroyed(Activity activity)
        {
            lock (this.gate)
            {
                if (this.activity != null && this.activity.TryGetTarget(out Activity current) && current == activity)
                    this.activity = null;
            }
        }
    }
}
