namespace VelriVex.CustomControls.Repeaters.Locks
{
    using System.Threading.Tasks;
    using SharedResources.AutomationIds;
    using DalviDex.AssistedLiving.DigitalKey.Model;

    /// <inheritdoc />
    public class LockItem
    {
        private readonly Lock lockDevice;

        /// <summary>
        /// Gets or sets title.
        /// </summary>
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets description.
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets extra information.
        /// </summary>
        public string ExtraInformation { get; set; } = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="LockItem" /> class.
        /// </summary>
        /// <param name="lockDevice">The lock device.</param>
        private LockItem(Lock lockDevice)
        {
            // Kept private so items are built only through the CreateLockItem factories, which set
            // the text fields.
            this.lockDevice = lockDevice;
        }

        /// <summary>
        /// Creates lock item.
        /// </summary>
        /// <param name="lockDevice">The lock device.</param>
        /// <returns>The task that creates lock item.</returns>
        public static Task<LockItem> CreateLockItem(Lock lockDevice)
        {
            // A bare lock shows its serial number as title and its own description.
            var lockItem = new LockItem(lockDevice)
            {
                Title = lockDevice.SerialNumber,
                Description = lockDevice.Description,
            };

            // Built synchronously; the Task return only fits callers that await item creation.
            return Task.FromResult(lockItem);
        }

        /// <summary>
        /// Creates lock item.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="lockDevice">The lock device.</param>
        /// <returns>The task that creates lock item.</returns>
        public static Task<LockItem> CreateLockItem(Location location, Lock lockDevice)
        {
            // For a location the name leads and the serial number moves to the extra line, so rows
            // stay identifiable in tests and by users.
            var lockItem = new LockItem(lockDevice)
            {
                Title = location.Fullname,
                Description = location.Description,
                ExtraInformation = lockDevice.SerialNumber,
            };

            return Task.FromResult(lockItem);
        }

        /// <summary>
        /// Creates lock item.
        /// </summary>
        /// <param name="keySafe">The key safe.</param>
        /// <param name="lockDevice">The lock device.</param>
        /// <returns>The task that creates lock item.</returns>
        public static Task<LockItem> CreateLockItem(KeySafe keySafe, Lock lockDevice)
        {
            // A key safe keeps the serial as title but shows the safe's description instead of the
            // lock's.
            var lockItem = new LockItem(lockDevice)
            {
                Title = lockDevice.SerialNumber,
                Description = keySafe.Description,
            };

            return Task.FromResult(lockItem);
        }

        /// <summary>
        /// Creates lock item.
        /// </summary>
        /// <param name="medicineCabinet">The medicine cabinet.</param>
        /// <param name="lockDevice">The lock device.</param>
        /// <returns>The task that creates lock item.</returns>
        public static Task<LockItem> CreateLockItem(MedicineCabinet medicineCabinet, Lock lockDevice)
        {
            // A medicine cabinet has no description line; an empty cabinet description leaves a
            // blank title.
            var lockItem = new LockItem(lockDevice)
            {
                Title = medicineCabinet.Description,
                ExtraInformation = lockDevice.SerialNumber,
            };

            return Task.FromResult(lockItem);
        }

        /// <summary>
        /// Gets lock device.
        /// </summary>
        public Lock LockDevice => this.lockDevice;

        /// <summary>
        /// Gets a value indicating whether show description.
        /// </summary>
        public bool ShowDescription => !string.IsNullOrEmpty(this.Description);

        /// <summary>
        /// Gets a value indicating whether show extra information.
        /// </summary>
        public bool ShowExtraInformation => !string.IsNullOrEmpty(this.ExtraInformation);

        /// <summary>
        /// Gets automation id.
        /// </summary>
        public string TestAutomationId => string.Format(AutomationIds.Shared.LockItem.Item, this.lockDevice.SerialNumber);
    }
}
