// Stand-in for Android (Mono.Android): the AndroidX pieces the app uses (LocalBroadcastManager, AppCompatActivity).
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace AndroidX.LocalBroadcastManager.Content
{
    /// <summary>
    /// Broadcasts inside the app only. SendBroadcast delivers on the main thread to each receiver
    /// registered here whose filter matches; SendBroadcastSync delivers before it returns.
    /// </summary>
    public sealed class LocalBroadcastManager : Java.Lang.Object
    {
        private static readonly object InstanceGate = new object();
        private static LocalBroadcastManager instance;

        private readonly object gate = new object();
        private readonly List<(BroadcastReceiver receiver, IntentFilter filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();

        private LocalBroadcastManager()
        {
        }

        public static LocalBroadcastManager GetInstance(Context context)
        {
            lock (InstanceGate)
                return instance ??= new LocalBroadcastManager();
        }

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (this.gate)
                this.receivers.Add((receiver, filter));
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (this.gate)
                this.receivers.RemoveAll(entry => entry.receiver == receiver);
        }

        /// <summary>True when at least one receiver matched.</summary>
        public bool SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> targets = this.Match(intent);
            if (targets.Count == 0)
                return false;
            // Each receiver gets this copy of the intent, whereas AndroidX's LocalBroadcastManager
            // passes receivers the same Intent object the sender gave.
            Intent delivered = new Intent(intent);
            Context context = Android.App.Application.Context;
            Handler main = new Handler(Looper.MainLooper);
            foreach (BroadcastReceiver receiver in targets)
                main.Post(() => receiver.OnReceive(context, delivered));
            return true;
        }

        /// <summary>
        /// Only this intent is delivered, whereas AndroidX's version also runs, on the caller's
        /// thread, any broadcasts still pending from SendBroadcast.
        /// </summary>
        public void SendBroadcastSync(Intent intent)
        {
            Context context = Android.App.Application.Context;
            foreach (BroadcastReceiver receiver in this.Match(intent))
                receiver.OnReceive(context, new Intent(intent));
        }

        private List<BroadcastReceiver> Match(Intent intent)
        {
            IntentLog.BroadcastSent(intent);
            lock (this.gate)
                return this.receivers.Where(entry => entry.filter.Matches(intent)).Select(entry => entry.receiver).Distinct().ToList();
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}
