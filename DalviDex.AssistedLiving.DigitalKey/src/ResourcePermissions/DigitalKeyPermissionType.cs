using System;

using SharedCore.ResourcePermissions;
using SharedCore.ResourcePermissions.Model;

namespace DalviDex.AssistedLiving.DigitalKey.ResourcePermissions
{
    /// <summary>
    /// Permissions of the digital key module. Each one has a fixed GUID and starts switched off.
    /// </summary>
    public class DigitalKeyPermissionType : ResourcePermission
    {
        /// <summary>
        /// The GUIDs must stay fixed: the server's permission Value is parsed as a GUID and matched
        /// against them, and restricted locks name the permission that opens them by its GUID.
        /// </summary>
        public static readonly DigitalKeyPermissionType DigitalKeyManagement = new DigitalKeyPermissionType(id: Guid.Parse("34c46764-aa73-4ae0-979e-6bde951aa083"), name: $"{nameof(DigitalKeyManagement)}", defaultState: false);
        public static readonly DigitalKeyPermissionType Locksmith = new DigitalKeyPermissionType(id: Guid.Parse("7f05b091-b3d9-4c14-a894-0c8e9ac69206"), name: $"{nameof(Locksmith)}", defaultState: false);
        public static readonly DigitalKeyPermissionType LocksmithReverseBeforeLocking = new DigitalKeyPermissionType(id: Guid.Parse("c0248156-b39a-45ba-b249-645a576b47ad"), name: $"{nameof(LocksmithReverseBeforeLocking)}", defaultState: false);
        public static readonly DigitalKeyPermissionType EnableApplyB3FotaFirmware = new DigitalKeyPermissionType(id: Guid.Parse("52c2b273-1513-4059-9fde-0c55c397dad8"), name: $"{nameof(EnableApplyB3FotaFirmware)}", defaultState: false);
        public static readonly DigitalKeyPermissionType EnableCriticalFirmwareUpgradeForHarald = new DigitalKeyPermissionType(id: Guid.Parse("29de25b0-c28a-4d7c-a141-3d434da6fb4c"), name: $"{nameof(EnableCriticalFirmwareUpgradeForHarald)}", defaultState: false);
        public static readonly DigitalKeyPermissionType EnableCriticalFirmwareUpgradeForTyra = new DigitalKeyPermissionType(id: Guid.Parse("d93ea65d-62fa-4dcb-843b-494d25713f26"), name: $"{nameof(EnableCriticalFirmwareUpgradeForTyra)}", defaultState: false);
        public static readonly DigitalKeyPermissionType OpenMedicineCabinet = new DigitalKeyPermissionType(id: Guid.Parse("71e3719a-2327-4b99-8348-fae793082f51"), name: $"{nameof(OpenMedicineCabinet)}", defaultState: false);
        public static readonly DigitalKeyPermissionType OpenRestrictedMedicineCabinet = new DigitalKeyPermissionType(id: Guid.Parse("009289a5-fa65-4081-ae81-9b1ca8b3322e"), name: $"{nameof(OpenRestrictedMedicineCabinet)}", defaultState: false);
        public static readonly DigitalKeyPermissionType OpenRestrictedLockAndKeysafe = new DigitalKeyPermissionType(id: Guid.Parse("c033e191-320a-4f82-82d2-9d6338ebd563"), name: $"{nameof(OpenRestrictedLockAndKeysafe)}", defaultState: false);

        public DigitalKeyPermissionType(Guid id, string name, bool defaultState) : base(id, name, defaultState)
        {
        }

        /// <summary>
        /// Registers every DigitalKeyPermissionType that GetAll finds. Adding a new static instance
        /// is enough to have it registered.
        /// </summary>
        public static void RegisterPermisstionTypes(IPermissionManager permissionManager)
        {
            foreach (DigitalKeyPermissionType permissionType in GetAll<DigitalKeyPermissionType>())
            {
                permissionManager.RegisterPermission(permissionType);
            }
        }
    }
}
