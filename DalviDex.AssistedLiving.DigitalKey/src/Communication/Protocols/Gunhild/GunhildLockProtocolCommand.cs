namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.Gunhild
{
    /// <summary>
    /// Members are listed out of numeric order, so check values rather than position when adding a
    /// command.
    /// </summary>
    enum GunhildLockProtocolCommand
    {
        /// <summary>
        /// No request of ours is outstanding; 0x00 is not a command the lock answers.
        /// </summary>
        COMMANDS_FROM_CENTRAL = 0x00,
        CMD_LOGIN = 0x01,
        CMD_AUTHENTICATE = 0x10,
        CMD_CONTROL_LOCK = 0x20,
        CMD_SET_SETTING = 0x21,
        CMD_GET_SETTINGS = 0x22,
        CMD_GET_LOG_DATA = 0x23,
        CMD_GET_LOCK_INFORMATION = 0x2A,
        CMD_GET_COUNTERS = 0x2B,
        CMD_LOGOUT = 0x25,
        CMD_ENABLE_DFU = 0x26,
        CMD_SET_USB_OPTION = 0x27,
        CMD_CONTROL_LOCK_UNLOCKED = 0x40
    }
}
