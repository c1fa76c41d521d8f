/*
 * Adds timesheet access to HomeCareViewModel for personal-assistance screens.
 * OpenTimesheetsCommand runs OpenTimesheets and is enabled only while IsBusy is false, and
 * OnIsBusyChanged re-checks this after every busy change. OpenTimesheets loads and pushes the
 * timesheets page behind a progress indicator. HasTimesheetNotification and
 * ShowTimesheetsToolbarItem read current state from the core personal-assistance manager on each
 * access.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SharedUI.Navigation;
using SharedUI;
using SharedUI.ViewModels;
using Xamarin.Forms;
using DalviDex.AssistedLiving.Model;
using TellaRen;
using SharedCore.Request;
using VelriVex;
using SharedCore.Logging;
using QuabeLio.Pages.PersonalAssistance;
using SharedCore.Helpers;

namespace QuabeLio.Viewmodels.PersonalAssistance {
    public class PAViewModel : HomeCareViewModel {
        const string DEBUG_TAG = nameof(PAViewModel);

        public PAViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken = "") : base(navigation, core, coreToken) {
            // Command takes a synchronous action, so the returned task is handed to ForgetOrThrow;
            // CanOpenTimesheets blocks a second tap while loading.
            OpenTimesheetsCommand = new Command(() => OpenTimesheets().ForgetOrThrow(), CanOpenTimesheets);
        }

        public Command OpenTimesheetsCommand { get; }

        /// <summary>
        /// True when any of the pending, rejected or unsigned timesheet lists holds an entry. The
        /// lists are checked in that order and the check stops at the first non-empty one.
        /// </summary>
        public bool HasTimesheetNotification => core.PersonalAssistanceManager.TimesheetManager.PendingTimesheets.Any() ||
                           core.PersonalAssistanceManager.TimesheetManager.RejectedTimesheets.Any() ||
                           core.PersonalAssistanceManager.TimesheetManager.UnsignedTimesheets.Any();

        public bool ShowTimesheetsToolbarItem => core.PersonalAssistanceManager.Authorization.Permissions.IsPersonalAssistanceTimesheetsEnabled;

        protected override async Task OnIsBusyChanged() {
            await base.OnIsBusyChanged();
            OpenTimesheetsCommand.ChangeCanExecute();
        }

        async Task OpenTimesheets() {
            IsBusy = true;

            // The exception is held until finally, so the progress indicator is hidden and IsBusy
            // cleared before the error is logged and shown.
            Exception e = null;
            try {
                await navigation.ShowProgress(SharedResources.Resources.SharedResource.TextLoadingFromServer);
                var viewModel = new PATimesheetsMainViewModel(navigation, VelriVex.AbstractVelriVex.Core, await SharedUI.SharedAppUI.AppToken());
                await viewModel.Init();
                var timesheetsMainPage = new PATimesheetsMainPage(navigation, viewModel, true);
                await timesheetsMainPage.InitializePage();
                await navigation.PushAsync(timesheetsMainPage);
            } catch (Exception ex) {
                e = ex;
            } finally {
                await navigation.HideProgress();
                IsBusy = false;

                if (e != null) {
                    Logger.Error(DEBUG_TAG, $"Exception when loading {nameof(PATimesheetsMainPage)}. Exception: {e}", e);
                    await navigation.ShowErrorAlert(e);
                }
            }
        }

        bool CanOpenTimesheets() => !IsBusy;
    }
}
