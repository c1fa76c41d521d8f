/*
 * Holds the boolean permissions the user has for digital-key features. Initialize asks the
 * permission manager about one flag at a time, in a fixed order, and sets IsInitialized only after
 * all the queries finish. If a query throws, IsInitialized keeps its previous value and the flags
 * already written keep their new values. Locksmith permission implies management and all three
 * firmware flags. Setters are private, so only Initialize changes them.
 */
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.ResourcePermissions;
using SharedCore.ResourcePermissions;
using SharedCore.ResourcePermissions.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Authorization
{
    public class GrantedDigitalKeyPermission
    {
        #region -- Public properties --

        public bool IsInitialized { get; private set; }

        public bool IsDigitalKeyManagementEnabled { get; private set; }

        public bool IsLocksmithEnabled { get; private set; }

        public bool IsLocksmithReverseBeforeLockingEnabled { get; private set; }

        public bool EnableApplyB3FotaFirmware { get; private set; }

        public bool EnableCriticalFirmwareUpgradeHarald { get; private set; }

        public bool EnableCriticalFirmwareUpgradeTyra { get; private set; }

        public bool AllowOpenMedicineCabinet { get; private set; }

        public bool AllowOpenRestrictedMedicineCabinet { get; private set; }

        public bool AllowOpenRestrictedLockAndKeysafe { get; private set; }

        /// <summary>
        /// Computed, not stored, so it is true whenever management is on, including when management
        /// is granted through Locksmith.
        /// </summary>
        public bool EnablePushNotifications => IsDigitalKeyManagementEnabled;

        #endregion

        #region -- Internal methods --

        internal async Task Initialize(IPermissionManager permissionManager, string resourceId, string organisationId)
        {
            // Locksmith is read first because later lines OR it in. When it is true, the ||
            // short-circuits and those HasPermission calls are skipped. For example, with
            // Locksmith true, DigitalKeyManagement is never queried and the management flag
            // becomes true.
            IsLocksmithEnabled = await permissionManager.HasPermission(DigitalKeyPermissionType.Locksmith, resourceId, organisationId);
            IsDigitalKeyManagementEnabled = IsLocksmithEnabled || (await permissionManager.HasPermission(DigitalKeyPermissionType.DigitalKeyManagement, resourceId, organisationId));
            // Not implied by Locksmith: this flag is always queried on its own.
            IsLocksmithReverseBeforeLockingEnabled = await permissionManager.HasPermission(DigitalKeyPermissionType.LocksmithReverseBeforeLocking, resourceId, organisationId);
            EnableApplyB3FotaFirmware = IsLocksmithEnabled || (await permissionManager.HasPermission(DigitalKeyPermissionType.EnableApplyB3FotaFirmware, resourceId, organisationId));
            EnableCriticalFirmwareUpgradeHarald = IsLocksmithEnabled || (await permissionManager.HasPermission(DigitalKeyPermissionType.EnableCriticalFirmwareUpgradeForHarald, resourceId, organisationId));
            EnableCriticalFirmwareUpgradeTyra = IsLocksmithEnabled || (await permissionManager.HasPermission(DigitalKeyPermissionType.EnableCriticalFirmwareUpgradeForTyra, resourceId, organisationId));
            // The three access flags below are likewise independent of Locksmith.
            AllowOpenMedicineCabinet = await permissionManager.HasPermission(DigitalKeyPermissionType.OpenMedicineCabinet, resourceId, organisationId);
            AllowOpenRestrictedMedicineCabinet = await permissionManager.HasPermission(DigitalKeyPermissionType.OpenRestrictedMedicineCabinet, resourceId, organisationId);
            AllowOpenRestrictedLockAndKeysafe = await permissionManager.HasPermission(DigitalKeyPermissionType.OpenRestrictedLockAndKeysafe, resourceId, organisationId);

            // Set last, so it becomes true only after every query above has succeeded.
            IsInitialized = true;
        }

        #endregion
    }
}
