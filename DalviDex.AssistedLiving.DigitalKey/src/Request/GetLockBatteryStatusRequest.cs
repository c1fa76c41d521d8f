/*
 * Returns the battery status of one lock. The backend is queried only when the lock exists in the
 * local model and the server connection reports Connected. A fresh backend value is written back
 * to the model together with its critical-since time and a configured delay setting.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Server;
using DalviDex.AssistedLiving.DigitalKey.Server.Response;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using DalviDex.AssistedLiving.Request;
using SharedCore;
using SharedCore.Logging;
using SharedCore.Server;
using SharedCore.Settings.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
	public class GetLockBatteryStatusRequest : AbstractLoggedInRequest<GetLockBatteryStatusResponse, IDigitalKeySupportedCore>
	{
		private readonly string DEBUG_TAG = "GetLockBatteryStatusRequest";

		public String LockId { get; set; } = string.Empty;

		protected async override Task<GetLockBatteryStatusResponse> ProcessRequest()
		{
			// Unknown is returned when the lock is missing, the server is unreachable, the
			// response is null, or an exception is thrown before the assignment below.
			BatteryStatus batteryStatus = BatteryStatus.Unknown;

			// Lock must exist in DB, otherwise the battery status is not requested
			var lockDb = await Core.DigitalKeyManager.Model.GetLockByObjectId(LockId);
			if (lockDb == null)
			{
				return new GetLockBatteryStatusResponse()
				{
					Battery = batteryStatus
				};
			}
			try
			{
				// Get Battery status from backend
				if (await Core.ConnectionStatus.GetConnectionStatus<ServerConnection>(true) == ServerConnectionState.Connected)
				{
					var batteryStatusResponse = await Core.DigitalKeyManager.Server.GetBatteryStatus(LockId);
					if(batteryStatusResponse != null)
					{
						// The backend's numeric value is cast straight to the enum, with no range
						// check.
						batteryStatus = (BatteryStatus)batteryStatusResponse.BatteryStatus;
						Logger.Debug(DEBUG_TAG, $"Backend delivered BatteryStatus: {batteryStatusResponse}");
						TimeSpan criticalBatteryDenyLockCommunicationDelayThreshold = Core.Settings.GetCoreSetting<TimeSpan>(DigitalKeySettingTypes.CriticalBatteryDenyLockCommunicationDelay);
						await Core.DigitalKeyManager.Model.UpdateLockBatteryStatus(LockId, batteryStatus, batteryStatusResponse.BatteryCriticalSince, criticalBatteryDenyLockCommunicationDelayThreshold);
					}
				}
			}
			catch (Exception e)
			{
				// The exception is swallowed. If the model update fails after the cast, the
				// backend's status is still returned.
				Logger.Error(DEBUG_TAG, $"Failed getting Battery status for LockId {LockId}. Message: {e}", e);
			}
			return new GetLockBatteryStatusResponse()
			{
				Battery = batteryStatus
			};
		}
	}
}
