/*
 * An abstract base for registration view models. Subclasses supply DoRegistreation, which returns
 * a token. The Register command blocks re-entry, requires an internet connection and shows the
 * core's status messages while registration runs. A token is saved, the popup closes and
 * RegistrationCompleted fires. An empty token or an error closes the popup, shows the error and
 * fires RegistrationFailed. Two error codes instead switch the view to a connect-phone
 * explanation. An analytics event records each completed or failed attempt, but not the early
 * returns.
 */
using SharedCore;
using SharedCore.Exceptions;
using SharedCore.Identification;
using SharedCore.Logging;
using SharedCore.Response;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace SharedUI.ViewModels
{
    public abstract class SharedPerformRegistrationViewModel : BaseViewModel<Core>
    {
        const string DEBUG_TAG = nameof(SharedPerformRegistrationViewModel);

        private string headerText = SharedResource.TextRegisterRegistering;
        private string descriptionText = string.Empty;
        private string statusText = string.Empty;
        private bool isRegistering = false;
        private bool hasFailedAuthentication = false;
        private bool showSpinner = false;
        private bool showDescription = false;
        private bool showCancel = false;

        public string LicenseKey { get; set; } = string.Empty;
        public string PhoneName { get; set; } = string.Empty;
        public string PhoneNumber { get; set; } = string.Empty;
        public string PartnerDeviceId { get; set; } = string.Empty;

        public AsyncCommand<bool> RegisterCommand { get; set; }
        public AsyncCommand CancelRegistrationCommand { get; set; }
        /// <summary>
        /// Used here only as the "Reregister" value in the analytics metadata.
        /// </summary>
        public bool DoReregistration { get; set; } = false;

        public string HeaderText
        {
            get => headerText;
            set => SetProperty(ref headerText, value);
        }

        public string DescriptionText
        {
            get => descriptionText;
            set => SetProperty(ref descriptionText, value);
        }

        public string StatusText
        {
            get => statusText;
            set => SetProperty(ref statusText, value);
        }

        public string FailText
        {
            get => SharedResource.TextLicenseRegistrationFailed;
        }

        /// <summary>
        /// Copying this into IsBusy lets OnIsBusyChanged refresh RegisterCommand, so the command is
        /// disabled during a registration.
        /// </summary>
        public bool IsRegistering
        {
            get => isRegistering;
            set
            {
                SetProperty(ref isRegistering, value);
                IsBusy = value;
            }
        }

        public bool HasFailedAuthentication
        {
            get => hasFailedAuthentication;
            set => SetProperty(ref hasFailedAuthentication, value);
        }

        public bool ShowSpinner
        {
            get => showSpinner;
            set => SetProperty(ref showSpinner, value);
        }

        public bool ShowDescription
        {
            get => showDescription;
            set => SetProperty(ref showDescription, value);
        }

        public bool ShowCancel
        {
            get => showCancel;
            set => SetProperty(ref showCancel, value);
        }

        /// <summary>
        /// RegistrationCompleted carries the new token. RegistrationFailed fires on cancel, on
        /// errors, on a missing connection and on an empty token.
        /// </summary>
        public event EventHandler<ApplicationRegistrationResponse> RegistrationCompleted;
        public event EventHandler<Exception> RegistrationFailed;

        protected SharedPerformRegistrationViewModel(INavigationService navigation, Core core) : base(navigation, core, string.Empty)
        {
            RegisterCommand = new AsyncCommand<bool>(Register, (parameter) => !IsBusy);
            // Has no can-execute check, so cancelling stays possible while busy.
            CancelRegistrationCommand = new AsyncCommand(CancelRegistration);
        }

        public override async Task Init()
        {
            await base.Init();

            Logger.Info(DEBUG_TAG, "ViewModel is initializing");
        }

        protected override async Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();

            RegisterCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Must return the token. A null, empty or whitespace result counts as failure and is
        /// reported as REGISTRATION_NOT_COMPLETED.
        /// </summary>
        protected abstract Task<string> DoRegistreation(bool skipVerify);

        /// <summary>
        /// Register adds five fixed keys to the returned dictionary, so an override must return a
        /// mutable dictionary without those keys. Dictionary.Add throws on a duplicate key.
        /// </summary>
        protected virtual Dictionary<string, string> GetMetaData()
        {
            return new Dictionary<string, string>();
        }

        protected virtual async Task CancelRegistration()
        {
            Logger.Info(DEBUG_TAG, "User canceled registration");

            await navigation.PopPopupAsync();

            RegistrationFailed?.Invoke(this, new SharedCoreException(SharedCoreErrorCode.USER_CANCELED_OPERATION));
        }

        private async Task Register(bool skipVerify)
        {
            // Stops a second run while one is in progress, on top of the command's IsBusy check.
            if (IsRegistering)
            {
                return;
            }

            IsRegistering = true;

            Exception exception = null;
            string token = string.Empty;

            if (core.ConnectionStatus.HasInternetConnection)
            {
                try
                {
                    // Subscribing here and unsubscribing in finally limits status updates to this
                    // attempt. The finally block also runs before the early returns in the catch
                    // blocks.
                    core.CoreStatusUpdate += Core_CoreStatusUpdate;
                    token = await DoRegistreation(skipVerify);
                }
                catch (SharedCoreException invalidAssignedUserForPin) when (invalidAssignedUserForPin.GetEnumErrorCode() == SharedCoreErrorCode.INVALID_ASSIGNED_USER_FOR_PIN || invalidAssignedUserForPin.GetEnumErrorCode() == SharedCoreErrorCode.REGISTRATION_NOT_COMPLETED)
                {
                    // The form changes to the connect-phone text with the device identifier and
                    // returns early. It raises no event, closes no popup and sends no analytics.
                    // HasFailedAuthentication stays true and is reported as VerifyDeviceConnection
                    // by later attempts.
                    Logger.Info(DEBUG_TAG, $"Failed to register due to authorization. User may have to connect device to organization.");

                    HeaderText = SharedResource.TextConnectPhoneHeader;
                    DescriptionText = SharedResource.TextConnectPhoneDescription + "\n\n" + SharedResource.TextAboutIdentifier + ":" + "\n" + DependencyService.Get<IUniqueDeviceIdentifier>().GetUniqueDeviceIdentifier();
                    HasFailedAuthentication = true;
                    ShowDescription = true;
                    IsRegistering = false;

                    return;
                }
                catch (SharedCoreException userCanceled) when (userCanceled.GetEnumErrorCode() == SharedCoreErrorCode.USER_CANCELED_OPERATION)
                {
                    // Closes the popup and reports the cancel as a failure, without an error alert
                    // or analytics.
                    Logger.Info(DEBUG_TAG, $"Registration is cancelled");

                    await navigation.PopPopupAsync();

                    IsRegistering = false;

                    RegistrationFailed?.Invoke(this, userCanceled);

                    return;
                }
                catch (Exception exc)
                {
                    Logger.Error(DEBUG_TAG, $"Unhandled exception when registering: {exc}", exc);

                    // Stored so the failure branch below can show it and report it.
                    exception = exc;
                }
                finally
                {
                    core.CoreStatusUpdate -= Core_CoreStatusUpdate;
                }
            }
            else
            {
                // Without internet, DoRegistreation is never called, and this message becomes the
                // reported failure.
                exception = new InvalidOperationException(SharedResource.TextNoInternet);
            }

            if (!string.IsNullOrWhiteSpace(token))
            {
                await AppStorage.SaveToken(token);
                SharedAppUI.SetAppToken(token);

                await navigation.PopPopupAsync();

                Logger.Info(DEBUG_TAG, "Registration was successfull, moving on...");

                RegistrationCompleted?.Invoke(this, new ApplicationRegistrationResponse()
                {
                    Token = token
                });
            }
            else
            {
                // Keeps an earlier exception if there is one. Otherwise an empty token without an
                // exception becomes REGISTRATION_NOT_COMPLETED.
                exception ??= new SharedCoreException(SharedCoreErrorCode.REGISTRATION_NOT_COMPLETED);

                await navigation.PopPopupAsync();
                await navigation.ShowErrorAlert(exception);

                RegistrationFailed?.Invoke(this, exception);
            }

            // For example, a successful run with skipVerify false records "Registered
            // successfully" = "True", "SkipVerifyDeviceConnection" = "False" and an empty
            // "Exception".
            Dictionary<string, string> metadata = GetMetaData();

            metadata.Add("Registered successfully", (!string.IsNullOrWhiteSpace(token)).ToString());
            metadata.Add("Reregister", DoReregistration.ToString());
            metadata.Add("VerifyDeviceConnection", HasFailedAuthentication.ToString());
            metadata.Add("SkipVerifyDeviceConnection", skipVerify.ToString());
            metadata.Add("Exception", exception?.Message ?? string.Empty);

            core.Analytics.TrackEvent("Register", metadata);

            // Cleared last, which also clears IsBusy and re-enables RegisterCommand.
            IsRegistering = false;
        }

        /// <summary>
        /// Only the message is used: non-null messages replace StatusText, and the cancel and
        /// progress values are ignored.
        /// </summary>
        private void Core_CoreStatusUpdate(string message, bool showCancel, int progress, string cancelText = null)
        {
            if (message != null)
            {
                StatusText = message;
            }
        }
    }
}
