/*
 * Builds the page shown while a client activity is running. The constructor sets an automation id
 * and takes the title from the current workspace's active activity. It then puts a planned-time
 * line above the description, adds a client messages block and an end-activity button, and binds
 * everything to the view model. InitializePage reports that client information was displayed and
 * then loads the messages. CleanUpPage disposes the messages block.
 */
using System;
using SharedUI;
using Xamarin.Forms;
using SharedUI.Controls.Buttons;
using SharedResources.Styles;
using QuabeLio.Viewmodels.TimeAndAttendance;
using SharedResources.Resources;
using QuabeLio.Helpers;
using SharedUI.Controls.InformationSegments;
using SharedCore.Logging;
using System.Threading.Tasks;
using VelriVex;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using QuabeLio.CustomControls.Messages;
using QuabeLio.CustomControls.Layouts;
using SharedUI.Navigation;
using SharedUI.Popup;
using SharedResources.AutomationIds;
using SharedUI.Helpers;

namespace QuabeLio.Pages.TimeAndAttendance
{
    public class ActiveClientActivityPage : BaseClientActivityPage
    {
        private const string PATH = "ActiveClientActivityPage";
        private const string DEBUG_TAG = PATH;

        readonly ActiveClientActivityViewModel viewModel;
        readonly ClientMessageLayout messagesLayout;

        public ActiveClientActivityPage(INavigationService navigation, ActiveClientActivityViewModel viewModel) : base(navigation, viewModel, true)
        {
            this.viewModel = viewModel;

            // Pre-planned activities are identified by their planned id and all others by their
            // object id, so the page's automation id uses whichever id applies.
            var objectId = viewModel.ClientActivity.IsPrePlanned ? viewModel.ClientActivity.PlannedId : viewModel.ClientActivity.ObjectId;
            this.SetAutomationId(string.Format(AutomationIds.HomeCare.TimeAndAttendance.ActiveClientActivityPage.PageId, objectId));
            var activeClientActivity = VelriVex.AbstractVelriVex.Core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity;
            if (activeClientActivity != null)
            {
                // The start time is converted to local time and formatted as 24-hour HH:mm; for
                // example, 07:05 UTC in a UTC+2 zone gives "09:05". A missing start time gives an
                // empty string.
                var startTimeString = activeClientActivity.StartTime.HasValue ? activeClientActivity.StartTime.Value.ToLocalTime().ToString("HH:mm") : string.Empty;
                // The second placeholder is filled with an empty string, so the title ends in an
                // open range such as "Activity 09:05-".
                PageTitle = string.Format(SharedResources.Resources.SharedResource.TextActivity + " {0}-{1}", startTimeString, string.Empty);
            }
            else
            {
                // With no active activity, only an alert is shown; construction continues and the
                // page is still built with its default title.
                navigation.ShowAlert(SharedResource.TextAppInfoNoClientForActivity);
            }

            var plannedActivityTimeLayout = new LabelWithCalendarIconLayout()
            {
                Margin = new Thickness(16, 0, 16, 4),
                HorizontalOptions = LayoutOptions.Start
            };

            plannedActivityTimeLayout.Label.SetBinding(Label.TextProperty, "PlannedActivityTime");
            plannedActivityTimeLayout.SetBinding(IsVisibleProperty, "IsPlannedClientActivity");

            // Inserting at the index of descriptionLayout puts the planned time directly above the
            // description. descriptionLayout must already be a child of innerLayout, because
            // IndexOf returns -1 otherwise and Insert would throw.
            this.innerLayout.Children.Insert(this.innerLayout.Children.IndexOf(descriptionLayout), plannedActivityTimeLayout);

            messagesLayout = new ClientMessageLayout(navigation, VelriVex.AbstractVelriVex.Core, viewModel.Client)
            {
                Margin = new Thickness(16, 0, 16, 16),
            };
            // The block's visibility follows ShowClientMessages on the view model that is set as
            // BindingContext at the end of the constructor.
            messagesLayout.SetBinding(IsVisibleProperty, "ShowClientMessages");

            // Places the messages block in column 0, row 2 of the outer grid.
            outerLayout.Children.Add(messagesLayout, 0, 2);

            var layout = SharedControls.GetStackLayout();
            layout.BackgroundColor = SharedStyles.NavigationBarBackgroundColor;

            // The button's enabled state and action come from EndClientActivityCommand.
            var endActivityButton = new RenritoButton()
            {
                Text = SharedResource.ButtonEndActivity,
                TextColor = SharedStyles.PrimaryTextColorLight,
                BackgroundColor = SharedStyles.TomatoRed,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = SharedStyles.GetThickness08(true, true, true, true),
                Command = viewModel.EndClientActivityCommand,
            };
            endActivityButton.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.ActiveClientActivityPage.EndActivityButton);
            layout.Children.Add(endActivityButton);

            TopLayout.Children.Add(layout);
            // The string-path bindings above resolve only once this context is set.
            BindingContext = viewModel;
        }

        public override async Task InitializePage()
        {
            await base.InitializePage();

            // The display is reported and awaited before the messages load, and PATH identifies
            // this page in the request.
            await VelriVex.AbstractVelriVex.Core.ProcessRequest<ClientInformationDisplayedRequest, ClientInformationDisplayedResponse>(new ClientInformationDisplayedRequest()
            {
                Token = await SharedAppUI.AppToken(),
                ClientId = viewModel.Client.ObjectId,
                Page = PATH,
            });
            if (messagesLayout != null)
            {
                await messagesLayout.LoadClientMessages();
            }
            Logger.Debug(DEBUG_TAG, "InitializePage Completed");
        }

        public override void CleanUpPage()
        {
            base.CleanUpPage();
            // The messages layout is disposed after the base cleanup; the null-conditional call
            // skips it if it was never created.
            messagesLayout?.Dispose();
        }
    }
}
