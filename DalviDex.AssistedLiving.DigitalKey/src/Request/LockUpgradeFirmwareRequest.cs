/*
 * Upgrades the firmware of one lock as a logged-in request that depends on that lock being online.
 * ProcessRequest checks the firmware file and loads the lock from the local model. It can first
 * try a transfer on the assumption that the lock is already in boot-mode. If that fails with a
 * non-fatal error, or is not tried, it puts the lock into boot-mode (except for Gunhild) and
 * transfers again. Each boot-mode, parameter and transfer step is a nested request run on the same
 * Core with the same Token and ClientIds, whose connection and progress events are relayed through
 * this class's two events. Success stores the new version and queues a software-version report,
 * while fatal failures queue a communication-failed report.
 */
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Request.Dependency;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Helpers;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.DigitalKey.Sessions;
using DalviDex.AssistedLiving.Request;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedCore.Model;
using SharedCore.Exceptions;
using SharedCore.Device;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
    /// <summary>
    /// This request extracts the boot-mode and version from the specified lock and does the firmware
    /// upgrade. Works for Gunhild, Harald and Tyra
    /// </summary>
    public class LockUpgradeFirmwareRequest : AbstractLoggedInRequest<LockUpgradeFirmwareResponse, IDigitalKeySupportedCore>
    {
        /// <summary>
        /// Tag passed to every Logger call in this class.
        /// </summary>
        private const string DEBUG_TAG = "LockUpgradeFirmwareRequest";

        /// <summary>
        /// Raised with the upgrade stage reached (StartingRequest, WakeLock, ReadingLockParameters,
        /// SettingBootMode, ButtonPressForBootloader, TransferingFirmware,
        /// RebootLockAfterTransfer), mostly by relaying events of the nested requests.
        /// </summary>
        public event Action<FirmwareUpgradeState> FirmwareUpgradeStateChanged;
        /// <summary>
        /// Carries the percentage complete and the estimated time left, passed on unchanged from
        /// the nested transfer request.
        /// </summary>
        public event Action<int, TimeSpan> FirmwareTransferProgressChanged;

        /// <summary>
        /// Object id of the lock; it is looked up in the model and also keys the online dependency,
        /// the nested requests and both kinds of lock report.
        /// </summary>
        public string LockId { get; set; } = string.Empty;
        /// <summary>
        /// The same list instance is handed to every nested request, and a copy is made as an array
        /// for each lock report.
        /// </summary>
        public List<string> ClientIds { get; set; } = new List<string>();
        /// <summary>
        /// Must be set before processing, or ProcessRequest throws FirmwareFileNotDefined; a
        /// BootloaderOnly file is rejected with FirmwareFileNotSupported.
        /// </summary>
        public FirmwareFile FirmwareFile { get; set; }
        /// <summary>
        /// When true, a transfer is tried before any boot-mode request; for Tyra locks this is
        /// forced on whatever the caller sets.
        /// </summary>
        public bool AttemptTransferBeforeBootmode { get; set; }

        #region implemented abstract members of AbstractLoggedInRequest



        /// <summary>
        /// Declares a single Online dependency keyed by LockId.
        /// </summary>
        public override RequestDependency[] GetRequestDependencies()
        {
            return new RequestDependency[]
            {
                new RequestDependency(RequestDependencyType.Online, LockId),
		    };
        }

        /// <summary>
        /// Always reports the request as not cancellable.
        /// </summary>
        public override bool IsCancellable()
        {
            return false;
        }

        /// <summary>
        /// Clearing both events drops every subscriber, so listeners are no longer referenced by
        /// this request once it is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.FirmwareUpgradeStateChanged = null;
                this.FirmwareTransferProgressChanged = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs the base checks first, then requires Bluetooth on, then a device charge level of at
        /// least 0.5: a level of 0.49 throws FirmwareUpgradeLowBattery, while 0.5 passes. Both
        /// outcomes log the level and the power source.
        /// </summary>
        protected override async Task VerifyPreconditions()
        {
            await base.VerifyPreconditions();

            if (!Core.BluetoothManager.IsBluetoothEnabled)
            {
                throw new SharedCoreException(SharedCoreErrorCode.BluetoothNotEnabled);
            }

            if (SharedEssentials.GetBattery.ChargeLevel < 0.5)
            {
                Logger.Info(DEBUG_TAG, $"Device battery charge level: {SharedEssentials.GetBattery.ChargeLevel}, current power source: {SharedEssentials.GetBattery.PowerSource}. Firmware upgrade not allowed");
                throw new SharedCoreException(SharedCoreErrorCode.FirmwareUpgradeLowBattery);
            }
            else
            {
                Logger.Info(DEBUG_TAG, $"Device battery charge level: {SharedEssentials.GetBattery.ChargeLevel}, current power source: {SharedEssentials.GetBattery.PowerSource}. Allowing Firmware upgrade");
            }
        }

        protected override async Task<LockUpgradeFirmwareResponse> ProcessRequest()
        {
            Logger.Info(DEBUG_TAG, $"Time to start the upgrade process for lock {LockId}");

            if (FirmwareFile == null)
            {
                throw new SharedCoreException(SharedCoreErrorCode.FirmwareFileNotDefined);
            }

            // A bootloader-only file is refused before its content is loaded or the lock is
            // contacted.
            if (FirmwareFile.ContentType == FirmwareContentType.BootloaderOnly)
            {
                throw new DigitalKeyException(DigitalKeyErrorCode.FirmwareFileNotSupported);
            }

            // Load the content of the firmware file if we do not already have one
            await FirmwareFile.LoadContent(Core.DigitalKeyManager.Model);

            // find lock version
            var lockObject = await Core.DigitalKeyManager.Model.GetLockByObjectId(LockId);

            // The model returns null for an unknown id, which becomes MissingLock with the id in
            // the message.
            if (lockObject == null)
            {
                throw new DigitalKeyException(DigitalKeyErrorCode.MissingLock, "No such lock object (" + LockId + ") found");
            }

            // Example: a Harald lock with AttemptTransferBeforeBootmode false skips the first
            // transfer, enters boot-mode and then transfers. A Tyra lock always tries the transfer
            // first, and any later boot-mode failure is then final.
            bool assumeLockIsAlreadyInBootmode = this.AttemptTransferBeforeBootmode;

            // This is a specialty for the Tyra locks. If we attempt to send boot-mode-request while the lock is in
            // Boot-Mode, it ends up in deadlock that requires removing the battery holder.
            if (lockObject.Protocol == LockProtocolType.Tyra)
            {
                Logger.Info(DEBUG_TAG, "Tyra lock detected -- enable lock-already-in-boot-mode-protection mechanism ;)");
                assumeLockIsAlreadyInBootmode = true;
            }

            // The transport is chosen once and reused for the early transfer, the boot-mode
            // request and the main transfer.
            LockTransportType upgradeLockTransport = LockHelpers.ExtractUpgradeLockTransport(lockObject, Core.BluetoothManager);

            // In certain scenarios (i.e: Tyra) we are in luck as we can execute the transfer without having kick it into
            // boot-mode

            if (assumeLockIsAlreadyInBootmode)
            {
                Logger.Info(DEBUG_TAG, "For now we assume Lock is in boot-mode already!");
                // A successful early transfer returns at once. Only BluetoothConnectionFailed
                // aborts here; any other exception, DigitalKeyException or not, falls through to
                // the boot-mode path.
                try
                {
                    await AttemptFirmwareTransfer(lockObject, upgradeLockTransport, FirmwareFile);
                    FirmwareUpgradeStateChanged?.Invoke(FirmwareUpgradeState.RebootLockAfterTransfer);
                    Logger.Info(DEBUG_TAG, "Firmare transfer SUCCESS attempting a pre-boot-mode transfer! Good stuff!");
                    return new LockUpgradeFirmwareResponse();
                }
                catch (Exception e)
                {
                    Logger.Info(DEBUG_TAG, "Opps -- Exception while attempting to pre-boot mode transfer FW: " + e.Message);
					if (e is DigitalKeyException pe)
					{
						Logger.Info(DEBUG_TAG, "Exception identified as RenritoException with errorCode " + pe.ErrorCode.ToString());
						DigitalKeyErrorCode errorCode = pe.GetEnumErrorCode();
						if (errorCode == DigitalKeyErrorCode.BluetoothConnectionFailed)
						{
							Logger.Warn(DEBUG_TAG, "Fatal error -- aborting Upgrade...");
							CreateSessionFailedReport(e);
							// The report is queued before the original exception is rethrown, so
							// the failure is recorded even though the caller gets the exception
							// unchanged.
							throw;
						}
						else
						{
							Logger.Info(DEBUG_TAG, "ErrorCode not intepreted as fatal (at this point)");
						}
					}
					Logger.Info(DEBUG_TAG, "Exception not identified as a deal breaker -- most likley lock was NOT in boot-mode. Let's proceed as normal...");
				}
			}

			// Gunhild locks skip the boot-mode request and go straight to the transfer.
			if (lockObject.Protocol != LockProtocolType.Gunhild)
			{
				Logger.Info(DEBUG_TAG, "Attempting to enter boot-mode");
				// With assumeLockIsAlreadyInBootmode false, non-fatal boot-mode errors are
				// swallowed inside EnterBootMode and the transfer is still attempted.
				await EnterBootMode(lockObject, assumeLockIsAlreadyInBootmode, upgradeLockTransport);
				// Leaves a fixed one-second gap between the boot-mode request finishing and the
				// transfer request connecting.
				await Task.Delay(1000);
			}

			Logger.Info(DEBUG_TAG, "Let's transfer that firwmare shall we?");

			// Begin transfer
			try
			{
				// Any failure of this final attempt is reported and rethrown as
				// LegacyFirmwareUpgradeFailed, with the original exception kept as the inner one.
				await AttemptFirmwareTransfer(lockObject, upgradeLockTransport, FirmwareFile);
				FirmwareUpgradeStateChanged?.Invoke(FirmwareUpgradeState.RebootLockAfterTransfer);
				Logger.Info(DEBUG_TAG, "Firmare transfer SUCCESS without error!");
				return new LockUpgradeFirmwareResponse();
			}
			catch (Exception e)
			{
				Logger.Error(DEBUG_TAG, $"Opps -- Exception attempting to transfer FW: {e}", e);
                CreateSessionFailedReport(e);
                throw new DigitalKeyException(DigitalKeyErrorCode.LegacyFirmwareUpgradeFailed, e);
			}
		}
        #endregion

        /// <summary>
        /// Builds a CommunicationFailedLockReport from the exception: a DigitalKeyException
        /// supplies its codes, and any other exception gives ErrorCode 255 and MinorErrorCode 0.
        /// The report request is started without being awaited and handed to ForgetOrThrow, so the
        /// caller's throw is not held up by it.
        /// </summary>
        void CreateSessionFailedReport(Exception exception)
        {
            var digitalKeyException = exception as DigitalKeyException;
            Logger.Debug(DEBUG_TAG, $"Adding comm-fail report for submission to backend 'later'");
            var lockReportRequest = new CreateLockReportRequest(new CommunicationFailedLockReport()
            {
                ErrorCode = digitalKeyException?.ErrorCode ?? 255,
                MinorErrorCode = digitalKeyException?.MinorErrorCode ?? 0,
                LockId = this.LockId,
                LocationId = string.Empty
            }, this.ClientIds.ToArray())
            {
                Token = this.Token,
                ImmediateSync = false
            };

            lockReportRequest.SetExecutingCore(this.Core);
            lockReportRequest.Process().ForgetOrThrow(nameof(CreateSessionFailedReport));
        }

        /// <summary>
        /// Outcomes on failure: BluetoothConnectionFailed, MissingAccess,
        /// LegacyFirmwareUpgradeFailed and FirmwareUpgradeNotSupported are reported and rethrown.
        /// Otherwise, if the lock was assumed to be in boot-mode, the failure is reported and
        /// wrapped as LegacyFirmwareUpgradeFailed, because the transfer already failed once. In
        /// every other case the error is logged and the method returns normally.
        /// </summary>
        async Task EnterBootMode(Lock lockObject, bool assumeLockIsAlreadyInBootmode, LockTransportType upgradeLockTransport)
        {
            try
            {
                SoftwareVersion version = null;

                // Only Harald locks have their version read first; other protocols send the
                // boot-mode request with a null version.
                if (lockObject.Protocol == LockProtocolType.Harald)
                {
                    version = await ExtractLockVersion(lockObject);
                }

                await ExecuteBootModeRequest(upgradeLockTransport, version);
                Logger.Info(DEBUG_TAG, "Boot-mode request completed successfully!");
            }
            catch (Exception e)
            {
                Logger.Info(DEBUG_TAG, "Opps -- Exception while attempting to set lock in boot mode: " + e.Message);

                if (e is DigitalKeyException pe)
                {
                    Logger.Info(DEBUG_TAG, "Exception identified as RenritoException with errorCode " + pe.ErrorCode.ToString());
                    DigitalKeyErrorCode errorCode = pe.GetEnumErrorCode();

                    switch (errorCode)
                    {
                        case DigitalKeyErrorCode.BluetoothConnectionFailed:
                        case DigitalKeyErrorCode.MissingAccess:
                        case DigitalKeyErrorCode.LegacyFirmwareUpgradeFailed:
                        case DigitalKeyErrorCode.FirmwareUpgradeNotSupported:
                            Logger.Warn(DEBUG_TAG, $"Fatal error code! Aborting Upgrade...");
                            CreateSessionFailedReport(e);
                            throw pe;
                        default:
                            Logger.Info(DEBUG_TAG, "Error code not intepreted as fatal (at this point)");
                            break;
                    }
                }
                if (assumeLockIsAlreadyInBootmode)
                {
                    Logger.Warn(DEBUG_TAG, "Opps! Since we assumed that this lock COULD be in boot-mode earlier, there's no reason to proceed... ");
                    CreateSessionFailedReport(e);
                    throw new DigitalKeyException(DigitalKeyErrorCode.LegacyFirmwareUpgradeFailed, e);
                }
                else
                {
                    Logger.Info(DEBUG_TAG, $"Boot-mode exception not identified as a deal breaker -- proceed!");
                }

                // Hope for the best and attempt upgrade anyway :)
            }
        }

		/// <summary>
		/// Sends a Get LockParametersRequest and takes LockVersion from its LockProperties. The
		/// result is null when LockProperties is null or the lock is not Harald, and null is then
		/// passed on to the boot-mode request.
		/// </summary>
		async Task<SoftwareVersion> ExtractLockVersion(Lock lockObject)
		{
            Logger.Info(DEBUG_TAG, $"Try to extract lock-version before going into boot-mode");
			SoftwareVersion version = null;
			// Find Lock version
			if (lockObject.Protocol == LockProtocolType.Harald)
			{
				// For Harald based locks we extract the software version from construction parameters requirements
				Logger.Info(DEBUG_TAG, "Harald-style; extract params and then go from there...");
				// Ask the lock for construction parameters - which include the version. 
				var getLockParametersRequest = new LockParametersRequest(LockId)
				{
                    Token = this.Token,
                    ClientIds = ClientIds,
                    Type = LockParametersRequestType.Get
				};

				getLockParametersRequest.SetExecutingCore(Core);
				// Connecting maps to WakeLock, and any connection result, successful or not, maps
				// to ReadingLockParameters.
				getLockParametersRequest.IsConnecting += () => FirmwareUpgradeStateChanged?.Invoke(FirmwareUpgradeState.WakeLock);
                getLockParametersRequest.ConnectionComplete += (ConnectionResult connectionResult) => FirmwareUpgradeStateChanged?.Invoke(FirmwareUpgradeState.ReadingLockParameters);

                LockParametersResponse p = await getLockParametersRequest.Process();

				if (p.LockProperties != null)
				{
					version = p.LockProperties.LockVersion;
				}
				Logger.Info(DEBUG_TAG, "Found Lock-SW via params in Harald-lock; " + version);
			}
			return version;
		}

		/// <summary>
		/// Sends the boot-mode request with LockTransport set to Unknown and the chosen upgrade
		/// transport as BootModeLockTransport. Its connection and button-press events are relayed
		/// as upgrade stages.
		/// </summary>
		async Task ExecuteBootModeRequest(LockTransportType upgradeLockTransport, SoftwareVersion version)
		{
			Logger.Info(DEBUG_TAG, $"Try to set the lock in boot-mode, known lock-version: {version}");

            // In the case where we don't know the Boot-Mode parameters, this is the time to extract those, as we're allowed to talk to the
            // lock in other modes than normal-mode.

            LockBootModeRequest bootModeRequest = new LockBootModeRequest(this.LockId)
			{
                Token = this.Token,
                ClientIds = this.ClientIds,
                Version = version,
                LockTransport = LockTransportType.Unknown,
                BootModeLockTransport = upgradeLockTransport,
                WaitForDisconnect = true
			};

			// Handlers are attached before Process and are detached, and the request disposed, in
			// finally, so this happens whether Process succeeds or throws.
			try
			{
				bootModeRequest.SetExecutingCore(Core);
				bootModeRequest.IsConnecting += BootModeRequest_IsConnecting;
				bootModeRequest.ConnectionComplete += BootModeRequest_ConnectionComplete;
				bootModeRequest.RequireButtonPress += BootModeRequest_RequireButtonPress;


				await bootModeRequest.Process();
			}
			finally
			{
				bootModeRequest.IsConnecting -= BootModeRequest_IsConnecting;
				bootModeRequest.ConnectionComplete -= BootModeRequest_ConnectionComplete;
				bootModeRequest.RequireButtonPress -= BootModeRequest_RequireButtonPress;
				bootModeRequest.Dispose();
			}
		}

		void BootModeRequest_RequireButtonPress()
		{
			FirmwareUpgradeStateChanged?.Invoke(FirmwareUpgradeState.ButtonPressForBootloader);
		}

		void BootModeRequest_ConnectionComplete(ConnectionResult obj)
		{
			FirmwareUpgradeStateChanged?.Invoke(FirmwareUpgradeState.SettingBootMode);
		}

		void BootModeRequest_IsConnecting()
		{
			FirmwareUpgradeStateChanged?.Invoke(FirmwareUpgradeState.WakeLock);
		}

		/// <summary>
		/// Runs the transfer request, then records the version from the firmware file (not one read
		/// back from the lock) on the lock object, stores it, and queues a software-version report.
		/// An exception from the transfer skips all of these later steps.
		/// </summary>
		async Task AttemptFirmwareTransfer(Lock lockObject, LockTransportType upgradeLockTransport, FirmwareFile firmwareFile)
		{
			Logger.Info(DEBUG_TAG, $"Let's try to transfer the firwmare using transport: {upgradeLockTransport.ToString()}");

            // therefore we initialize our serial service, which only does the upgrade process and nothing else.
            LockTransferFirmwareRequest transferRequest = new LockTransferFirmwareRequest(LockId, firmwareFile)
            {
                Token = this.Token,
                ClientIds = this.ClientIds,
                LockTransport = upgradeLockTransport,
                WaitForDisconnect = true
            };
            
			try
			{
				transferRequest.SetExecutingCore(Core);
				transferRequest.IsConnecting += TransferRequest_IsConnecting;
				transferRequest.ConnectionComplete += TransferRequest_ConnectionComplete;
				transferRequest.OnProgressChange += TransferRequest_OnProgressChange;

				await transferRequest.Process();
			}
			finally
			{
				transferRequest.IsConnecting -= TransferRequest_IsConnecting;
				transferRequest.ConnectionComplete -= TransferRequest_ConnectionComplete;
				transferRequest.OnProgressChange -= TransferRequest_OnProgressChange;
				transferRequest.Dispose();
			}

            // The new version comes from the firmware file itself, so the stored lock reflects the
            // file that was sent.
            SoftwareVersion newVersion = FirmwareHelpers.ExtractFirmwareVersion(firmwareFile);
			Logger.Info(DEBUG_TAG, $"Lock was upgraded from {lockObject.SoftwareVersion} to {newVersion}");
			lockObject.SoftwareVersion = newVersion;

			// The lock is stored before the report is created, so the local model holds the new
			// version whatever happens to the report.
			await Core.DigitalKeyManager.Model.StoreLock(lockObject);

			// Make a software-version report so the next time we go online - the backend will cane
			// the access pool version corresponding to that Lock version. This is (for prodacts) a more
			// elegant way to fix the problems than to release EAPs to the app.
			Logger.Info(DEBUG_TAG, $"Creating software version lock report for Backend.");
			// The report carries only the major, minor and revision parts of the new version.
			var FWSoftwareVersionLockReport = new SoftwareVersionLockReport()
			{
                LockId = this.LockId,
				SoftwareVersionMajor = newVersion.Major,
				SoftwareVersionMinor = newVersion.Minor,
				SoftwareVersionRevision = newVersion.Revision
			};
			// Unlike the failure report, ImmediateSync is not set here, and the request is
			// likewise not awaited.
			var lockReportRequest = new CreateLockReportRequest(FWSoftwareVersionLockReport, this.ClientIds.ToArray())
			{
                Token = this.Token
			};

			lockReportRequest.SetExecutingCore(Core);
			lockReportRequest.Process().ForgetOrThrow(nameof(AttemptFirmwareTransfer));

			Logger.Info(DEBUG_TAG, $"Great success! Firwmare is upgraded and we're done...");
		}

		void TransferRequest_OnProgressChange(int percentageComplete, TimeSpan timeLeft)
		{
			FirmwareTransferProgressChanged?.Invoke(percentageComplete, timeLeft);
		}

		void TransferRequest_ConnectionComplete(ConnectionResult connectionResult)
		{
			// Only a Successfull connection emits TransferingFirmware; any other result raises no
			// stage.
			if (connectionResult == ConnectionResult.Successfull)
			{
				FirmwareUpgradeStateChanged?.Invoke(FirmwareUpgradeState.TransferingFirmware);
			}
		}

		void TransferRequest_IsConnecting()
		{
			// Marks the start of each transfer attempt, including the early one made before
			// boot-mode.
			FirmwareUpgradeStateChanged?.Invoke(FirmwareUpgradeState.StartingRequest);
		}
	}
}
