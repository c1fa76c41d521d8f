using System;
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedUI.Navigation;
using Xamarin.Forms;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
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
