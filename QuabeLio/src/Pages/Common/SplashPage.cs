/*
 * Runs the app's startup sequence behind a static splash layout. When the page appears, it tries
 * to resume the core from suspension, starts a version-list update, runs init if needed, builds
 * the flyout menu, and then routes to the login, main or registration view depending on
 * authorization and core errors. Status text from the core's CoreStatusUpdate event reaches the
 * label only while that sequence runs, because the handler is attached before it and detached in
 * the finally block. An isRunning flag stops overlapping OnAppearing calls from starting the
 * sequence twice, and some recoverable errors show an alert and restart it.
 */
using System;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Response;
using SharedUI.Pages;
using Xamarin.Forms;
using TellaRen.Exceptions;
using TellaRen.Request;
using TellaRen.Response;
using static VelriVex.AbstractVelriVex;
using static QuabeLio.Appearance.RenritoViews;
using static SharedUI.SharedControls;
using AppResources = SharedResources.Resources.SharedResource;
using Images = SharedResources.Images.SharedImages;
using SharedStyles = SharedResources.Styles.SharedStyles;

namespace QuabeLio.Pages.Common {

    internal class SplashPage : AbstractRenritoPage {
        private const string DEBUG_TAG = "SplashPage";

        /// <summary>
        /// Set when the startup sequence begins and cleared at the end of each path that completes
        /// it. While it is set, further OnAppearing calls return after only disabling the flyout
        /// gesture. It stays set on the forced-upgrade path, which exits the application.
        /// </summary>
        private bool isRunning;

        /// <summary>
        /// Initialised here so the field is not null before CreateLayout runs; CreateLayout then
        /// replaces it with the centred status label that the status handler and error branches
        /// write to.
        /// </summary>
        private Label statusLabel = new Label();

        public SplashPage(SharedUI.Navigation.INavigationService navigation, Viewmodels.Common.SplashViewModel viewModel) :
            base(navigation, viewModel, false, false) {

            BackgroundImageSource = LoadImageSource(Images.BackgroundImage);

            Content = CreateLayout();
        }

        /// <summary>
        /// Builds a single-column grid of six auto-height rows (spacer, icon, app name, spacer,
        /// logo, spacer) and stacks the status label under it. Each Children.Add call gives column
        /// 0 and the row index.
        /// </summary>
        private Layout CreateLayout() {

            var grid = GetGrid();
            grid.BackgroundColor = Xamarin.Forms.Color.Transparent;
            grid.HeightRequest = 30;
            grid.Padding = SharedStyles.GetThickness16(true, true, true, true);
            grid.VerticalOptions = LayoutOptions.FillAndExpand;
            grid.RowDefinitions = new RowDefinitionCollection {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto }
            };
            grid.ColumnDefinitions = new ColumnDefinitionCollection {
                new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) }
            };

            grid.Children.Add(GetSpacer(Xamarin.Forms.Color.Transparent, 72), 0, 0);

            grid.Children.Add(LoadImage(Images.IconRounded, 256, 256), 0, 1);

            grid.Children.Add(new Label {
                Text = AppResources.AppNameHomeCare,
                Margin = SharedStyles.GetThickness08(true, true, true, true),
                TextColor = SharedStyles.RenritoBlue,
                FontSize = SharedStyles.GetFontSize(NamedSize.Title, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            }, 0, 2);

            grid.Children.Add(GetSpacer(Xamarin.Forms.Color.Transparent, 128), 0, 3);

            var logo = LoadImage(Images.RenritoRenvetecLogo, 0, 0);
            logo.Margin = SharedStyles.GetThickness16(true, true, true, true);
            logo.VerticalOptions = LayoutOptions.End;
            logo.HorizontalOptions = LayoutOptions.Center;

            grid.Children.Add(logo, 0, 4);

            grid.Children.Add(GetSpacer(Xamarin.Forms.Color.Transparent, 72), 0, 5);

            // The label starts with the starting-the-app text and has 48 units of margin above and
            // below, which separates it from the grid.
            statusLabel = GetLabelCenter(AppResources.TextStartingTheApp, NamedSize.Medium, 0, SharedStyles.RenritoBlue);
            statusLabel.Margin = new Thickness(16, 48, 16, 48);

            var stackLayout = new StackLayout {
                Orientation = StackOrientation.Vertical
            };

            stackLayout.Children.Add(grid);
            stackLayout.Children.Add(statusLabel);

            return stackLayout;
        }

        /// <summary>
        /// Only the message is used; showCancel, progress and cancelText are ignored, so the label
        /// always shows the latest core status text.
        /// </summary>
        private void Core_CoreStatusUpdate(string message, bool showCancel, int progress, string? cancelText = null) {

            statusLabel.Text = message;
        }

        protected override async void OnAppearing() {

            base.OnAppearing();

            // Runs on every appearance, ahead of the guard, so the flyout swipe is disabled even
            // when the sequence is already in progress.
            navigation.FlyoutControls.IsGestureEnabled = false;

            if (isRunning) {
                Logger.Debug(DEBUG_TAG, "OnAppearing is already running, returning ");
                return;
            }

            isRunning = true;

            // Checked before subscribing, so the handler is never attached to a missing core.
            if (Core == null)
                throw new InvalidOperationException("Missing Core!");

            Core.CoreStatusUpdate += Core_CoreStatusUpdate;

            // A failed resume does not stop startup. Core-specific exceptions are logged at info
            // level with their error code, anything else is logged as an error, and the sequence
            // continues with the version update and init.
            try {
                var resumeReq = new ResumeFromSuspensionRequest();
                await Core.ProcessRequest<ResumeFromSuspensionRequest, ResumeFromSuspensionResponse>(resumeReq);
            }
            catch (Exception e) {

                if (e is TellaRenException tellaRenException) {
                    Logger.Info(DEBUG_TAG, $"Unable to resume app, due to: {tellaRenException.GetEnumErrorCode()}");
                }
                else if (e is SharedCoreException sharedCoreException) {
                    Logger.Info(DEBUG_TAG, $"Unable to resume app, due to: {sharedCoreException.GetEnumErrorCode()}");
                }
                else {
                    Logger.Error(DEBUG_TAG, $"Unable to resume app, due exception: {e}", e);
                }
            }

            try {
                // The version list update is not awaited, so init and navigation do not wait on
                // it. Its result is not used here, and a failure is not caught below: ForgetOrThrow
                // logs it and rethrows it on the thread pool.
                Core.ProcessRequest<UpdateAllowedSoftwareVersionsRequest, AllowedSoftwareVersionsResponse>(new UpdateAllowedSoftwareVersionsRequest()).ForgetOrThrow(nameof(OnAppearing));

                // Init runs only when the core reports it has not completed, so a later appearance
                // skips straight to building the flyout.
                if (!Core.InitCompleted) {
                    Logger.Info(DEBUG_TAG, "Init was not completed, doing InitRequest");

                    var initReq = new InitRequest {
                        IsIntegration = false,
                        CoreOnlyMode = false
                    };
                    await Core.ProcessRequest<InitRequest, InitResponse>(initReq);
                }
                else {
                    Logger.Info(DEBUG_TAG, "Init was already completed, moving on...");
                }

                // The flyout is built after init, because its view model is given the Core that
                // init prepared.
                var flyoutViewModel = new Viewmodels.Common.FlyoutMenuViewModel(navigation, Core);

                await flyoutViewModel.Init();

                navigation.FlyoutControls.Flyout = new Pages.Common.Flyout.FlyoutMenuPage(navigation, flyoutViewModel);

                if (!Core.AssistedLivingManager.Authorization.IsAuthorized) {

                    Logger.Info(DEBUG_TAG, "No user logged in, moving to LoginPage...");

                    await SharedUI.SharedAppUI.TestGurka();

                    await PushLoginView(navigation);

                    isRunning = false;
                }
                else {
                    Logger.Info(DEBUG_TAG, "Found user already logged in, moving to MainPage...");

                    // The progress overlay stays up while the main view is pushed, background mode
                    // is enabled, focus is reported with an app token and any pending deep link is
                    // handled. It is hidden only after all of these complete.
                    await navigation.ShowProgress(AppResources.TextPreparingClients, false, true);

                    await SharedUI.SharedAppUI.TestGurka();

                    await PushMainView(navigation);

                    await Core.NativeImplementations.EnableBackgroundMode();

                    await Core.ProcessRequest<FocusChangeRequest, FocusChangeResponse>(new FocusChangeRequest {
                        GotFocus = true,
                        Token = await SharedUI.SharedAppUI.AppToken(false)
                    });

                    await HomeCareUI.Current.DeepLinkManager.HandlePendingDeepLink();

                    await navigation.HideProgress();

                    isRunning = false;
                }
            }
            catch (SharedCoreException e) {

                // An unactivated core routes to registration. The flyout is built here as well,
                // because the exception can be thrown by init, before the try block reached its
                // own flyout setup.
                if (e.GetEnumErrorCode() == SharedCoreErrorCode.DockerCoreNotActivated) {

                    Logger.Info(DEBUG_TAG, "Core isnt activated, moving to LicenseRegistrationPage...");

                    await SharedUI.SharedAppUI.TestGurka();

                     var flyoutViewModel = new Viewmodels.Common.FlyoutMenuViewModel(navigation, Core);

                    await flyoutViewModel.Init();

                    navigation.FlyoutControls.Flyout = new Pages.Common.Flyout.FlyoutMenuPage(navigation, flyoutViewModel);

                    await PushRegistrationView(navigation);

                    isRunning = false;
                }
                else if (e.GetEnumErrorCode() == SharedCoreErrorCode.AutomaticallySettingsNotEnabled) {

                    // Missing automatic time and disabled Bluetooth are treated as settings the
                    // user can change: once the alert is dismissed, the whole sequence runs again.
                    Logger.Warn(DEBUG_TAG, "Automatic time was not enabled", null);

                    await navigation.ShowAlert(
                        $"{e.Message}{Environment.NewLine}{Environment.NewLine}{AppResources.TextVerifyDeviceAutomaticTime}",
                        AppResources.TextVerifyDeviceAutomaticTimeTitle);

                    ReDoOnAppearing();
                }
                else if (e.GetEnumErrorCode() == SharedCoreErrorCode.RequiredBluetoothNotEnabled) {

                    Logger.Warn(DEBUG_TAG, "Bluetooth was not enabled", null);

                    await navigation.ShowAlert(
                        AppResources.TextBluetoothNotEnabledMessage,
                        AppResources.TextBluetoothNotEnabledTitle);

                    ReDoOnAppearing();
                }
                else {
                    Logger.Error(DEBUG_TAG, $"Unhandled SharedCoreException: {e}", e);

                    // The user stays on the splash page with the error in the status label, and
                    // isRunning is cleared so that a later appearance retries.
                    statusLabel.Text = $"{nameof(SharedCoreException)}: {e.Message}";

                    await navigation.ShowErrorAlert(e);

                    isRunning = false;
                }
            }
            catch (TellaRenException e) {

                // A forced upgrade hides the status label, shows the message and exits the
                // application; isRunning is not cleared on this path.
                if (e.GetEnumErrorCode() == TellaRenErrorCode.ForcedSoftwareUpgrade) {

                    statusLabel.IsVisible = false;

                    await navigation.ShowAlert(e.Message);

                    DependencyService.Get<SharedCore.Device.INativeImplementations>().ExitApplication();
                }
                else {
                    Logger.Error(DEBUG_TAG, $"Unhandled TellaRenException: {e}", e);

                    statusLabel.Text = $"{nameof(TellaRenException)}: {e.Message}";

                    await navigation.ShowErrorAlert(e);

                    isRunning = false;
                }
            }
            catch (Exception e) {

                Logger.Error(DEBUG_TAG, $"Unknown Exception: {e}", e);

                // Uses ToString, so the label shows the full exception text including its stack
                // trace, unlike the message-only text of the other branches.
                statusLabel.Text = $"{nameof(Exception)}: " + e.ToString();

                await navigation.ShowErrorAlert(e);

                isRunning = false;
            }
            finally {
                // Detaches the status handler on every exit from the try block, including the
                // paths that rerun the sequence.
                Core.CoreStatusUpdate -= Core_CoreStatusUpdate;
            }
        }

        /// <summary>
        /// Clears the guard first, because OnAppearing would otherwise see isRunning set and return
        /// at once. The new run proceeds synchronously up to its first await before control returns
        /// to the catch block that called it.
        /// </summary>
        private void ReDoOnAppearing() {
            isRunning = false;
            OnAppearing();
        }

        /// <summary>
        /// Does no work beyond logging and returns an already completed task, so callers awaiting
        /// it continue at once; the startup work lives in OnAppearing.
        /// </summary>
        public override Task InitializePage() {

            Logger.Info(DEBUG_TAG, "Page is initializing");

            return Task.CompletedTask;
        }
    }
}
