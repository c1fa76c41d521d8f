/*
 * Response for registering a Bluetooth address; adds nothing to its base.
 */
using SharedCore.Response;
using Newtonsoft.Json;

namespace TellaRen.Response
{
	public class RegisterBluetoothAddressResponse : AbstractResponse
	{
		public RegisterBluetoothAddressResponse() : base()
		{
		}
	}
}
