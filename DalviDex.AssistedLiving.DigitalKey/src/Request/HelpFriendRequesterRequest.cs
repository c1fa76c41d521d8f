/*
 * Client side of the help exchange, with the same Bluetooth preconditions as the server side. It
 * puts the address captured by the base class into the response. After a run that was not
 * cancelled and has a non-empty address, it saves that address to core settings.
 */
using System.Threading.Tasks;
using SharedCore.Device;
using SharedCore.Exceptions;
using SharedCore.Settings.Model;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.Settings;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public class HelpFriendRequesterRequest : AbstractHelpFriendRequest
    {
        protected override async Task VerifyPreconditions()
        {
            await base.VerifyPreconditions();

            if (!Core.BluetoothManager.IsBluetoothEnabled)
                throw new SharedCoreException(SharedCoreErrorCode.BluetoothNotEnabled);

            await DevicePermissions.CheckAndRequestBluetoothPermissionAsync(false);
        }

        public HelpFriendRequesterRequest()
        {
            PeerRole = PeerRoleType.Client;
        }

        protected override async Task<HelpFriendResponse> ProcessRequest()
        {
            var response = await base.ProcessRequest();

            // Cancelled runs and empty addresses leave the stored setting untouched.
            if (!response.HasBeenCancelled &&
                !string.IsNullOrEmpty(response.LocalDeviceAddress))
            {
                // Colons are removed before saving, for example "AA:BB:CC:11:22:33" becomes
                // "AABBCC112233".
                await Core.Settings.UpdateCoreSetting(AssistedLivingSettingTypes.DeviceBluetoothAddress,
                    response.LocalDeviceAddress.Replace(":", ""));
            }

            return response;
        }

        protected override async Task<HelpFriendResponse> CreateResponse()
        {
            var response = await base.CreateResponse();

            // Copies the address set by the base class's event handler; it stays empty if no event
            // arrived.
            response.LocalDeviceAddress = foundClientDeviceAddress;

            return response;
        }
    }
}
