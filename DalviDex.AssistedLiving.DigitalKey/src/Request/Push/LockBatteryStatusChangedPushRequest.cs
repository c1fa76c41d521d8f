/*
 * Handles a push message saying a lock's battery status changed. It reads the lock id from the
 * JSON, requires a live server connection, and fetches the current battery status from the server.
 * It then stores that status in the model together with the critical-battery delay setting. Every
 * failure is caught and logged, and the handler always returns an empty response.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SharedCore.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Notifications.MessageContent;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Notifications.Request;
using SharedCore.Notifications.Response;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Settings;

namespace DalviDex.AssistedLiving.DigitalKey.Request.Push
{
	public class LockBatteryStatusChangedPushRequest: AbstractIncommingPushRequest<IDigitalKeySupportedCore>
	{
		private readonly string DEBUG_TAG = "LockBatteryStatusChangedPushRequest";
			
		protected override async Task<IncomingPushResponse> ProcessRequest()
		{
			try
			{
				var changedLock = JsonHelper.DeserializeObject<JsonLockBatteryStatusChanged>(Message);
			
				
				// A message that deserializes to null is reported as a JSON error and logged
				// through the catch below.
				if (changedLock == null)
				{
					throw new SharedCoreException(SharedCoreErrorCode.JsonDeserializationError, $"Broken PushMessage: {nameof(LockBatteryStatusChangedPushRequest)}");
				}

				Logger.Info(DEBUG_TAG, $"Changed Lock Battery Status with Id: {changedLock.LockId}");
				
				var connectionStatus = await Core.ConnectionStatus.GetConnectionStatus<Server.ServerConnection>(true);
				// Without a connection nothing is fetched; the NoConnection code is logged at info
				// level rather than as an error.
				if (connectionStatus != SharedCore.Server.ServerConnectionState.Connected)
				{
					throw new SharedCoreException(SharedCoreErrorCode.NoConnection);
				}

				var updatedBatteryStatus = await Core.DigitalKeyManager.Server.GetBatteryStatus(changedLock.LockId);
				// A null status from the server leaves the model unchanged, with no error.
				if (updatedBatteryStatus != null)
				{
					
						var criticalBatteryDenyLockCommunicationDelay = Core.Settings.GetCoreSetting<TimeSpan>(DigitalKeySettingTypes.CriticalBatteryDenyLockCommunicationDelay);
						
						// The server's numeric status is cast straight to BatteryStatus, and the
						// critical-since time and the delay are passed along with it.
						await Core.DigitalKeyManager.Model.UpdateLockBatteryStatus(changedLock.LockId, (BatteryStatus) updatedBatteryStatus.BatteryStatus, updatedBatteryStatus.BatteryCriticalSince, criticalBatteryDenyLockCommunicationDelay);				
				}
			}
			catch (SharedCoreException exception)
			{
				if (exception.GetEnumErrorCode() == SharedCoreErrorCode.NoConnection)
				{
					Logger.Info(DEBUG_TAG,
						$"Unable to update ChangeLockBatteryStatus from notification due to: {exception.Message}");
				}
				else
				{
					Logger.Error(DEBUG_TAG,
						$"SharedCoreException when updating ChangeLockBatteryStatus from notification. Exception: {exception}",
						exception);
				}
			}
			catch (AssistedLivingException exception)
			{
				Logger.Error(DEBUG_TAG, $"TellaRenException when updating ChangeLockBatteryStatus from notification. Exception: {exception}", exception);
			}
			catch (Exception exception)
			{
				Logger.Error(DEBUG_TAG, $"Unhandled Exception when updating ChangeLockBatteryStatus from notification. Exception: {exception}", exception);
			}
			
			
			
			// Reached on success and after every caught failure.
			return new IncomingPushResponse();
		}
	}
}
