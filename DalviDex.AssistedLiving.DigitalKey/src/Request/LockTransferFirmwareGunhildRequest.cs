/*
 * Upgrades a lock's firmware over Bluetooth by running upload sessions one after another until the
 * lock reports the firmware as installed, the request is cancelled, or an early stop applies.
 * ProcessRequest checks the transport, loads the firmware file and the lock record, then loops.
 * Each pass builds a fresh session, listens to its state and progress events, and disposes it.
 * Session_StateChanged records the previous and current firmware states, and the loop reads them
 * after each session to decide whether to stop, wait for the rebooting lock to reappear through
 * BLE discovery, or raise the target end state. Session progress is passed on to subscribers with
 * the current state attached.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.NordicSemiconductor;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Sessions;
using DalviDex.Bluetooth;
using DalviDex.Bluetooth.Transport;
using Resources = SharedResources.Resources.SharedResource;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
	public class LockTransferFirmwareGunhildRequest : AbstractLockSessionRequest<AbstractLockSessionResponse>
	{
		private readonly string DEBUG_TAG;

		private readonly AutoResetEvent firmwareStateTrigger = new AutoResetEvent(false);

		private readonly FirmwareFile firmwareFile;

		/// <summary>
		/// When true, the loop ends as soon as the lock reports the Test state, without going on to
		/// confirmation.
		/// </summary>
		private readonly bool onlyUploadAndTest;

		/// <summary>
		/// Set by the discovery handler when the lock is seen; after a reset it is waited on for up
		/// to 40 seconds.
		/// </summary>
		private readonly AutoResetEvent deviceDiscoveryTrigger = new AutoResetEvent(false);

		/// <summary>
		/// Changed only by Session_StateChanged; both fields start at the enum's default value.
		/// </summary>
		private SmpFirmwareState previousGunhildFirmwareState;

		private SmpFirmwareState currentGunhildFirmwareState;

		private Model.Lock lockDevice;

		public event EventHandler<FirmwareUpgradeRequestProgressChangedEventArgs> FirmwareUpgradeProgressChanged;

		public LockTransferFirmwareGunhildRequest(string lockId, FirmwareFile firmwareFile, bool onlyUploadAndTest)
			: base(lockId)
		{
			DEBUG_TAG = base.LockId + " - LockTransferFirmwareGunhildRequest";
			this.firmwareFile = firmwareFile;
			this.onlyUploadAndTest = onlyUploadAndTest;
		}

		internal override void CreateSessionFailedReport(Exception exception)
		{
			// A failure that is not a DigitalKeyException is reported with error code 255 and
			// minor code 0.
			DigitalKeyException ex = exception as DigitalKeyException;
			Logger.Debug(DEBUG_TAG, "Adding comm-fail report for submission to backend 'later'", "CreateSessionFailedReport", 57);
			OnCreateLockReport(new CommunicationFailedLockReport
			{
				ErrorCode = ((ex != null) ? ex.ErrorCode : 255),
				MinorErrorCode = ((ex != null) ? ex.MinorErrorCode : 0)
			});
		}

		internal override async Task ProcessRequest(AbstractTransport transport, Model.Lock lockObject)
		{
			BleCentralSessionTransport bleTransport = transport as BleCentralSessionTransport;
			if (bleTransport == null)
			{
				throw new DigitalKeyException(DigitalKeyErrorCode.IncompatibleLockTransport);
			}
			if (!(await firmwareFile.LoadContent(base.Core.DigitalKeyManager.Model)))
			{
				throw new DigitalKeyException(DigitalKeyErrorCode.FirmwareFileNotAvailable);
			}
			// Stored so the discovery handler can match the lock's serial number while the lock
			// reboots.
			lockDevice = await base.Core.DigitalKeyManager.Model.GetLockByObjectId(LockId);
			if (lockDevice == null)
			{
				throw new DigitalKeyException(DigitalKeyErrorCode.MissingLock);
			}
			// Null for the first session; set to Confirm after a reboot from Test so the next
			// session picks up at that stage.
			SmpFirmwareState? expectedNextStage = null;
			DfuSessionTransport dfuTransport = new DfuSessionTransport(base.Core.BluetoothManager, lockObject.SerialNumber, lockObject.DeviceAddress, lockObject.DiscoveredIdentifier);
			DeviceInformationSessionTransport deviceInformationTransport = new DeviceInformationSessionTransport(base.Core.BluetoothManager, lockObject.SerialNumber, lockObject.DeviceAddress, lockObject.DiscoveredIdentifier);
			// The first target is Test for upload-and-test only, otherwise Confirm; it is raised
			// to Installed once the lock is past confirmation.
			SmpFirmwareState sessionEndState = (onlyUploadAndTest ? SmpFirmwareState.Test : SmpFirmwareState.Confirm);
			while (currentGunhildFirmwareState != SmpFirmwareState.Installed && !base.HasBeenCancelled)
			{
				Exception sessionException = null;
				GunhildFirmwareUploadSession session = new GunhildFirmwareUploadSession(bleTransport, dfuTransport, deviceInformationTransport, base.LockId, base.Core.DigitalKeyManager.Authorization, base.Core.Settings, base.Core.Analytics, base.Core.DigitalKeyManager.Model, base.Core.BluetoothManager, sessionEndState, expectedNextStage);
				session.ExtendedExecutionSeconds = 600;
				session.SetFirmwareFile(firmwareFile);
				try
				{
					// Handlers are attached before the session runs and detached in finally, so
					// each session is unhooked before disposal and later passes do not stack
					// subscriptions.
					session.StateChanged += Session_StateChanged;
					session.FotaUpgradeProgressChanged += Session_FirmwareUpgradeProgressChanged;
					await RunSession(session);
				}
				catch (Exception ex)
				{
					sessionException = ex;
				}
				finally
				{
					session.StateChanged -= Session_StateChanged;
					session.FotaUpgradeProgressChanged -= Session_FirmwareUpgradeProgressChanged;
					((IDisposable)session)?.Dispose();
				}
				if (sessionException != null)
				{
					// In background processing, any session error ends the loop quietly instead of
					// throwing.
					if (base.IsProcessingInBackground)
					{
						break;
					}
					// Only McuMgrException is tolerated; if the link is still connected, the loop
					// retries from the state already reached.
					McuMgrException ex2 = sessionException as McuMgrException;
					if (ex2 == null)
					{
						throw sessionException;
					}
					if (!session.SmpCommunicator.Protocol.Transport.Connected)
					{
						throw new DigitalKeyException(DigitalKeyErrorCode.BluetoothConnectionLost, ex2.Message);
					}
				}
				if (currentGunhildFirmwareState == SmpFirmwareState.Test && onlyUploadAndTest)
				{
					Logger.Info(DEBUG_TAG, "Selected Firmware (" + firmwareFile.Name + ") is Uploaded and Enabled for Test. Request flagged for only Upload And Test, shut down");
					break;
				}
				// A reset after Test or Idle means the lock is rebooting. For example, Test then
				// Reset sets the expected stage to Confirm and the target to Installed, while Idle
				// then Reset only triggers rediscovery.
				if (currentGunhildFirmwareState == SmpFirmwareState.Reset && (previousGunhildFirmwareState == SmpFirmwareState.Test || previousGunhildFirmwareState == SmpFirmwareState.Idle))
				{
					if (currentGunhildFirmwareState == SmpFirmwareState.Reset && previousGunhildFirmwareState == SmpFirmwareState.Test)
					{
						expectedNextStage = SmpFirmwareState.Confirm;
					}
					Logger.Info(DEBUG_TAG, $"Current session state: {currentGunhildFirmwareState} and Previous state was: {previousGunhildFirmwareState} device is rebooting lets find it before running session again.");
					this.FirmwareUpgradeProgressChanged?.Invoke(this, new FirmwareUpgradeRequestProgressChangedEventArgs(100, SmpFirmwareState.Reset));
					DigitalKeyException deviceNotFoundException = null;
					// Gives the lock time to go down before scanning begins.
					await Task.Delay(TimeSpan.FromMilliseconds(5000.0));
					UpdateStatus(Resources.TextSearchingForLock);
					base.Core.BluetoothManager.BluetoothDeviceFound += BluetoothManager_BluetoothDeviceFound;
					// The scan is filtered to a single service identifier; matches are checked in
					// BluetoothManager_BluetoothDeviceFound.
					await base.Core.BluetoothManager.DiscoverBluetoothDevicesAsync(BluetoothDiscoveryType.Ble, new List<Guid>
					{
						Guid.Parse("1FC73F30-3C4C-4867-AB73-8C4F8363E873")
					});
					// WaitOne runs on the thread pool so the blocking wait does not hold this
					// async flow's thread; it returns false after 40 seconds without a match.
					if (!(await Task.Run(() => deviceDiscoveryTrigger.WaitOne(TimeSpan.FromSeconds(40.0)))))
					{
						Logger.Warn(DEBUG_TAG, "Device not found within allowed timeout");
						deviceNotFoundException = new DigitalKeyException(DigitalKeyErrorCode.BluetoothDeviceNotFound, (int)currentGunhildFirmwareState);
					}
					// Unsubscribing and stopping the scan happen before any throw, so discovery
					// does not keep running after a failure.
					base.Core.BluetoothManager.BluetoothDeviceFound -= BluetoothManager_BluetoothDeviceFound;
					await base.Core.BluetoothManager.StopDiscoverBluetoothDevices();
					if (deviceNotFoundException != null)
					{
						throw deviceNotFoundException;
					}
					if (previousGunhildFirmwareState == SmpFirmwareState.Test)
					{
						sessionEndState = SmpFirmwareState.Installed;
					}
					deviceNotFoundException = null;
				}
				else if (currentGunhildFirmwareState > SmpFirmwareState.Confirm)
				{
					// States ordered after Confirm in the enum mean confirmation is done, so the
					// next session aims for Installed.
					sessionEndState = SmpFirmwareState.Installed;
				}
				sessionException = null;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Drops all subscribers so the disposed request holds no references to them.
				this.FirmwareUpgradeProgressChanged = null;
			}
			base.Dispose(disposing);
		}

		private void BluetoothManager_BluetoothDeviceFound(object sender, DiscoveredDeviceEventArgs e)
		{
			// With no lock record, any device found ends the wait; otherwise the advertised name
			// must equal the lock's serial number.
			if (lockDevice == null || e.Name == lockDevice.SerialNumber)
			{
				Logger.Info(DEBUG_TAG, $"Found Lock: {e.Name} RSSI: {e.RSSI}, this is what we are looking for.");
				deviceDiscoveryTrigger.Set();
			}
		}

		private void Session_FirmwareUpgradeProgressChanged(object sender, FotaSessionTransferProgressEventArgs e)
		{
			// Session percentages are passed on together with the state that was current when the
			// progress arrived.
			this.FirmwareUpgradeProgressChanged?.Invoke(this, new FirmwareUpgradeRequestProgressChangedEventArgs(e.PercentComplete, currentGunhildFirmwareState));
		}

		private void Session_StateChanged(object sender, GunhildFirmwareStateEventArgs e)
		{
			Logger.Info(DEBUG_TAG, $"Firmware upgrade state changed: {currentGunhildFirmwareState} -> {e.State}");
			// The old value is saved before it is overwritten, because the loop's reset check
			// compares the two.
			previousGunhildFirmwareState = currentGunhildFirmwareState;
			currentGunhildFirmwareState = e.State;
			firmwareStateTrigger.Set();
		}
	}
}
