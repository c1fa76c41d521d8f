/*
 * Runs the login screen. It exposes the username, the password and keyboard settings taken from
 * the core's CoreInfo, starts a login when LoginCommand fires, and passes the outcome to
 * ProcessLoginAttempt. Login picks a request type from the configured LoginMethod, wires the
 * request's warning events to popups and a cache-sync question, and captures either a response or
 * an exception. ProcessLoginAttempt reports errors, runs the forced password change, warns about
 * offline login, prepares for suspension and pushes the main view. IsBusy blocks overlapping
 * logins, and core setting changes re-raise the computed properties so the view re-reads them.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using SharedResources.Resources;
using SharedCore.Device;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using SharedCore.Time;
using SharedUI;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.Popup;
using SharedUI.ViewModels;
using Xamarin.Forms;
using DalviDex.AssistedLiving;
using DalviDex.AssistedLiving.DigitalKey.Settings;
using DalviDex.AssistedLiving.Settings;
using TellaRen;
using TellaRen.Exceptions;
using TellaRen.Request;
using TellaRen.Response;
using TellaRen.Settings;
using QuabeLio.Appearance;
using QuabeLio.Pages.Common;

namespace QuabeLio.Viewmodels.Common
{
    /// <summary>
    /// This <see cref="BaseViewModel{ASharedCore}"/> gathers the data from the user needed to login(From View),
    /// then issues the <see cref="LoginRequest"/>(To Core), lastly parsing the <see cref="LoginResponse"/> and presenting it (From Core To View)
    /// </summary>
    public class LoginViewModel : HomeCareViewModel
    {
        /// <summary>
        /// Tag passed as the first argument to every Logger call in this class.
        /// </summary>
        private const string DEBUG_TAG = "LoginViewModel";

        /// <summary>
        /// Starts with empty credentials and the app name and icon shown, so bindings never see
        /// null strings.
        /// </summary>
        public LoginViewModel(INavigationService navigation, RenritoPhoneCoreApi core) : base(navigation, core, String.Empty)
        {
            username = String.Empty;
            password = String.Empty;
            showAppNameAndIcon = true;

            // Keeps the keyboard and entry-visibility properties in step with core settings that
            // change after construction.
            core.Settings.CoreSettingChanged += Settings_CoreSettingChanged;

            // Created unsignaled, so a later WaitOne blocks until Page_Completed calls Set; as an
            // AutoResetEvent it resets itself after releasing one waiter.
            waitForPageToPop = new AutoResetEvent(false);

            // Can-execute reads IsBusy, so Login must call ChangeCanExecute whenever it flips
            // IsBusy, or the button state goes stale.
            LoginCommand = new Command(OnLoginCommand, CanExcecuteLoginCommand);
            InformationCommand = new Command(OnInformationCommand);
        }
        #region Commands
        /// <summary>
        /// This command issues the login request.
        /// </summary>
        public Command LoginCommand
        {
            get;
        }

        public ICommand InformationCommand
        {
            get;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Backing fields for the bindable properties below; SetProperty raises change notification
        /// only through these.
        /// </summary>
        private string username;
        private string password;
        private bool showAppNameAndIcon;
        #endregion

        #region Properties
        public String Username
        {
            get => username;
            set => SetProperty(ref username, value);
        }

        public String Password
        {
            get => password;
            set => SetProperty(ref password, value);
        }

        /// <summary>
        /// Numeric keyboard only when CoreInfo exists and flags the username as numeric; a null
        /// CoreInfo yields Plain.
        /// </summary>
        public Keyboard UsernameKeyboard
        {
            get
            {
                if (core.CoreInfo?.IsUserNameNumeric == true)
                {
                    return Keyboard.Numeric;
                }

                return Keyboard.Plain;
            }
        }

        public Keyboard PasswordKeyboard
        {
            get
            {
                if (core.CoreInfo?.IsPasswordNumeric == true)
                {
                    return Keyboard.Numeric;
                }

                return Keyboard.Plain;
            }
        }

        /// <summary>
        /// True only for Basic and YubiKey, the two methods whose requests carry a username and
        /// password; Siths, SoftSiths, Saml and a null CoreInfo hide the entries.
        /// </summary>
        public bool ShowUsernameAndPasswordEntries
        {
            get => core.CoreInfo?.LoginMethod == LoginMethod.Basic ||
                   core.CoreInfo?.LoginMethod == LoginMethod.YubiKey;
        }

        public bool ShowAppNameAndIcon
        {
            get => showAppNameAndIcon;
            set => SetProperty(ref showAppNameAndIcon, value);
        }
        #endregion

        #region EventHandleres
        /// <summary>
        /// Focus handlers hooked up by the view: the app name and icon are hidden while a
        /// credential entry has focus and shown again when it loses focus.
        /// </summary>
        public void FullUsernameAndPasswordEdit_Unfocused(object sender, FocusEventArgs e)
        {
            ShowAppNameAndIcon = true;
        }
        public void FullUsernameAndPasswordEdit_Focused(object sender, FocusEventArgs e)
        {
            ShowAppNameAndIcon = false;
        }
        #endregion

        #region Private Helpers
        private void OnLoginCommand(object? parameter)
        {
#pragma warning disable CS4014 // Because this call is not awaited, execution of the current method intinues before the call is completed
            Login().ForgetOrThrow($"{nameof(OnLoginCommand)}");
#pragma warning restore CS4014     // Because this call is not awaited, execution of the current method intinues before the call is completed
        }

        /// <summary>
        /// Refuses a second login while one is in progress.
        /// </summary>
        private bool CanExcecuteLoginCommand(object? parameter)
        {
            return !IsBusy;
        }

        private void OnInformationCommand(object? parameter)
        {
            navigation.ShowAlert(SharedResources.Resources.SharedResource.TextForgotCredentials, SharedResources.Resources.SharedResource.TextForgotCredentialsTitle, SharedResources.Resources.SharedResource.ButtonClose);
        }

        /// <summary>
        /// Marks the view busy, sends the login request for the configured method, and then always
        /// hands the response or exception to ProcessLoginAttempt. Busy state and progress are
        /// cleared in a finally block even if that processing throws.
        /// </summary>
        private async Task Login()
        {
            IsBusy = true;
            LoginCommand.ChangeCanExecute();
            // Both start null; if CoreInfo is null or its LoginMethod matches no case, neither is
            // set and ProcessLoginAttempt decides what to show.
            LoginResponse? loginResponse = null;
            Exception? loginException = null;
            // The stored token is loaded once and reused for the request and passed on to
            // ProcessLoginAttempt for the password-change flow.
            string coreToken = await AppStorage.LoadToken();
            try
            {
                await navigation.ShowProgress(SharedResources.Resources.SharedResource.TextLoginLoggingInDesc, false, true, null, $"{nameof(Login)}");
                // Hide keyboard from screen 
                DependencyService.Get<INativeImplementations>()?.HideKeyboard();

                switch (core.CoreInfo?.LoginMethod)
                {
                    // Username and password are trimmed, so surrounding spaces typed by the user
                    // are not sent.
                    case LoginMethod.Basic:
                        // Login with username and password
                        BasicLoginRequest loginRequest = new BasicLoginRequest
                        {
                            Token = coreToken,
                            Username = this.Username.Trim(),
                            Password = this.Password.Trim()
                        };
                        loginRequest.DeprecatedVersionWarning += LoginRequest_DeprecatedVersionWarning;
                        loginRequest.CacheIsOldWarning += AskUserToSyncCache;
                        // The password is cleared after being copied into the request and before
                        // it is sent, so the entry is empty whatever the outcome.
                        this.Password = string.Empty;
                        loginResponse = await core.ProcessRequest<BasicLoginRequest, LoginResponse>(loginRequest);
                        break;
                    // Both certificate-based methods share one request type that carries only the
                    // token.
                    case LoginMethod.Siths:
                    case LoginMethod.SoftSiths:
                        SithsLoginRequest sithsLoginRequest = new SithsLoginRequest
                        {
                            Token = coreToken
                        };
                        sithsLoginRequest.DeprecatedVersionWarning += LoginRequest_DeprecatedVersionWarning;
                        sithsLoginRequest.CacheIsOldWarning += AskUserToSyncCache;
                        loginResponse = await core.ProcessRequest<SithsLoginRequest, LoginResponse>(sithsLoginRequest);
                        break;
                    case LoginMethod.YubiKey:
                        // Login with username and password
                        YubiKeyLoginRequest yubiKeyLoginRequest = new YubiKeyLoginRequest
                        {
                            Token = coreToken,
                            Username = this.Username.Trim(),
                            Password = this.Password.Trim()
                        };
                        yubiKeyLoginRequest.DeprecatedVersionWarning += LoginRequest_DeprecatedVersionWarning;
                        yubiKeyLoginRequest.CacheIsOldWarning += AskUserToSyncCache;
                        this.Password = string.Empty;
                        loginResponse = await core.ProcessRequest<YubiKeyLoginRequest, LoginResponse>(yubiKeyLoginRequest);
                        break;
                    // SAML needs two extra events: LoginStarted opens the identity provider page
                    // and LoginStopped closes it.
                    case LoginMethod.Saml:
                        SamlLoginRequest loginRequest2 = new SamlLoginRequest()
                        {
                            Token = coreToken
                        };
                        loginRequest2.DeprecatedVersionWarning += LoginRequest_DeprecatedVersionWarning;
                        loginRequest2.CacheIsOldWarning += AskUserToSyncCache;
                        // The finally block detaches all four handlers from the SAML request
                        // whether the request succeeds or throws.
                        try
                        {
                            loginRequest2.LoginStartedEvent += LoginRequest_LoginStartedEvent;
                            loginRequest2.LoginStoppedEvent += LoginRequest_LoginStoppedEvent;
                            loginResponse = await core.ProcessRequest<SamlLoginRequest, LoginResponse>(loginRequest2);
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                        finally
                        {
                            loginRequest2.LoginStartedEvent -= LoginRequest_LoginStartedEvent;
                            loginRequest2.LoginStoppedEvent -= LoginRequest_LoginStoppedEvent;
                            loginRequest2.DeprecatedVersionWarning -= LoginRequest_DeprecatedVersionWarning;
                            loginRequest2.CacheIsOldWarning -= AskUserToSyncCache;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                loginException = e;
            }
            try
            {
                // ConfigureAwait(true) resumes on the captured context, so the UI updates in the
                // finally run there.
                await ProcessLoginAttempt(loginResponse, loginException, coreToken).ConfigureAwait(true);
            }
            finally
            {
                IsBusy = false;
                LoginCommand.ChangeCanExecute();
                await navigation.HideProgress(false, $"{nameof(Login)}");
            }
        }

        /// <summary>
        /// Main part in processing a login response.
        /// All login requests comes here.
        /// </summary>
        private async Task ProcessLoginAttempt(LoginResponse? loginResponse, Exception? loginException, string coreToken)
        {
            if (core.CoreInfo == null || loginException != null)
            {
                // A null CoreInfo is turned into an InvalidOrNullElement error, so the user sees
                // an error alert even without a thrown exception.
                loginException = core.CoreInfo == null ? new SharedCoreException(SharedCoreErrorCode.InvalidOrNullElement) : loginException;

                Logger.Error(DEBUG_TAG, $"Exception while logging in. Exception: {loginException}", loginException, $"{nameof(ProcessLoginAttempt)}");
                // A TooOldApp error gets a dedicated popup instead of the generic error alert.
                if (loginException is SharedCoreException ex && ex.GetEnumErrorCode() == SharedCoreErrorCode.TooOldApp)
                {
                    var page = new MessagePopupPage(SharedResource.TextAppIsTooOld, $"{SharedResource.TextAppTooOldForLogin}\n\n{SharedResource.TextUpgradeHelpInformation}", SharedResource.ButtonOk, "StopTooOldApp.png", SharedResources.AutomationIds.AutomationIds.HomeCare.CommonHomeCare.LoginPage.ObsoleteVersionPopup);
                    await navigation.PushPopupAndWaitForFinish(page,
                                                               -1);
                }
                else
                {
                    await navigation.ShowErrorAlert(loginException);
                }
                return;
            }

            // Reached without an error only when no login case ran, so nothing is shown.
            if (loginResponse == null)
            {
                return;
            }

            if (loginResponse.IsLoggedInOnline)
            {
                // First check if user must change password (either expired or collector needs to change the first time login)
                if (core.AssistedLivingManager.Authorization.MustChangePassword)
                {
                    // Forced password change: tell the user, open the change-password page
                    // modally, then wait until Page_Completed signals that it has been popped.
                    await navigation.ShowAlert(SharedResource.TextMustChangePassword);
                    ChangePasswordViewModel changePasswordViewModel = new ChangePasswordViewModel(navigation, core, coreToken);
                    await changePasswordViewModel.Init();
                    // Page_Completed pops the modal and sets waitForPageToPop; without this
                    // subscription the wait below would never end.
                    changePasswordViewModel.OnPasswordChanged += Page_Completed;
                    ChangePasswordPage popupPage = new ChangePasswordPage(navigation, changePasswordViewModel);
                    await popupPage.InitializePage();
                    await navigation.PushModalAsync(popupPage);
                    await navigation.HideProgress(false, $"{nameof(ProcessLoginAttempt)}");
                    // WaitOne blocks, so it runs on a pool thread through Task.Run and the UI
                    // thread stays free to show and close the modal.
                    await Task.Run(() => { return waitForPageToPop.WaitOne(); });
                    await navigation.ShowProgress(SharedResource.TextLoginLoggingInDesc, false, true, null, $"{nameof(ProcessLoginAttempt)}");

                    // For methods other than Basic the user is told to log in again with the new
                    // password and is logged out, so the main view is not opened. Basic logins
                    // continue to the main view.
                    if (core.CoreInfo.LoginMethod != LoginMethod.Basic)
                    {
                        await navigation.ShowAlert(SharedResource.TextLoginNewPassword, null);
                        LogoutRequest logoutRequest = new LogoutRequest
                        {
                            Token = await AppStorage.LoadToken()
                        };
                        await core.ProcessRequest<LogoutRequest, LogoutResponse>(logoutRequest);
                        return;
                    }
                }
            }
            else
            {
                // An offline login is allowed to continue, but only after the user closes this
                // notice.
                var page = new MessagePopupPage(SharedResource.TextLoggedInOfflineHeader, SharedResource.TextLoggedInOfflineDescription, SharedResource.ButtonOk, (ImageSource?)null, SharedResources.AutomationIds.AutomationIds.HomeCare.CommonHomeCare.LoginPage.LoggedInOfflinePopup);
                await navigation.PushPopupAndWaitForFinish(page,
                                                           -1);
            }

            // Check if we need to prepare for suspension
            try
            {
                // Failure here is logged and does not stop the login. Known core error codes are
                // logged as info; anything else is logged as an error.
                await core.ProcessRequest<PrepareForSuspensionRequest, PrepareForSuspensionResponse>(new PrepareForSuspensionRequest());
            }
            catch (Exception e)
            {
                if (e is TellaRenException x)
                {
                    Logger.Info(DEBUG_TAG, $"Unable to prepare app for suspension, due to: {x.GetEnumErrorCode()}", nameof(ProcessLoginAttempt));
                }
                else if (e is SharedCoreException y)
                {
                    Logger.Info(DEBUG_TAG, $"Unable to prepare app for suspension, due to: {y.GetEnumErrorCode()}", nameof(ProcessLoginAttempt));
                }
                else
                {
                    Logger.Error(DEBUG_TAG, $"Unable to prepare app for suspension, due exception: {e}", e, nameof(ProcessLoginAttempt));
                }
            }

            // A failure while opening the main view is logged and shown to the user, and the user
            // remains where they were.
            Exception? newPageException = null;
            try
            {
                await SharedAppUI.TestGurka();
                await RenritoViews.PushMainView(navigation);
                await core.NativeImplementations.EnableBackgroundMode();
            }
            catch (TellaRenException ex)
            {
                newPageException = ex;
                Logger.Error(DEBUG_TAG, $"RenritoSharedCoreException when loading new MainPage, Message: {ex}", ex, nameof(ProcessLoginAttempt));
            }
            catch (Exception ex)
            {
                newPageException = ex;
                Logger.Error(DEBUG_TAG, $"Exception when loading new MainPage, Exception: {ex}", ex, nameof(ProcessLoginAttempt));
            }
            finally
            {
                loginResponse = null;
                if (newPageException != null)
                {
                    await navigation.ShowErrorAlert(newPageException);
                }
            }
        }

        /// <summary>
        /// Handler for a warning raised by the login request; the returned task finishes when the
        /// user closes the popup, which lets the request wait for it.
        /// </summary>
        private Task LoginRequest_DeprecatedVersionWarning(object sender)
        {
            var popupPage = new MessagePopupPage(SharedResource.TextAppIsTooOld, $"{SharedResource.TextAppOldWantUpgrade}\n\n{SharedResource.TextUpgradeHelpInformation}", SharedResource.ButtonOk, "TooOldApp.png", SharedResources.AutomationIds.AutomationIds.HomeCare.CommonHomeCare.LoginPage.DeprecatedVersionWarningPopup);
            return navigation.PushPopupAndWaitForFinish(popupPage, -1);
        }

        /// <summary>
        /// Builds the SAML view model and page for the given provider URL and callback, pushes it
        /// modally, and hides the progress overlay so the page is visible.
        /// </summary>
        private async void LoginRequest_LoginStartedEvent(string serviceProviderUrl, string callback)
        {
            SamlLoginViewModel samlLoginViewModel = new SamlLoginViewModel(navigation, core, coreToken);
            await samlLoginViewModel.Init();
            var samlPopup = new SamlLoginPage(navigation, samlLoginViewModel, serviceProviderUrl, callback);
            await samlPopup.InitializePage();
            await navigation.PushModalAsync(samlPopup);
            await navigation.HideProgress(false, $"{nameof(LoginRequest_LoginStartedEvent)}");
        }
        /// <summary>
        /// Closes the SAML page. If the flag is true, progress is shown again with the logging-in
        /// text; otherwise it is shown with an empty message.
        /// </summary>
        private async Task LoginRequest_LoginStoppedEvent(object sender, bool e)
        {
            await this.navigation.PopModalAsync();
            if (e)
            {
                await this.navigation.ShowProgress(SharedResources.Resources.SharedResource.TextLoginLoggingInDesc, false, true, null, $"{nameof(LoginRequest_LoginStoppedEvent)}");
            }
            else
            {
                await navigation.ShowProgress(String.Empty, false, true, null, $"{nameof(LoginRequest_LoginStoppedEvent)}");
            }
        }

        /// <summary>
        /// The settings of the core has changed, hopefully we caught an interesting change
        /// that we need to update our User Interface to reflect. 
        /// </summary>
        /// <param name="eventArgs">
        /// See <see cref="CoreSettingType"/>  to find the types of settings that have changed. 
        /// </param>
        Task Settings_CoreSettingChanged(CoreSettingType eventArgs)
        {
            if (eventArgs == DalviDex.AssistedLiving.Settings.AssistedLivingSettingTypes.LoginMethodType)
            {
                OnPropertyChanged(nameof(ShowUsernameAndPasswordEntries));
            }
            else if (eventArgs == SharedSettingTypes.LoginNameCharactersType)
            {
                OnPropertyChanged(nameof(UsernameKeyboard));
            }
            else if (eventArgs == SharedSettingTypes.PasswordCharactersType)
            {
                OnPropertyChanged(nameof(PasswordKeyboard));
            }
            return Task.CompletedTask;
        }

        // --- Attempt to solve the pausepage problem ---------------------------------------------------------------
        readonly AutoResetEvent waitForPageToPop;

        /* CALLBACK EVENT HANDLERS */
        async Task Page_Completed()
        {
            // Hides the keyboard before popping the page, then releases the wait in
            // ProcessLoginAttempt; the modal is popped before Set so the login flow resumes with
            // the page already closed.
            DependencyService.Get<INativeImplementations>()?.HideKeyboard();

            await navigation.PopModalAsync(); // Pop PIN/Password creation Page
            waitForPageToPop.Set();
        }
        // --- Solve API 35 issue -----------------------------------------------------------------------------------
        private async Task<bool> AskUserToSyncCache()
        {
            // Without CoreInfo there is no expiration date to report, so the question is skipped
            // and false returned.
            if (core.CoreInfo == null)
            {
                return false;
            }
            Logger.Info(DEBUG_TAG, "User asked to sync cache due to age (>48 hours) during login.", nameof(AskUserToSyncCache));
            // The message shows whole days and the hour part of the time until cache expiration;
            // for 2 days, 5 hours and 30 minutes it shows 2 and 5. If the date has already passed,
            // both parts are negative.
            var timeDiff = core.CoreInfo.CacheExpirationDate - TimeManager.GetTimeUTC();
            var syncQuestionMessage = String.Format(SharedResources.Resources.SharedResource.TextLongTimeSinceServerSyncQuestion, (int)timeDiff.TotalDays, timeDiff.Hours);

            // If the core estimates how long a sync takes, that estimate is added on a new line;
            // 125 seconds gives 2 minutes and 5 seconds.
            if (core.CoreInfo.ServerSyncCalculatedSecondsTaken > 0)
            {
                var calculatedTimeDiff = TimeSpan.FromSeconds(core.CoreInfo.ServerSyncCalculatedSecondsTaken);
                var calculatedTimeTxt = String.Format(SharedResources.Resources.SharedResource.TextCalulatedTimeServerSyncQuestion, (int)calculatedTimeDiff.TotalMinutes, calculatedTimeDiff.Seconds);
                syncQuestionMessage = $"{syncQuestionMessage}{Environment.NewLine}{calculatedTimeTxt}";
            }

            // Declared outside the try so the finally block can report them.
            bool agreedToSync = false;
            Exception? syncException = null;
            try
            {
                agreedToSync = await navigation.AskQuestion(SharedResources.Resources.SharedResource.TextServerSyncTitle, syncQuestionMessage, SharedResources.Resources.SharedResource.TextServerSyncNow, SharedResources.Resources.SharedResource.TextServerSyncLater);
                if (agreedToSync)
                {
                    Logger.Info(DEBUG_TAG, "User agreed to sync cache", nameof(AskUserToSyncCache));
                    // Changes the progress text to syncing while the sync request runs.
                    navigation.SetProgressMessage(SharedResources.Resources.SharedResource.TextAppInfoSyncing);
                    ServerSyncRequest request = new ServerSyncRequest
                    {
                        Token = await AppStorage.LoadToken()
                    };
                    await core.ProcessRequest<ServerSyncRequest, DalviDex.AssistedLiving.Response.ServerSyncResponse>(request);
                }
                else
                {
                    Logger.Info(DEBUG_TAG, "User didnt want to sync cache", nameof(AskUserToSyncCache));
                }
                return agreedToSync;
            }
            // Specific catch of exception.
            catch (SharedCoreException sme) when (sme.GetEnumErrorCode() == SharedCoreErrorCode.NotAuthorized)
            {
                syncException = sme;
                Logger.Error(DEBUG_TAG, $"Not authorized to update cache. Aborting login.", sme, nameof(AskUserToSyncCache));
                // Rethrown so the login request that raised this warning sees the error; the
                // finally block still records analytics first.
                throw;
            }
            catch (Exception ex)
            {
                // Other sync failures are swallowed, and the login is told the user did not sync.
                syncException = ex;
                return false;
            }
            finally
            {
                {
                    // Hours since the last data sync and the last access sync, truncated toward
                    // zero; 50.9 hours is reported as 50.
                    TimeSpan timeDifBasic = TimeManager.GetTimeLocal() - core.Settings.GetCoreSetting<DateTime>(AssistedLivingSettingTypes.DataSyncedTime).ToLocalTime();
                    TimeSpan timeDifAccess = TimeManager.GetTimeLocal() - core.Settings.GetCoreSetting<DateTime>(DigitalKeySettingTypes.AccessesSyncedTime).ToLocalTime();
                    // SyncFailedMessage holds the exception message, or an empty string, only when
                    // the user agreed to sync; otherwise it is N/A.
                    core.Analytics.TrackEvent("User asked to sync cache due to age (>48 hours) during login.",
                        new Dictionary<string, string>()
                        {
                                {"TimeSinceBasicDataSync", ((int)timeDifBasic.TotalHours).ToString() },
                                {"TimeSinceAccessSync", ((int)timeDifAccess.TotalHours).ToString() },
                                {"AgreedToSync", agreedToSync.ToString() },
                                {"SyncFailedMessage", agreedToSync ? syncException?.Message ?? String.Empty : "N/A" }
                        }
                    );
                }
            }
        }
        #endregion
    }
}
