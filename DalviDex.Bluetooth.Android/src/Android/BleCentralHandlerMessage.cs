/*
 * Message codes for a BLE central handler: commands the central issues first, then, after the
 * Receivers comment, GATT result notifications, with UNKNOWN last.
 */
using Android.OS;

namespace DalviDex.Bluetooth.Android
{
    /// <summary>
    /// Values are implicit and count up from 0 in declaration order, so inserting a member shifts
    /// the code of every later member.
    /// </summary>
    enum BleCentralHandlerMessage
    {
        CREATE_BLUETOOTH_DEVICE,
        START_SCAN,
        STOP_SCAN,
        BOND_WITH_PERIPHERAL,
        CONNECT_TO_PERIPHERAL,
        DISCOVER_PERIPHERAL_SERVICES,
        WRITE_CHARACTERISTIC_NOTIFICATIONS,
        WRITE_DATA_TO_PERIPHERAL,
        DISCONNECT_FROM_PERIPHERAL,
        DISPOSE_PERIPHERAL,

        REQUEST_MTU_CHANGE,

        //Receivers
        PERIPHERAL_CONNECTION_STATE_CHANGED,
        PERIPHERAL_SERVICES_DISCOVERED,
        PERIPHERAL_CHARACTERISTIC_WRITTEN,
        PERIPHERAL_CHARACTERISTIC_CHANGED,
        PERIPHERAL_DESCRIPTOR_WRITTEN,
        UNKNOWN
    }
}
