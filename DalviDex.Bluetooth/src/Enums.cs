/*
 * Holds the Bluetooth library's shared enums: connection states, discovery kinds, write types,
 * characteristic property flags, GATT status codes and filter behaviours for classic discovery.
 */
using System;

namespace DalviDex.Bluetooth
{
  public enum ConnectionState
  {
    Disconnected,
    Connected,
    Disconnecting,
    RemoteDisconnecting,
    ConnectionFailed,
    Destroyed
  }

  public enum BluetoothDiscoveryType
  {
    Ble,
    Classic,
    BleAndClassic
  }

  public enum CharacteristicWriteType
  {
    WithResponse,
    WithoutResponse
  }

  /// <summary>
  /// Each property is its own bit, so a characteristic's properties combine with bitwise OR; for
  /// example Read together with Notify is 2 + 16 = 18, and testing a flag needs a mask rather than
  /// equality.
  /// </summary>
  [Flags]
  public enum CharacteristicProperties
  {
    None = 0,
    Broadcast = 1,
    Read = 2,
    WriteWithoutResponse = 4,
    Write = 8,
    Notify = 16,
    Indicate = 32
  }

  /// <summary>
  /// GATT status codes. Cast from the native status, so each value is the native code.
  /// </summary>
  public enum BleGattStatus
  {
    Success = 0,
    ReadNotPermitted = 2,
    WriteNotPermitted = 3,
    InsufficientAuthentication = 5,
    RequestNotSupported = 6,
    InvalidOffset = 7,
    InvalidAttributeLength = 13,
    InsufficientEncryption = 15,
    Error = 133,
    ConnectionCongested = 143,
    Failure = 257
  }

  public enum ClassicDiscovereyFilterBehaviour
  {
    AcceptAll,
    Exclude,
    MatchOneOrMore,
    MatchAll,
    MatchNone,
    MatchAllButNone
  }
}
