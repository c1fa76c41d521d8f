/*
 * Command byte values for the bootloader protocol: read size, start and send.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols
{
    enum BootloaderProtocolCommand
    {
        CMD_READ_SIZE = 0xAA,
        CMD_START = 0xC1,
        CMD_SEND = 0xDD
    }
}
