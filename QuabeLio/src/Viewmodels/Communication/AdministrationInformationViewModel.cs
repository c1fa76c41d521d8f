/*
 * Shows the administration messages held by the core's communication manager and lets the user
 * refresh the list or open one message. Both actions run through Commands whose can-execute checks
 * read isRefreshing and IsBusy, so every change to those flags must be followed by
 * ChangeCanExecute, which the IsRefreshing setter and OnIsBusyChanged do. Init refreshes through
 * the manager directly, while the refresh command sends a RefreshAdministrationMessagesRequest
 * that carries RefreshDelay. Opening a message builds and initializes its view model and page,
 * pushes the page, then reports the message read if it was unread.
 */
using System;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedUI.Navigation;
using SharedUI.ViewModels;
using Xamarin.Forms;
using DalviDex.AssistedLiving.Communication;
using DalviDex.AssistedLiving.Communication.Model;
using DalviDex.AssistedLiving.Communication.Request;
using TellaRen;
using VelriVex.Viewmodels;
using QuabeLio.Pages.Communication;

namespace QuabeLio.Viewmodels.Communication
{
    public class AdministrationInformationViewModel : HomeCareViewModel
    {
        private const string DEBUG_TAG = "AdministrationInformationViewModel";

        #region Private members
        private bool isRefreshing;
        #endregion

        #region Life cycle
        public AdministrationInformationViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken) : base(navigation, core, coreToken)
        {
            // Command only takes a synchronous action, so each async method is started and handed
            // to ForgetOrThrow; refresh is blocked while a refresh or any other busy work runs,
            // opening only while busy.
            RefreshCommand = new Command(() => SharedCore.Helpers.TaskExtensions.ForgetOrThrow(RefreshAdministrationMessages()), () => !isRefreshing && !IsBusy);
            OpenAdministrationMessagePageCommand = new Command((parameter) => SharedCore.Helpers.TaskExtensions.ForgetOrThrow(OpenAdministrationMessagePage(parameter)), (parameter) => !IsBusy);

            // Assigned once here and never replaced; with no communication manager an empty
            // collection is bound instead of null.
            AdministrationMessages = core.CommunicationManager?.AdministrationMessages ?? new AdministrationMessageCollection();
        }
        #endregion

        #region Public members
        public Command RefreshCommand { get; }

        public Command OpenAdministrationMessagePageCommand { get; }

        public AdministrationMessageCollection AdministrationMessages { get; }

        /// <summary>
        /// Sent as MinTimeSinceLastRefreshRequest with each manual refresh; the default is 15
        /// seconds.
        /// </summary>
        public TimeSpan RefreshDelay { get; set; } = new TimeSpan(0, 0, 15);

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                SetProperty(ref isRefreshing, value);
                // Without this the refresh command would stay disabled after a refresh ends,
                // because its can-execute reads the isRefreshing field.
                RefreshCommand.ChangeCanExecute();
            }
        }
        #endregion

        #region Overrides
        public override async Task Init()
        {
            await base.Init();

            // With no communication manager, initialization skips the refresh and the list stays
            // as bound in the constructor.
            if (core.CommunicationManager != null)
                await core.CommunicationManager.RefreshAdministrationMessages();
        }

        protected async override Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();

            RefreshCommand.ChangeCanExecute();
            OpenAdministrationMessagePageCommand.ChangeCanExecute();
        }
        #endregion

        private async Task OpenAdministrationMessagePage(object parameter)
        {
            // Any parameter that is not an AdministrationMessage is ignored, and IsBusy is left
            // unchanged.
            if (parameter is AdministrationMessage message)
            {
                // Setting IsBusy disables both commands through OnIsBusyChanged, so a second tap
                // cannot open another page while this one is built.
                IsBusy = true;

                //ViewModel
                var viewModel = new AdministrationMessageViewModel(message, navigation, core, coreToken);
                await viewModel.Init();

                //Page
                var page = new AdministrationMessagePage(navigation, viewModel);
                await page.InitializePage();
                await navigation.PushAsync(page);

                //Request if necessary
                if (!message.IsReadByLoggedInResource)
                {
                    // Reached only after the page is pushed and only for a message not yet read by
                    // the logged-in resource.
                    var request = new ReportAdministrationMessageReadByRequest { MessageId = message.ObjectId, Token = coreToken };
                    await core.ProcessRequestAsBackgroundTask(request);
                }

                IsBusy = false;
            }
        }

        private async Task RefreshAdministrationMessages()
        {
            // Both flags are set before the await and cleared in finally, so the commands are
            // enabled again even when the request throws.
            IsRefreshing = true;
            IsBusy = true;

            try
            {
                var request = new RefreshAdministrationMessagesRequest { MinTimeSinceLastRefreshRequest = RefreshDelay, Token = coreToken };
                await core.ProcessRequest(request);
            }
            catch (SharedCoreException e)
            {
                Logger.Error(DEBUG_TAG, $"SharedCoreException when refreshing colleagues: {e.Message}", e);
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so a failed refresh only leaves the list as
                // it was.
                Logger.Error(DEBUG_TAG, $"Unhandled exception when refreshing administration messages: {e}", e);
            }
            finally
            {
                IsRefreshing = false;
                IsBusy = false;
            }
        }
    }
}
