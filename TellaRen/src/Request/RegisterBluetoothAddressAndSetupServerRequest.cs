/*
 * Registers a Bluetooth address through the base request, then sets up each server connection
 * again so that all of them use the newly saved address and server information.
 */
using System.Threading.Tasks;
using TellaRen.Response;
using DalviDex.AssistedLiving.Request;

namespace TellaRen.Request
{
    public class RegisterBluetoothAddressAndSetupServerRequest : RegisterBluetoothAddressRequest<RenritoPhoneCoreApi>
    {
        public RegisterBluetoothAddressAndSetupServerRequest(string bluetoothAdress) : base(bluetoothAdress) { }

        protected override async Task<RegisterBluetoothAddressResponse> ProcessRequest()
        {
            // The base must finish first, because the Setup calls below read what it saved.
            RegisterBluetoothAddressResponse result = await base.ProcessRequest();

            //Update core servers as bluetooth address and server information has been saved
            Core.AssistedLivingManager.Server.Setup();
            Core.DigitalKeyManager.Server.Setup();
            Core.TimeAndAttendance.Server.Setup();
            Core.PersonalAssistanceManager.Server.Setup();
            Core.CommunicationManager.CommunicationServerConnector.Setup();
            // The base result is returned unchanged.
            return result;
        }
    }
}
