/*
 * Backs a change-password form: three entry fields hold the current, new and repeated password,
 * and a command sends them with the session token as a change-password request. The command is
 * disabled while IsBusy is set, because OnIsBusyChanged re-evaluates its CanExecute. A progress
 * indicator covers the request. On an exception the error is logged and shown as an alert, and the
 * fields keep what was typed. Otherwise the fields are cleared, a status popup is shown and
 * awaited, and OnPasswordChanged is raised. MustChangePassword and KeyboardType are fixed in the
 * constructor from the core's authorization and info.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedResources.Resources;
using SharedUI.Navigation;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using DalviDex.AssistedLiving;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using TellaRen;
using TellaRen.Exceptions;
using SharedUI.Popup;
using SharedCore.Logging;

namespace QuabeLio.Viewmodels.Common
{
    public class ChangePasswordViewModel : HomeCareViewModel
    {
        /// <summary>
        /// Tag passed to every Logger.Error call in this class.
        /// </summary>
        private const string DEBUG_TAG = "ChangePasswordViewModel";

        private string currentPasswordEntryText = string.Empty;
        private string newPasswordEntryText = string.Empty;
        private string newPasswordRepeatEntryText = string.Empty;

        public Keyboard KeyboardType { get; private set; } = Keyboard.Plain;
        /// <summary>
        /// Set only in the constructor, when the core's authorization reports a required change,
        /// and never cleared here.
        /// </summary>
        public bool MustChangePassword { get; private set; }

        public string CurrentPasswordEntryText
        {
            get => currentPasswordEntryText;
            set => SetProperty(ref currentPasswordEntryText, value);
        }
        public string NewPasswordEntryText
        {
            get => newPasswordEntryText;
            set => SetProperty(ref newPasswordEntryText, value);
        }
        public string NewPasswordRepeatEntryText
        {
            get => newPasswordRepeatEntryText;
            set => SetProperty(ref newPasswordRepeatEntryText, value);
        }

        public Command ChangePasswordButtonClickedCommand { get; }

        public ChangePasswordViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken) : base(navigation, core, coreToken)
        {
            Title = SharedResource.ChangePassword;

            if (core.AssistedLivingManager.Authorization.MustChangePassword)
            {
                MustChangePassword = true;
            }

            // A null CoreInfo counts as non-numeric, so the keyboard stays Plain.
            if (core.CoreInfo?.IsPasswordNumeric ?? false)
            {
                KeyboardType = Keyboard.Numeric;
            }

            // CanExecute reads IsBusy, so the button stays disabled while busy; OnIsBusyChanged
            // makes the command re-query it.
            ChangePasswordButtonClickedCommand = new Command(() => ChangePasswordButtonClicked().ForgetOrThrow(), () => !IsBusy);
        }

        public override async Task Init()
        {
            await base.Init();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Drops all subscribers so none is called after disposal.
            OnPasswordChanged = null;
        }

        /// <summary>
        /// Raised only after a non-null response and after the success popup has finished.
        /// </summary>
        internal event AsyncEventHandlerHelper.SingleAsyncEventHandler OnPasswordChanged;

        protected override async Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();

            ChangePasswordButtonClickedCommand.ChangeCanExecute();
        }

        private async Task ChangePasswordButtonClicked()
        {
            await navigation.ShowProgress(SharedResource.ProgressTextChangingPassword);

            // The result and the error are captured outside the try so that progress is hidden
            // once, whatever the outcome, before either is acted on.
            ChangePasswordResponse response = null;
            Exception exception = null;
            try
            {
                ChangePasswordRequest request = new ChangePasswordRequest
                {
                    CurrentPassword = CurrentPasswordEntryText,
                    NewPassword = NewPasswordEntryText,
                    ConfirmedNewPassword = NewPasswordRepeatEntryText,
                    Token = coreToken
                };

                response = await core.ProcessRequest<ChangePasswordRequest, ChangePasswordResponse>(request);
            }
            catch (TellaRenException ex)
            {
                // Library exceptions get their own log message, but both catch blocks store the
                // exception the same way.
                Logger.Error(DEBUG_TAG, $"RenritoSharedCoreException during change password request. Exception: {ex}", ex);
                exception = ex;
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Exception during change password request. Exception: {ex}", ex);
                exception = ex;
            }

            // Hidden before any alert or popup so the indicator never stays over them.
            await navigation.HideProgress();

            if (exception != null)
            {
                await navigation.ShowErrorAlert(exception);
                return;
            }

            // Reset entry text
            CurrentPasswordEntryText = string.Empty;
            NewPasswordEntryText = string.Empty;
            NewPasswordRepeatEntryText = string.Empty;

            // A null response without an exception still clears the fields but shows no
            // confirmation and raises no event.
            if (response != null)
            {
                // The popup closes on its own, and the event fires only once it has done so.
                ShowStatusPopupPage showStatusPopupPage = new ShowStatusPopupPage(SharedResource.TextPasswordHasBeenChanged, autoCloseAfter: 1500);
                await navigation.PushPopupAndWaitForFinish(showStatusPopupPage);

                OnPasswordChanged?.Invoke();
            }
        }
    }
}
