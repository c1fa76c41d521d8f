namespace VelriVex.CustomControls
{
    using SharedResources.AutomationIds;
    using DalviDex.AssistedLiving.DigitalKey.Model;
    using VelriVex.Enums;

    /// <inheritdoc />
    public class RenritoMixedListItem
    {
        private readonly Lock lockDevice;

        /// <summary>
        /// Gets or sets id.
        /// </summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        public string DisplayName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets comment.
        /// </summary>
        public string Comment { get; set; } = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="RenritoMixedListItem"/> class.
        /// </summary>
        /// <param name="lockDevice">The lock device.</param>
        public RenritoMixedListItem(Lock lockDevice)
        {
            // Stays null when the parameterless constructor is used, so every member reading the
            // lock must tolerate null.
            this.lockDevice = lockDevice;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RenritoMixedListItem"/> class.
        /// </summary>
        public RenritoMixedListItem()
        {
        }

        /// <summary>
        /// Gets automation id.
        /// </summary>
        public string TestAutomationId => string.Format(AutomationIds.Shared.RenritoMixedListItem.Item, this.DisplayName);

        /// <summary>
        /// Gets or sets the item type.
        /// </summary>
        public MixedItemType ItemType { get; set; }

        /// <summary>
        /// Gets lock device.
        /// </summary>
        public Lock LockDevice => this.lockDevice;

        /// <summary>
        /// Gets low battery status.
        /// </summary>
        public BatteryStatus BatteryStatus => this.lockDevice?.LastKnownBatteryStatus ?? BatteryStatus.Unknown;

        /// <summary>
        /// Gets a value indicating whether show battery status.
        /// </summary>
        public bool ShowBatteryStatus
        {
            get
            {
                // Without the digital key management permission no battery warning is shown,
                // whatever the lock reports.
                if (!AbstractVelriVex.Core.DigitalKeyManager.Authorization.Permissions.IsDigitalKeyManagementEnabled)
                {
                    return false;
                }

                // A battery that needs replacement is always flagged for permitted users,
                // regardless of the critical icon setting.
                if (this.BatteryStatus == BatteryStatus.Discharged)
                {
                    return true;
                }

                // Relies on the enum ordering: statuses at or above Critical count as critical,
                // and a missing CoreInfo hides them.
                return AbstractVelriVex.Core.CoreInfo?.ShowCriticalBatteryInformationIcons == true && this.BatteryStatus >= BatteryStatus.Critical;
            }
        }
    }
}
