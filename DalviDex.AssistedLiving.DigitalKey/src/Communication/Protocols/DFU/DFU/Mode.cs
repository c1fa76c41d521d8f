/*
 * Upgrade modes: test only, confirm only, or test and confirm.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.DFU
{
    public enum Mode
    {
        TEST_ONLY,

        CONFIRM_ONLY,

        TEST_AND_CONFIRM
    }
}
