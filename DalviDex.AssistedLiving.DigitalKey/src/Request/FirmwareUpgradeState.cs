/*
 * Lists the states of a firmware upgrade flow, covering waking the lock, transfer, testing,
 * recovery and the final outcome. Values are implicit, so numeric order is not flow order. For
 * example, UpgradeComplete is 9 while StartingRequest is 15.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public enum FirmwareUpgradeState
    {
        WakeLock,
        ButtonPressForBootloader,
        SettingBootMode,
        TransferingFirmware,
        TestLockAfterTransfer,
        RebootLockWhenInTrouble,
        SearchForLockAfterTrouble,
        SearchForLockAfterTroubleFailed,
        UpgradeFailed,
        UpgradeComplete,
        TestLockAfterTransferFailed,
        ConnectionFailed,
        DisconnectBatteryAndReportLock,
        SearchForLockAfterTroubleSuccess,
        ReadingLockParameters,
        StartingRequest,
        RebootLockAfterTransfer,
        FirmwareUpgradeAvailable,
        ConfirmFirmwareUpgrade,
        AcceptBatteryDisconnectIncaseOfTrouble,
        TestLockGeneric,
        TestLockGenericFailed
    } 
}
