// Stand-in for Android (Mono.Android): RestrictionsManager (the app restrictions a device manager (MDM) sets).
using Android.OS;

namespace Android.Content
{
    /// <summary>
    /// The managed configuration of the app. Stand-in: the host sets it
    /// (<see cref="SetApplicationRestrictions"/>); an unmanaged device has none (an empty bundle).
    /// </summary>
    public class RestrictionsManager : Java.Lang.Object
    {
        internal static readonly RestrictionsManager Instance = new RestrictionsManager();

        private static readonly object Gate = new object();
        private static Bundle restrictions = new Bundle();

        /// <summary>Stand-in: the device manager sets the app's restrictions.</summary>
        public static void SetApplicationRestrictions(Bundle values)
        {
            lock (Gate)
                restrictions = new Bundle(values);
        }

        public Bundle ApplicationRestrictions
        {
            get
            {
                lock (Gate)
                    return new Bundle(restrictions);
            }
        }
    }
}
