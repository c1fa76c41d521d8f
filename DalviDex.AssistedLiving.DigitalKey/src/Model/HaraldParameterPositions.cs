/*
 * Byte offsets into a Harald parameter block. NORVANIXTest and SaveCurves share offset 0x06,
 * offsets 0x05 and 0x09–0x0B are unnamed, and CRC sits at 0x3F.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    struct HaraldParameterPositions
    {
        public const int Version = 0x00;
        public const int MicSensitivity = 0x01;
        public const int MotorBacking = 0x02;
        public const int MotorPWM = 0x03;
        public const int BrakeLimit = 0x04;
        public const int NORVANIXTest = 0x06;
        public const int SaveCurves = 0x06;
        public const int NumberOfKnocks = 0x07;
        public const int EcoMode = 0x08;
        public const int MotorCurrentMax = 0x0C;
        public const int MotorCurrentCnt = 0x0D;
        public const int CRC = 0x3F;
    }
}
