using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Response
{
    /// <summary>
    /// Reply of a lock control (lock, unlock, arrive, depart) or depassivation request.
    /// </summary>
    public class LockControlResponse : B3FotaResponse
    {
        /// <summary>
        /// Whether the lock engine reported the control operation as successful.
        /// </summary>
        public bool LockEngineControlSuccessfull { get; set; }

        /// <summary>
        /// Set when the lock battery is possibly passivated and a depassivation should be offered.
        /// </summary>
        public bool AskForDepassivation { get; set; }

        /// <summary>
        /// Set when a critical firmware upgrade is available for the lock.
        /// </summary>
        public bool CriticalFirmwareUpgradeNeeded { get; set; }

        /// <summary>
        /// Battery status of the lock after the operation.
        /// </summary>
        public BatteryStatus BatteryStatus { get; set; } = BatteryStatus.Unknown;
    }
}
