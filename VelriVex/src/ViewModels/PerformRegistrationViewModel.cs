/*
 * Registers the app, optionally seeded from a scanned registration QR code, and falls back to
 * Help-A-Friend when the first attempt reports an empty Bluetooth address. DoRegistreation first
 * sends the registration request in the mode given by UseLegacyMode. On that single error code it
 * runs a Help-A-Friend requester round and then retries in legacy mode. While the requester
 * request is live, CancelRegistration cancels it instead of the base registration. Flags recording
 * whether Help-A-Friend was started or cancelled are added to the metadata.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Response;
using SharedCore.Settings.Model;
using SharedResources.Resources;
using SharedUI.Navigation;
using SharedUI.ViewModels;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.Settings;
using TellaRen;
using TellaRen.Request;

namespace VelriVex.ViewModels
{
    public class PerformRegistrationViewModel : SharedPerformRegistrationViewModel
    {
        // --------------------------------------------------
        // definitions
        // --------------------------------------------------

        private const string DEBUG_TAG = "PerformRegistrationViewModel";
        /// <summary>
        /// Null when the two-argument constructor is used, so the registration request then carries
        /// no configuration.
        /// </summary>
        private readonly ScanRegistrationQRCodeResponse scanRegistrationQRCodeResponse;
        /// <summary>
        /// Non-null only while GetHelpWithBluetoothAddress runs; CancelRegistration uses this to
        /// decide what to cancel.
        /// </summary>
        private HelpFriendRequesterRequest helpFriendRequesterRequest;

        /// <summary>
        /// Set once Help-A-Friend begins and never reset; both flags are reported only through
        /// GetMetaData.
        /// </summary>
        private bool startedHelpAFriend;
        private bool cancelledHelpAFriend;

        // --------------------------------------------------
        // properties
        // --------------------------------------------------

        public bool UseLegacyMode { get; set; } = true;

        // --------------------------------------------------
        // public methods
        // --------------------------------------------------

        public PerformRegistrationViewModel(INavigationService navigation, RenritoPhoneCoreApi core) : base(navigation,
            core)
        {
        }

        public PerformRegistrationViewModel(ScanRegistrationQRCodeResponse response, INavigationService navigation,
            RenritoPhoneCoreApi core) : this(navigation, core)
        {
            this.scanRegistrationQRCodeResponse = response;
            LicenseKey = response.LicenseKey;
            PhoneName = response.DeviceName;
            PhoneNumber = response.DevicePhonenumber;
        }

        // --------------------------------------------------
        // protected methods
        // --------------------------------------------------

        protected override async Task<string> DoRegistreation(bool skipVerify)
        {
            try
            {
                // Any exception other than the empty-address code leaves the method from here,
                // without the Help-A-Friend fallback.
                var token = await HandleRegistrationRequest(skipVerify, @UseLegacyMode);
                return token;
            }
            catch (AssistedLivingException ale)
            when (ale.GetEnumErrorCode() == AssistedLivingErrorCode.HELPFRIEND_BLUETOOTH_ADDRESS_EMPTY)
            {
                // request with legacy mode failed, try again with Help-A-Friend
            }

            // Reached only after the first attempt failed with the empty-address code.
            try
            {
                // request help with bluetooth address
                await GetHelpWithBluetoothAddress();

                // Set after the Help-A-Friend step has replaced the header, so the user sees that
                // registration has resumed.
                HeaderText = SharedResource.TextRegisterRegistering;

                // try to register client

                var token = await HandleRegistrationRequest(skipVerify, true);

                return token;
            }
            catch (DigitalKeyException dke) when (dke.GetEnumErrorCode() ==
                                                  DigitalKeyErrorCode.BluetoothDeviceNotFound ||
                                                  dke.GetEnumErrorCode() ==
                                                  DigitalKeyErrorCode.BluetoothConnectionLost ||
                                                  dke.GetEnumErrorCode() == DigitalKeyErrorCode.BluetoothConnectionFailed
                                                  || dke.GetEnumErrorCode() ==
                                                  DigitalKeyErrorCode.BluetoothCommandTimeout)
            {
                // Bluetooth failures are logged and rethrown unchanged; cancellation and
                // empty-address errors from GetHelpWithBluetoothAddress propagate without this
                // log.
                Logger.Error(DEBUG_TAG,
                    $"DigitalKeyException when requesting Help-A-Friend: {dke.Message}", dke);
                throw;
            }
        }

        /// <summary>
        /// Returning early skips the base cancellation, so only the Help-A-Friend wait is stopped;
        /// when no request is live or Cancel returns false, the base handles the cancel.
        /// </summary>
        protected override Task CancelRegistration()
        {
            // if request has been started and can be cancelled, do that now
            if (helpFriendRequesterRequest != null && helpFriendRequesterRequest.Cancel())
            {
                Logger.Info(DEBUG_TAG, "User cancelled Help-A-Friend");
                cancelledHelpAFriend = true;
                DescriptionText = String.Empty;
                ShowSpinner = true;
                return Task.CompletedTask;
            }

            return base.CancelRegistration();
        }

        protected override Dictionary<string, string> GetMetaData()
        {
            var metaData = base.GetMetaData();
            // Dictionary.Add throws if the base metadata already contains any of these keys.
            metaData.Add("Requested Help-A-Friend", startedHelpAFriend.ToString());
            metaData.Add("Cancelled Help-A-Friend", cancelledHelpAFriend.ToString());
            metaData.Add("SystemLockProtocol",
                core.Settings.GetCoreSetting<SystemLockProtocols>(AssistedLivingSettingTypes
                    .SystemLockProtocolType).ToString());
            return metaData;
        }

        // --------------------------------------------------
        // private methods
        // --------------------------------------------------

        private async Task<string> HandleRegistrationRequest(bool skipVerify, bool useLegacyMode)
        {
            ShowSpinner = true; // the registration itself should be quick, so we don't cancel this showSpinner

            var request = new ApplicationRegistrationRequest
            {
                DoReactivationInstead = DoReregistration,
                PhoneNumber = PhoneNumber,
                DeviceName = PhoneName,
                LicenseKey = LicenseKey,
                PartnerDeviceId = PartnerDeviceId,
                RegistrationConfiguration = scanRegistrationQRCodeResponse,
                AllowUnauthorizedAppSettings = skipVerify,
                UseLegacyMode = useLegacyMode
            };

            try
            {
                var response = await core.ProcessRequest<ApplicationRegistrationRequest, ApplicationRegistrationResponse>(
                    request);

                return response.Token;
            }
            finally
            {
                // Runs whether the request succeeds or throws, so a failed registration never
                // leaves the spinner showing.
                ShowSpinner = false;
            }
        }

        private async Task GetHelpWithBluetoothAddress()
        {
            try
            {
                // Set before any await, so the metadata records the attempt even if the request
                // fails.
                startedHelpAFriend = true;
                HeaderText = SharedResource.TextHelpAFriend;
                IsRegistering = false;
                ShowDescription = true;
                DescriptionText = SharedResource.TextHelpAFriendOtherDevice;
                // Stored before the request is sent, so CancelRegistration can reach it while the
                // response is awaited.
                helpFriendRequesterRequest = new HelpFriendRequesterRequest();
                ShowCancel = true;
                var response =
                    await core.ProcessRequest<HelpFriendRequesterRequest, HelpFriendResponse>(
                        helpFriendRequesterRequest);

                // A cancelled request becomes an exception, so DoRegistreation does not go on to
                // register.
                if (response.HasBeenCancelled)
                    throw new SharedCoreException(SharedCoreErrorCode.TOKEN_HAS_BEEN_CANCELLED);

                // An empty address throws the same code that triggered this fallback; it is not
                // caught a second time and leaves DoRegistreation.
                if (String.IsNullOrEmpty(response.LocalDeviceAddress))
                    throw new AssistedLivingException(AssistedLivingErrorCode.HELPFRIEND_BLUETOOTH_ADDRESS_EMPTY);
            }
            finally
            {
                // Runs on success, cancellation and failure alike; it restores the registering
                // view and clears the request so later cancels go to the base.
                IsRegistering = true;
                ShowDescription = false;
                ShowCancel = false;
                helpFriendRequesterRequest = null;
            }
        }
    }
}
