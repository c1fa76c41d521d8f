/*
 * Core services the digital-key module needs: a Bluetooth manager and a DigitalKeyManager.
 */
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.AssistedLiving.DigitalKey
{
    public interface IDigitalKeySupportedCore : IAssistedLivingSupportedCore
    {
        IBluetoothManager BluetoothManager { get; }

        DigitalKeyManager DigitalKeyManager { get; }
    }
}
