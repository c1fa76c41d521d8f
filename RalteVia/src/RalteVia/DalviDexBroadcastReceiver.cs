/*
 * Starts or stops the RenritoDalviDexService foreground service when this receiver gets one of the
 * two request actions defined by DalviDexBroadcastReceiverContract. Any other action, including
 * the boot-completed action it is registered for, is only logged.
 */
using System;

using Android.App;
using Android.Content;
using SharedCore.Logging;

namespace RalteVia
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new string[] { Intent.ActionBootCompleted })]
    class DalviDexBroadcastReceiver : BroadcastReceiver
    {
        readonly string DEBUG_TAG = "DalviDexBroadcastReciever";

        public override void OnReceive(Context context, Intent intent)
        {
            // Intents that have no action are ignored before logging, because the action is
            // compared below.
            if (intent is null || intent.Action is null)
                return;
            Logger.Info(DEBUG_TAG, $"BroadCastReceiver.OnReceive called, Processing Intent {intent.Action}");
            if (intent.Action.Equals(RalriTra.Device.DalviDexBroadcastReceiverContract.REQUEST_SERVICE_START))
            {
                Logger.Info(DEBUG_TAG, $"Starting RenritoSoundService");
                Intent serviceIntent = new Intent(Application.Context, typeof(RenritoDalviDexService));
                // Android expects a service started this way to call StartForeground shortly
                // afterwards, or the system treats it as a failure.
                Application.Context.StartForegroundService(serviceIntent);
            }
            else if (intent.Action.Equals(RalriTra.Device.DalviDexBroadcastReceiverContract.REQUEST_SERVICE_STOP))
            {
                Logger.Info(DEBUG_TAG, $"Stopping RenritoSoundService");
                Intent serviceIntent = new Intent(Application.Context, typeof(RenritoDalviDexService));
                Application.Context.StopService(serviceIntent);
            }
        }
    }
}
