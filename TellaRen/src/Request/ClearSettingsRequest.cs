/*
 * Wipes cached assisted-living data and permissions for a core that is not currently authorized.
 * When ClearSettings is set, it also clears settings, marks core init as not completed and reports
 * that registration is needed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Request;
using SharedCore.Settings.Model;
using DalviDex.AssistedLiving;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.Settings;

namespace TellaRen.Request
{
    public class ClearSettingsRequest : AbstractInitializedRequest<ClearSettingsResponse, IDigitalKeySupportedCore>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ClearSettingsRequest()
        {

        }

        /// <summary>
        /// When true, settings are cleared as well, InitCompleted is reset, and the response's
        /// NeedRegistration is true.
        /// </summary>
        public bool ClearSettings { get; set; }

        /// <inheritdoc />
        protected override async Task VerifyPreconditions()
        {
            await base.VerifyPreconditions();
            // The request is refused with an Unknown error while the manager is authorized.
            if (Core.AssistedLivingManager.Authorization.IsAuthorized)
            {
                throw new AssistedLivingException(AssistedLivingErrorCode.Unknown);
            }
        }

        /// <inheritdoc />
        protected override async Task<ClearSettingsResponse> ProcessRequest()
        {
            if (Core.Settings == null)
            {
                throw new Exception("SettingsManager not initialized");
            }

            // The cache and permissions are cleared whether or not ClearSettings is set.
            await Core.AssistedLivingManager.Cache.ClearAllData();
            await Core.AssistedLivingManager.Permissions.ClearPermissions();
            if (ClearSettings)
            {
                // The list passed holds only the Bluetooth address setting type.
                var cleared = await Core.AssistedLivingManager.Settings.ClearSettings(new List<CoreSettingType>
                {
                    AssistedLivingSettingTypes.DeviceBluetoothAddress

                });
                // A false result throws before InitCompleted is changed, so the core still counts
                // as initialised.
                if (!cleared)
                {
                    throw new SharedCoreException(SharedCoreErrorCode.Unknown, "Failed clearing settings");
                }

                Core.InitCompleted = false;
            }

            // NeedRegistration mirrors ClearSettings, for example false when only the cache and
            // permissions were cleared.
            return new ClearSettingsResponse
            {
                NeedRegistration = ClearSettings
            };
        }
    }
}
