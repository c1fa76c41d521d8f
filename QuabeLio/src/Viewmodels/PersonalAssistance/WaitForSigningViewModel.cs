/*
 * Drives the modal that waits while a timesheet is signed. The constructor puts a placeholder QR
 * image into Html and offers Cancel only for BankId signing. PerformSigning sends a
 * SignTimesheetRequest through the core. Its SignStatus events update StatusText and also the QR
 * image, if the view registered a callback. When the request returns, Close replaces Cancel. On
 * success the details page is removed, the signing-done page is pushed and the modal popped. On
 * failure an alert is shown and the modal popped.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SharedUI;
using SharedUI.Navigation;
using Xamarin.Forms;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using SharedCore.Request;
using TellaRen;
using VelriVex;
using QuabeLio.Pages.PersonalAssistance;
using DalviDex.AssistedLiving.PersonalAssistance.Request;
using DalviDex.AssistedLiving.PersonalAssistance.Response;
using SharedCore.Logging;
using System.Net;

namespace QuabeLio.Viewmodels.PersonalAssistance {
    internal class WaitForSigningViewModel : HomeCareViewModel {
        const string DEBUG_TAG = nameof(WaitForSigningViewModel);
        /// <summary>
        /// Base64 SVG payload used as the placeholder image, both in the initial HTML and whenever
        /// a status event carries no QR code.
        /// </summary>
        const string NO_QRCODE = "PHN2ZyB4bWxucz0iaHR0cDovL3d3dy53My5vcmcvMjAwMC9zdmciIHZpZXdCb3g9IjAgMCAxOTYgMTk2IiB3aWR0aD0iMTk2IiBoZWlnaHQ9IjE5NiI+CiAgICA8cmVjdCB3aWR0aD0iMTk2IiBoZWlnaHQ9IjE5NiIgZmlsbD0iI2ZmZmZmZiI+PC9yZWN0PgogICAgPHRleHQgeD0iNTAlIiB5PSI1MCUiIGRvbWluYW50LWJhc2VsaW5lPSJtaWRkbGUiIHRleHQtYW5jaG9yPSJtaWRkbGUiIGZvbnQtZmFtaWx5PSJtb25vc3BhY2UiIGZvbnQtc2l6ZT0iMjZweCIgZmlsbD0iIzMzMzMzMyI+IDwvdGV4dD4gICAKPC9zdmc+";

        /// <summary>
        /// Kept so CancelSigning can reach the running request; it is null until PerformSigning
        /// builds it, and cancelling before then does nothing.
        /// </summary>
        SignTimesheetRequest signRequest;
        readonly string timesheetId;
        /// <summary>
        /// Receives a full SVG data URI; if never set, status events change only StatusText.
        /// </summary>
        Func<string, Task> updateImageSource;
        bool showCancel;
        bool showClose;

        public WaitForSigningViewModel(string timesheetObjectId, INavigationService navigation, RenritoPhoneCoreApi core, string coreToken) : base(navigation, core, coreToken) {
            statusText = string.Empty;
            html = string.Empty;
            timesheetId = timesheetObjectId;
            CancelSigningCommand = new Command(() => {
                CancelSigning();
            }, () => !IsBusy);

            CloseCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(
                Close,
                () => !IsBusy
                );

            // Cancel is offered only for BankId signing; Close stays hidden until the request
            // finishes.
            ShowCancel = SigningMethod == SigningMethod.BankId;
            ShowClose = false;
            Html = CreateHtml(NO_QRCODE);
        }

        string statusText;
        string html;

        internal Command CancelSigningCommand { get; set; }
        internal Xamarin.CommunityToolkit.ObjectModel.AsyncCommand CloseCommand { get; set; }

        public string StatusText {
            get => statusText;
            set => SetProperty(ref statusText, value);
        }

        public string Html {
            get => html;
            set => SetProperty(ref html, value);
        }

        public bool ShowCancel {
            get => showCancel;
            set => SetProperty(ref showCancel, value);
        }

        public bool ShowClose {
            get => showClose;
            set => SetProperty(ref showClose, value);
        }

        public string TimesheetId => timesheetId;

        public SigningMethod SigningMethod => core.AssistedLivingManager.Authorization.SigningMethod;

        internal void SetQRCodeUpdateCallback(Func<string, Task> callback) => updateImageSource = callback;

        internal async Task PerformSigning() {
            try {
                signRequest = new SignTimesheetRequest {
                    Token = await SharedUI.SharedAppUI.AppToken(),
                    TimesheetId = timesheetId,
                };
                // Subscribed before the request is processed, so status updates sent while it runs
                // reach the view.
                signRequest.SignStatus += SignRequest_SignStatus;
                var response = await VelriVex.AbstractVelriVex.Core.ProcessRequest<SignTimesheetRequest, SignTimesheetResponse>(signRequest);

                // Whatever the outcome, Cancel is hidden and Close shown once the request has
                // returned.
                ShowCancel = false;
                ShowClose = true;

                if (response.Success) {
                    var signingDoneViewModel = new PATimesheetSigningDoneViewModel(SharedUI.SharedAppUI.Current.NavigationService, VelriVex.AbstractVelriVex.Core, await SharedUI.SharedAppUI.AppToken());
                    await signingDoneViewModel.Init();
                    var signingDonePage = new PATimesheetSigningDone(SharedUI.SharedAppUI.Current.NavigationService, signingDoneViewModel, timesheetId);
                    await signingDonePage.InitializePage();
                    // Finds the first page on the navigation stack whose exact type is
                    // PATimesheetDetails and removes it, so the done page replaces it. If there is
                    // none, nothing is popped.
                    var timesheetDetailsPage = SharedUI.SharedAppUI.Current.NavigationService.NavigationStack.FirstOrDefault(p => p.GetType() == typeof(PATimesheetDetails));
                    if (timesheetDetailsPage is PATimesheetDetails pATimesheetDetails) {
                        await navigation.PopPage(pATimesheetDetails);
                    }
                    // The push happens before PopModalAsync, so the done page is already in place
                    // beneath the modal when the modal closes.
                    await navigation.PushAsync(signingDonePage);
                    await navigation.PopModalAsync();
                } else {
                    await navigation.ShowAlert(SharedResources.Resources.SharedResource.TextSigningFailed, SharedResources.Resources.SharedResource.TextSigningFailed, SharedResources.Resources.SharedResource.ButtonOk);
                    await navigation.PopModalAsync();
                }
            } catch (Exception e) {
                // Any exception lands here, including those from the navigation steps after a
                // successful response. The status shows the failure, Close replaces Cancel, an
                // error alert is shown and the modal is popped.
                Logger.Error(DEBUG_TAG, $"Unknown Exception while signing timesheet. Exception: {e}", e);

                StatusText = SharedResources.Resources.SharedResource.TextMobileBandIDSigningFailed;
                ShowCancel = false;
                ShowClose = true;
                await SharedUI.SharedAppUI.Current.NavigationService.ShowErrorAlert(e, SharedResources.Resources.SharedResource.TextSigningFailed);
                await navigation.PopModalAsync();
            }
        }

        protected override Task OnIsBusyChanged() {
            CancelSigningCommand.ChangeCanExecute();
            CloseCommand.ChangeCanExecute();
            return base.OnIsBusyChanged();
        }

        void CancelSigning() {
            try {
                // IsBusy disables both commands only while CancelProcess runs. If that call
                // throws, the exception is logged, not rethrown, and finally still clears IsBusy.
                IsBusy = true;
                signRequest?.CancelProcess();
            } catch (Exception e) {
                Logger.Error(DEBUG_TAG, $"Unhandled exception when canceling signing. Exception: {e}", e);
            } finally {
                IsBusy = false;
            }
        }

        Task Close() {
            // IsBusy is not reset here, so both commands stay disabled while the modal is
            // dismissed.
            IsBusy = true;
            return navigation.PopModalAsync();
        }

        void SignRequest_SignStatus(object sender, DalviDex.AssistedLiving.PersonalAssistance.Request.SignStatusEventArgs e) {
            // The work is marshalled to the main thread because the handler sets bound properties
            // and calls back into the view.
            Device.BeginInvokeOnMainThread(() => {
                StatusText = e.SigningStatus;
                if (updateImageSource != null) {
                    // A null or empty QrCode falls back to the placeholder image. Otherwise the
                    // event's base64 payload is wrapped in an SVG data URI.
                    if (string.IsNullOrEmpty(e.QrCode)) {
                        updateImageSource("data:image/svg+xml;base64," + NO_QRCODE);
                    } else {
                        updateImageSource("data:image/svg+xml;base64," + e.QrCode);
                    }
                }
            });
        }

        string CreateHtml(string base64SvgImage) {
            // The embedded script's updateImageSource sets the src of the img with id qrCode. The
            // doubled braces are interpolated-string escapes for literal braces.
            return $"<!DOCTYPE html><html><head><script>   function updateImageSource(newImageUrl) {{      var img = document.getElementById(\"qrCode\");      img.src = newImageUrl;   }}</script></head><body><div style=\"width: 100%; text-align: center;\">    <img src='BankID_logo.png' width=\"70%\" height=\"auto\">    <br/>    <img id=\"qrCode\" src=\"data:image/svg+xml;base64,{base64SvgImage}\" width=\"80%\" height=\"auto\" alt=\"QR Code\"></div></body></html>";
        }
    }
}
