/*
 * Server side of the help exchange: before the session runs it requires Bluetooth to be on,
 * throwing BluetoothNotEnabled otherwise, and then checks and requests Bluetooth permission.
 */
using System.Threading.Tasks;
using SharedCore.Device;
using SharedCore.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    public class HelpFriendAssistantRequest : AbstractHelpFriendRequest
    {
        protected override async Task VerifyPreconditions()
        {
            // The base checks run first, so their failures surface before any Bluetooth check.
            await base.VerifyPreconditions();

            if (!Core.BluetoothManager.IsBluetoothEnabled)
                throw new SharedCoreException(SharedCoreErrorCode.BluetoothNotEnabled);

            await DevicePermissions.CheckAndRequestBluetoothPermissionAsync(false);
        }

        public HelpFriendAssistantRequest()
        {
            PeerRole = PeerRoleType.Server;
        }
    }
}
