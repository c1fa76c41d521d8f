// Stands in for Xamarin.Essentials.Platform (Xamarin.Essentials 1.8.1, Android part): takes the activity the app runs in.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The Android entry points of Essentials. The parameters are typed loosely (object, Array) so that this
    /// library needs no Android assembly; callers pass the activity, its Bundle and the Permission[] results.
    /// </summary>
    public static class Platform
    {
        /// <summary>The activity the app runs in, as handed to Init.</summary>
        internal static object CurrentActivity { get; private set; }

        public static void Init(object activity, object bundle)
        {
            CurrentActivity = activity;
        }

        /// <summary>
        /// Android hands permission results back here to finish pending requests. Permissions here are granted
        /// when asked (see Permissions), so no request is ever left pending.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Array grantResults)
        {
        }
    }
}
