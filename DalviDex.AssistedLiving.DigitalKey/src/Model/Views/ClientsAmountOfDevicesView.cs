/*
 * Per-client counts of locks, locations, keysafes, medics and bluetooth tags, with the client's
 * ids; the setters are internal, so code outside the assembly can only read it.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Model.Views
{
    public class ClientsAmountOfDevicesView
    {
        public string ClientId { get; internal set; } = string.Empty;
        public string ClientExternalId { get; internal set; } = string.Empty;
        public int LockCount { get; internal set; }
        public int LocationCount { get; internal set; }
        public int KeysafeCount { get; internal set; }
        public int MedicCount { get; internal set; }
        public int BluetoothTagCount { get; internal set; }
    }
}
