/*
 * Drives a firmware update over an SMP image-management link by wrapping an ImageManager and a
 * DefaultManager built on the same DfuSessionTransport. ReadCurrentFirmwareState inspects the
 * device's image slots to pick the next step for a given image, and Upload, TestFirmware, Reboot
 * and ConfirmFirmware carry out those steps. The List, Test, Confirm and Reset calls run
 * synchronously, so those methods return already completed tasks, while Upload returns the
 * callback's wait task. Upload keeps the transfer controller so CancelFirmwareUpgrade or Cleanup
 * can stop it, and OnFirmwareUpgradeProgressChanged forwards progress to event subscribers.
 */
using SharedCore.Helpers;
using SharedCore.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Images;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Managers;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Response;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Transfer;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.NordicSemiconductor
{
    class SmpProtocol : AbstractTransportProtocol<DfuSessionTransport>
	{
		internal readonly int SLOT_PRIMARY = 0;
		internal readonly int SLOT_SECONDARY = 1;

		internal event EventHandler<FirmwareUpgradeProgressChangedEventArgs> FirmwareUpgradeProgressChanged;

		public bool UiThreadCallbacks { get; set; }

		public override int Id
		{
			// Setting the id also rebuilds DEBUG_TAG so later log lines carry it, e.g. id 3 gives
			// "3 - SmpProtocol".
			internal set
			{
				base.Id = value;
				DEBUG_TAG = $"{Id} - {nameof(SmpProtocol)}";
			}
		}

		private readonly DefaultManager defaultManager;
		private readonly ImageManager imageManager;
		/// <summary>
		/// Set by Upload and cleared by CancelFirmwareUpgrade; null means no transfer is held.
		/// </summary>
		private ITransferController transferController;

		private string DEBUG_TAG = nameof(SmpProtocol);

		public SmpProtocol(DfuSessionTransport transport) : base(transport)
		{
			imageManager = new ImageManager(Transport);
			defaultManager = new DefaultManager(Transport);
		}

		/// <summary>
		/// Decides the next update step for forImage from the slot list: Upload when its hash is in
		/// no slot, Test when it sits in a slot with no pending, confirmed or active flag, Reset
		/// when a swap is waiting, Confirm when it is present but neither confirmed nor permanent,
		/// and Installed otherwise.
		/// </summary>
		public Task<SmpFirmwareState> ReadCurrentFirmwareState(McuMgrImage forImage)
		{
			Logger.Info(DEBUG_TAG, "Reading ImageStates from SMP");
			var response = imageManager.List();

			Logger.Debug(DEBUG_TAG, $"Got ImageState response: {response}");

			// A response without an image list cannot be judged, so this throws instead of
			// returning a state.
			if (response.Images == null)
			{
				Logger.Warn(DEBUG_TAG, "No FirmwareStatereturned from device");
				throw new McuMgrException("Missing images information");
			}

			// Step 1: Check if we find the expected hash in any slot item
			bool foundInAnySlot = false;
			bool wasPending = false;
			bool wasPermanent = false;
			bool wasConfirmed = false;
			bool wasActive = false;

			// The hash match is tested before the secondary-slot check, so list order matters: a
			// non-matching pending or confirmed secondary image listed before the match returns
			// Reset without the match being reached.
			foreach (var image in response.Images)
			{
				Logger.Info(DEBUG_TAG, "Comparing Image hashes, Slot: {0} Hash: {1}  Looking for: {2}",
				    () => new object[] { 
				    	image.Slot,
				    	ByteHelper.ByteArrayToString(image.Hash),
				    	ByteHelper.ByteArrayToString(forImage.GetHash())
				    });

				// Hash match, check the state of the Hash
				if (image.Hash.SequenceEqual(forImage.GetHash()))
				{
					Logger.Info(DEBUG_TAG, $"Found matching hash in slot {image.Slot} Version: {image.Version}, Pending: {image.Pending}, Confirmed: {image.Confirmed}, Active: {image.Active}, Permanent: {image.Permanent} Bootable: {image.Bootable}");

					foundInAnySlot = true;
					wasPending = image.Pending;
					wasPermanent = image.Permanent;
					wasConfirmed = image.Confirmed;
					wasActive = image.Active;

					// A confirmed copy of the image in the secondary slot only takes effect after
					// a reset.
					if (wasConfirmed && image.Slot == SLOT_SECONDARY)
					{
						return Task.FromResult(SmpFirmwareState.Reset);
					}

					// Stop at the first match; later slots are not examined, so the flags above
					// describe that one entry.
					break;
				}

				// If the secondary slot holds another image that is pending or confirmed, a reset is needed for it to take effect.
				if (image.Slot == SLOT_SECONDARY)
				{

					// Either flag leads to Reset through one of the two branches below.
					if (image.Pending || image.Confirmed)
					{
						if (image.Confirmed)
						{
							return Task.FromResult(SmpFirmwareState.Reset);
						}
						else if (image.Pending || image.Permanent)
						{
							return Task.FromResult(SmpFirmwareState.Reset);
						}
					}
				}
			}

			// Got to the end of the images list and couldnt find our hash or any pending or permamnent swap slots,
			// Definitly UPLOAD
			if (!foundInAnySlot)
			{
				return Task.FromResult(SmpFirmwareState.Upload);
			}

			// Found in slot
			// Not Pending, not Confirmed, Not Active
			// Test!
			if (!wasPending && !wasConfirmed && !wasActive)
			{
				// E.g. an image just uploaded to slot 1 with all flags false still needs marking
				// for a test boot.
				return Task.FromResult(SmpFirmwareState.Test);
			}

			// Found in slot
			// Is pending
			// Reset
			if (wasPending)
			{
				return Task.FromResult(SmpFirmwareState.Reset);
			}

			// Found in slot
			// Not Pending, not confirmed and not permanent
			// Confirm
			if (!wasPermanent && !wasConfirmed)
			{
				// E.g. after a test boot the image is active but neither confirmed nor permanent,
				// so it needs Confirm; active and confirmed falls through to Installed.
				return Task.FromResult(SmpFirmwareState.Confirm);
			}

			return Task.FromResult(SmpFirmwareState.Installed);
		}

		public Task<bool> Upload(McuMgrImage imageToUpload)
		{
			Logger.Info(DEBUG_TAG, $"Uploading firmware version: {imageToUpload.GetHeader().GetVersion()} to SMP");
			var uploadCallback = new SmpUploadCallback(this);
			// Chunks are sized three bytes below the transport MTU, e.g. an MTU of 247 gives 244.
			imageManager.SetUploadMtu(Transport.Mtu - 3);
			transferController = imageManager.ImageUpload(imageToUpload.GetData(), uploadCallback);
			// Completion and result come from the callback's WaitForUpload task, not from
			// ImageUpload itself.
			return uploadCallback.WaitForUpload();
		}

		public Task TestFirmware(McuMgrImage imageToTest)
		{
			Logger.Info(DEBUG_TAG, $"Testing firmware with version: {imageToTest.GetHeader().GetVersion()} to SMP");
			// Marks the image with this hash for a test boot; a failing reply becomes a
			// McuMgrErrorException carrying its Rc as the error code.
			McuMgrImageStateResponse response = imageManager.Test(imageToTest.GetHash());
			if(!response.IsSuccess()) {
				throw new McuMgrErrorException((McuMgrErrorCode)response.Rc);
			}

			return Task.CompletedTask;
		}

		public Task ConfirmFirmware(McuMgrImage imageToTest)
		{
			Logger.Info(DEBUG_TAG, $"Confirming firmware with version: {imageToTest.GetHeader().GetVersion()} to SMP");
            // Confirms the image with this hash; a failing reply throws the same way as in
            // TestFirmware.
            var response = imageManager.Confirm(imageToTest.GetHash());
            if (!response.IsSuccess())
            {
                throw new McuMgrErrorException((McuMgrErrorCode)response.Rc);
            }

            return Task.CompletedTask;
		}

		public Task Reboot()
		{
			Logger.Info(DEBUG_TAG, $"Rebooting device");
			// Resets the device through the default manager; a failing reply throws
			// McuMgrErrorException.
			McuMgrResponse response = defaultManager.Reset();
			if (!response.IsSuccess())
			{
				throw new McuMgrErrorException((McuMgrErrorCode)response.Rc);
			}
			return Task.CompletedTask;
		}


		/// <summary>
		/// Cancels the stored transfer at most once: the first call cancels and returns true, and
		/// later calls return false until Upload stores a new controller.
		/// </summary>
		internal Task<bool> CancelFirmwareUpgrade()
		{
			if(transferController != null) {
				transferController.Cancel();
				transferController = null;
				return Task.FromResult(true);
			}
			return Task.FromResult(false);
		}

		public override async System.Threading.Tasks.Task<bool> Setup(TimeSpan timeout)
		{
			if(await base.Setup(timeout)) {
				return true;
			}
			return false;
		}

		public override async System.Threading.Tasks.Task<bool> Cleanup(bool forced)
		{
			// The upload is cancelled only when base cleanup succeeds; when it fails the transfer
			// is left running.
			if(await base.Cleanup(forced)) {
				await CancelFirmwareUpgrade();
				return true;
			}
            return false;
		}

		internal void OnFirmwareUpgradeProgressChanged(FirmwareUpgradeProgressChangedEventArgs firmwareUpgradeProgressChangedEventArgs)
		{
			FirmwareUpgradeProgressChanged?.Invoke(this, firmwareUpgradeProgressChangedEventArgs);
		}

		/// <summary>
		/// Raw transport data is not parsed here; the manager calls return their responses
		/// directly.
		/// </summary>
		protected override void ReceivedTransportData(byte[] data)
		{
			
		}

		protected override void Dispose(bool disposing)
		{
			// Clearing the event drops all subscribers so later progress raises reach no handler;
			// the managers are disposed only on the disposing path.
			if(disposing) {
				FirmwareUpgradeProgressChanged = null;
				defaultManager.Dispose();
				imageManager.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
