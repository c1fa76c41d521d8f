/*
 * Drives the registration page. Register runs the registration popup in legacy mode. The
 * page-options action sheet, offered only off iOS, runs it in non-legacy mode after a confirmation
 * question. The QR command scans a code and opens the popup built from the scan response. Both
 * Register paths push the login view when registration completes.
 */
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using DalviDex.AssistedLiving.Response;
using TellaRen;
using VelriVex.ViewModels;
using SharedUI.Navigation;
using SharedCore.Logging;
using QuabeLio.Appearance;
using SharedUI.ViewModels;
using SharedCore;
using VelriVex;
using SharedUI.Pages;
using SharedUI.Popup;
using SharedUI.Controls.InformationSegments;
using SharedUI.Helpers;
using SharedResources.AutomationIds;

namespace QuabeLio.Viewmodels.Common
{
    public class RegistrationViewModel : SharedRegistrationViewModel<RenritoPhoneCoreApi>
    {
        private const string DEBUG_TAG = nameof(RegistrationViewModel);
        public AsyncCommand ShowPageOptionsCommand { get; }
        public AsyncCommand QrCodeRegisterCommand { get; }

        public bool ShowQrCodeRegistration { get; private set; }
        /// <summary>
        /// True on every platform except iOS.
        /// </summary>
        public bool ShowPageOptions => (Xamarin.Forms.Device.RuntimePlatform != Xamarin.Forms.Device.iOS);

        public RegistrationViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken) : base(navigation, core, core.CoreInfo?.AppConfig, coreToken)
        {
            // QR registration is offered only when the core's elevated special features flag is
            // set.
            ShowQrCodeRegistration = core.SpecialFeatures.SpecialFeaturesElevated;
            // Both commands can run only while IsBusy is false.
            QrCodeRegisterCommand = new AsyncCommand(QrCodeRegister, () => !IsBusy);
            ShowPageOptionsCommand = new AsyncCommand(ShowPageOptionsAsync, () => !IsBusy);
        }

        protected override async Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();
            // Re-evaluates the QR command so it greys out or returns as IsBusy changes.
            QrCodeRegisterCommand.RaiseCanExecuteChanged();
        }

        protected override Task Register()
        {
            return Register(true);
        }
        /// <summary>
        /// Runs the registration in a popup
        /// </summary>
        /// <param name="useLegacyMode">Use the legacy registration mode.</param>
        private async Task Register(bool useLegacyMode)
        {
            // IsBusy and IsRegistering stay set until the popup has finished.
            IsBusy = true;
            IsRegistering = true;

            var performRegistrationViewModel = new PerformRegistrationViewModel(navigation, core)
            {
                LicenseKey = LicenseKey,
                PhoneName = PhoneName,
                PhoneNumber = PhoneNumber,
                UseLegacyMode = useLegacyMode,
            };
            // The handler pushes the login view once the popup reports a successful registration.
            performRegistrationViewModel.RegistrationCompleted += PerformRegistrationViewModel_RegistrationSuccessfull;
            await performRegistrationViewModel.Init();

            var performRegistrationPage = new PerformRegistrationPage(performRegistrationViewModel);
            await performRegistrationPage.InitializePage();
            // The call waits until the popup finishes, so the flags below are cleared only after
            // it closes.
            await navigation.PushPopupAndWaitForFinish(performRegistrationPage);

            IsRegistering = false;
            IsBusy = false;
        }

        private Task ShowPageOptionsAsync()
        {
            var popupPage = new ActionsheetPopupPage(navigation, SharedResources.Resources.SharedResource.TextAlternativeRegistration);
            var segment = new ActionsheetSegment(SharedResources.Resources.SharedResource.TextRegisterWithoutHelpAFriendTitle, async () =>
            {
                // The question shows both buttons, and non-legacy registration starts only on a
                // positive answer.
                bool qResult = await navigation.AskQuestion(SharedResources.Resources.SharedResource.TextRegisterWithoutHelpAFriendTitle,
                    SharedResources.Resources.SharedResource.TextRegisterWithoutHelpAFriendMessage, null, null, SharedUI.Popup.QuestionPopupPage.Buttons.Both);
                if (qResult)
                {
                    await Register(false);
                }
            });
            segment.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.RegistrationPage.RegisterWithoutHelpAFriend);
            popupPage.AddSegment(segment);
            // The segment's action runs later, when the user picks it from the sheet.
            return navigation.PushActionsheetAsync(popupPage);
        }

        private async Task QrCodeRegister()
        {
            try
            {
                var qrRequest = new TellaRen.Request.ScanRegistrationQRCodeRequest();
                // Any exception from the scan, the view model's Init or the page setup is caught
                // below and shown as an error alert.
                var qrResponse = await core.ProcessRequest<TellaRen.Request.ScanRegistrationQRCodeRequest, ScanRegistrationQRCodeResponse>(qrRequest);

                var performRegistrationViewModel = new PerformRegistrationViewModel(qrResponse, navigation, core);

                await performRegistrationViewModel.Init();
                var performRegistrationPage = new PerformRegistrationPage(performRegistrationViewModel);
                await performRegistrationPage.InitializePage();
                // This path does not wait for the popup, does not set IsBusy and does not
                // subscribe to RegistrationCompleted.
                await navigation.PushPopupAsync(performRegistrationPage);
            }
            catch (Exception ex)
            {
                await navigation.ShowErrorAlert(ex);
                return;
            }            
        }

        private void PerformRegistrationViewModel_RegistrationSuccessfull(object sender, SharedCore.Response.ApplicationRegistrationResponse e)
        {
            Logger.Debug(DEBUG_TAG, "Registration was successfull, moving to LoginPage...");
            RenritoViews.PushLoginView(navigation);
        }
    }
}
