using System;
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedUI.Controls.InformationSegments;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Popup;
using Xamarin.Forms;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using TellaRen;
using QuabeLio.Helpers;

namespace QuabeLio.Viewmodels.TimeAndAttendance
{
    /// <summary>
    /// View model for the client visit that is running now. Ending it goes through the same
    /// receipt flow as an NFC scan (ActivityOperationHelper with ActivityOperation.End).
    /// </summary>
    public class ActiveClientActivityViewModel : BaseClientActivityViewModel
    {
        private const string DEBUG_TAG = nameof(ActiveClientActivityViewModel);

        public ActiveClientActivityViewModel(PerformedClientActivity clientActivity, INavigationService navigation, RenritoPhoneCoreApi core, string coreToken)
            : base(clientActivity, navigation, core, coreToken)
        {
            // Disabled while busy, so a second tap cannot start a second end flow.
            EndClientActivityCommand = new Command(() => OnEndClientActivity().ForgetOrThrow(), () => !IsBusy);
        }

        public Command EndClientActivityCommand { get; }

        public bool ShowClientMessages => core.AssistedLivingManager.Authorization.Permissions.EnableClientMessages;

        protected override async Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();

            EndClientActivityCommand.ChangeCanExecute();
        }

        /// <summary>
        /// A running visit can also be declined or cancelled, besides the lock option.
        /// </summary>
        protected override void SetupPageOptions(ActionsheetPopupPage actionsheet)
        {
            base.SetupPageOptions(actionsheet);

            var declineOption = new ActionsheetSegment(SharedResource.TextDeclineVisit, OnDeclineClientActivity);
            declineOption.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.BaseClientActivityPage.DeclineVisitOption);
            actionsheet.AddSegment(declineOption);

            var cancelOption = new ActionsheetSegment(SharedResource.TextCancelVisit, OnCancelClientActivity);
            cancelOption.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.BaseClientActivityPage.CancelVisitOption);
            actionsheet.AddSegment(cancelOption);
        }

        /// <summary>
        /// The helper declines the visit and pops this page; it shows its own errors.
        /// </summary>
        private async Task OnDeclineClientActivity()
        {
            Logger.Info(DEBUG_TAG, "User selected decline client activity");
            await new ActivityOperationHelper(navigation, core, coreToken, Client, ActivityOperation.Decline).ProcessActivity();
        }

        /// <summary>
        /// The visit is marked deleted (a planned one goes back to planned) and the app returns to
        /// the root page.
        /// </summary>
        private async Task OnCancelClientActivity()
        {
            IsBusy = true;

            Logger.Info(DEBUG_TAG, "User selected cancel client activity");

            try
            {
                await core.ProcessRequest<CancelClientActivityRequest, CancelActivityResponse>(new CancelClientActivityRequest
                {
                    Token = coreToken,
                    ClientActivityId = ClientActivity.ObjectId
                });
                await navigation.PopToRootAsync();
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Exception when cancelling client activity. Exception: {e}", e);
                await navigation.ShowErrorAlert(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The helper asks for the receipt, sends the end request and pops to the root page on
        /// success; errors inside the flow are shown by the helper itself.
        /// </summary>
        private async Task OnEndClientActivity()
        {
            IsBusy = true;

            Logger.Info(DEBUG_TAG, "User selected end client activity");

            try
            {
                var operationHelper = new ActivityOperationHelper(navigation, core, coreToken, Client, ActivityOperation.End);
                await operationHelper.ProcessActivity();
            }
            catch (Exception e)
            {
                Logger.Error(DEBUG_TAG, $"Exception when ending client activity. Exception: {e}", e);
                await navigation.ShowErrorAlert(e);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
