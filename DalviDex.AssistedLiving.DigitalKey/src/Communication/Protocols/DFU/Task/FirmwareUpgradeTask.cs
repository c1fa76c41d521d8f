/*
 * Fixes the priority numbers that the concrete firmware upgrade tasks return, so that lower
 * numbers rank earlier in comparisons.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Task
{
    public abstract class FirmwareUpgradeTask : DfuTask<DFU.Settings, DFU.State>
    {
        public static readonly int PRIORITY_VALIDATE = 0;
        public static readonly int PRIORITY_RESET_INITIAL = 1;
        /// <summary>
        /// Resolves to 2, and erase settings to 3; the after-upload test and confirm both resolve
        /// to 4, reset is 10 and confirm after reset is 11.
        /// </summary>
        public static readonly int PRIORITY_UPLOAD = PRIORITY_RESET_INITIAL + 1;
        public static readonly int PRIORITY_ERASE_SETTINGS = PRIORITY_UPLOAD + 1;
        public static readonly int PRIORITY_TEST_AFTER_UPLOAD = PRIORITY_ERASE_SETTINGS + 1;
        public static readonly int PRIORITY_CONFIRM_AFTER_UPLOAD = PRIORITY_ERASE_SETTINGS + 1;
        public static readonly int PRIORITY_RESET = 10;
        public static readonly int PRIORITY_CONFIRM_AFTER_RESET = PRIORITY_RESET + 1;
    }
}
