/*
 * Byte offsets into a Harald EE data block, kept as constants on an empty struct. UnlockCnt
 * through SWDTCnt are spaced two apart, as are WakeUpCnt and ConnectionCnt, which leaves room for
 * two-byte values. CRC is the highest offset listed, 0x3F.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Helpers
{
    struct HaraldEEDataPositions
    {
        public const int Version = 0x00;
        public const int BattBefore = 0x01;
        public const int BattAfter = 0x02;
        public const int SWMajor = 0x03;
        public const int SWMinor = 0x04;
        public const int LockMode = 0x05;
        public const int UnlockCnt = 0x06;
        public const int StartCnt = 0x08;
        public const int LockCnt = 0x0A;
        public const int WDTCnt = 0x0C;
        public const int SWDTCnt = 0x0E;
        public const int LockType = 0x10;
        public const int DoorType = 0x11;
        public const int Distance = 0x12;
        public const int WakeUpCnt = 0x13;
        public const int ConnectionCnt = 0x15;
        public const int CRC = 0x3F;
    }
}
