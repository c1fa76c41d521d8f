namespace RalriTra.Device
{
    /// <summary>
    /// The local broadcasts the app's receiver answers: start or stop the foreground service that
    /// keeps the app running in the background.
    /// </summary>
    public static class DalviDexBroadcastReceiverContract
    {
        public const string REQUEST_SERVICE_START = "se.dalvidex.renrito.REQUEST_SERVICE_START";
        public const string REQUEST_SERVICE_STOP = "se.dalvidex.renrito.REQUEST_SERVICE_STOP";
    }
}
