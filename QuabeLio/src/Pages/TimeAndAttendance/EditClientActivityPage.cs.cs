/*
 * Builds the edit screen for a client activity on top of the shared client activity page. The
 * constructor adds a planned and actual time section above the description and a Done button to
 * the top area, then binds everything to the view model. The time pickers write the chosen start
 * and end back into the view model through two-way bindings. A tap on Done runs the view model's
 * end-edit command. On initialization the base initialization runs first, and then a displayed
 * request for the current client is sent through the request core.
 */
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedUI.Helpers;
using SharedUI.Navigation;
using System;
using Xamarin.Forms;
using DalviDex.AssistedLiving.Request;
using TellaRen;
using VelriVex;
using QuabeLio.CustomControls.Layouts;
using QuabeLio.Viewmodels.TimeAndAttendance;
using static SharedUI.SharedAppUI;
using static SharedUI.SharedControls;
using Styles = SharedResources.Styles;

namespace QuabeLio.Pages.TimeAndAttendance
{
    internal class EditClientActivityPage : BaseClientActivityPage
    {
        /// <summary>
        /// Sent as the Page value of the displayed request in InitializePage.
        /// </summary>
        private const string PATH = nameof(ActiveClientActivityPage);
        private const string DEBUG_TAG = nameof(EditClientActivityPage);

        private readonly EditClientActivityViewModel viewModel;

        public EditClientActivityPage(INavigationService navigation, EditClientActivityViewModel viewModel) : base(navigation, viewModel, false)
        {
            this.viewModel = viewModel;

            this.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.EditClientActivityPage.Page);

            PageTitle = SharedResource.TextEditActivity;

            // The time section is inserted at the current index of descriptionLayout, which moves
            // the description down one slot so the times show directly above it. descriptionLayout
            // must already be a child of innerLayout, because an index of -1 would make Insert
            // throw.
            innerLayout.Children.Insert(innerLayout.Children.IndexOf(descriptionLayout), GetTimeLayout());
            TopLayout.Children.Add(GetDoneEditButton());
            // Set last, so the bindings created above by path name are resolved against this view
            // model once it is assigned.
            BindingContext = viewModel;
        }

        public async override Task InitializePage()
        {
            Logger.Debug(DEBUG_TAG, "Initializing page");

            // Awaited first, so the displayed request is sent only after the base initialization
            // has finished. An exception there means the request is never sent. viewModel.Client
            // must be set by this point, because its ObjectId is read for the request.
            await base.InitializePage();

            //Send the displayed request.
            await AbstractVelriVex.Core.ProcessRequest<ClientInformationDisplayedRequest, DalviDex.AssistedLiving.Response.ClientInformationDisplayedResponse>(new ClientInformationDisplayedRequest()
            {
                Token = await AppToken(),
                ClientId = viewModel.Client.ObjectId,
                Page = PATH
            });
        }

        private StackLayout GetTimeLayout()
        {
            var timeLayout = new StackLayout();
            // Disables the whole section, not only the pickers, whenever the view model does not
            // allow editing the start and end of an ended activity.
            timeLayout.SetBinding(StackLayout.IsEnabledProperty, nameof(viewModel.AllowEditEndedClientActivityStartEndTime));

            var plannedTimeIconLabelLayout = new IconAndTwoLabelsLayout(LoadIconAsSource("\uE917", iconSize: 24))
            {
                BackgroundColor = SharedResources.Styles.SharedStyles.BackgroundGrayColor,
                Padding = new Thickness(16, 0, 16, 16)
            };

            plannedTimeIconLabelLayout.LeftLabel.Text = SharedResource.TextPlannedTime;
            plannedTimeIconLabelLayout.RightLabel.SetBinding(Label.TextProperty, nameof(viewModel.PlannedActivityTime));

            // The planned time row is shown only for planned activities, so unplanned ones see
            // just the actual time row.
            plannedTimeIconLabelLayout.SetBinding(IsVisibleProperty, nameof(viewModel.IsPlannedClientActivity));

            var iconLabelTimePickersLayout = new IconLabelAndTimePickersLayout(LoadIconAsSource("\uE917", iconSize: 24))
            {
                BackgroundColor = SharedResources.Styles.SharedStyles.BackgroundGrayColor,
                Padding = new Thickness(16, 0, 16, 16)
            };

            // The start and end pickers share one view model handler, so a tap on either picker
            // goes to the same view model method.
            iconLabelTimePickersLayout.StartTimePicker.Clicked += viewModel.PerformedCellTimePicker_Clicked;
            iconLabelTimePickersLayout.StartTimePicker.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.EditClientActivityPage.PerformedActivityStartTimePicker);

            iconLabelTimePickersLayout.EndTimePicker.Clicked += viewModel.PerformedCellTimePicker_Clicked;
            iconLabelTimePickersLayout.EndTimePicker.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.EditClientActivityPage.PerformedActivityEndTimePicker);

            iconLabelTimePickersLayout.MainLabel.Text = SharedResource.TextActualTime;

            iconLabelTimePickersLayout.StartTimePicker.SetBinding(StackLayout.IsEnabledProperty, nameof(viewModel.AllowEditEndedClientActivityStartEndTime));
            iconLabelTimePickersLayout.EndTimePicker.SetBinding(StackLayout.IsEnabledProperty, nameof(viewModel.AllowEditEndedClientActivityStartEndTime));
            // Two-way bindings carry a time chosen in a picker back into PerformedStartTime and
            // PerformedEndTime, and changes made in the view model show up in the pickers.
            iconLabelTimePickersLayout.StartTimePicker.SetBinding(CustomControls.RenritoTimeDateLabel.DateTimeProperty, nameof(viewModel.PerformedStartTime), BindingMode.TwoWay);
            iconLabelTimePickersLayout.EndTimePicker.SetBinding(CustomControls.RenritoTimeDateLabel.DateTimeProperty, nameof(viewModel.PerformedEndTime), BindingMode.TwoWay);

            timeLayout.Children.Add(plannedTimeIconLabelLayout);
            timeLayout.Children.Add(iconLabelTimePickersLayout);

            return timeLayout;
        }

        private StackLayout GetDoneEditButton()
        {
            var stackLayout = GetStackLayout();
            stackLayout.BackgroundColor = Styles.SharedStyles.NavigationBarBackgroundColor;

            // Tapping Done runs EndEditClientActivityCommand. As with any Xamarin.Forms button
            // given a command, the command's CanExecute also decides whether the button is
            // enabled.
            var doneEditButton = new SharedUI.Controls.Buttons.RenritoButton()
            {
                Text = SharedResource.ButtonDone,
                TextColor = Styles.SharedStyles.PrimaryTextColorLight,
                BackgroundColor = Styles.SharedStyles.PayDayGreen,
                Margin = Styles.SharedStyles.GetThickness08(true, true, true, true),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Command = viewModel.EndEditClientActivityCommand
            };

            doneEditButton.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.EditClientActivityPage.DoneEditActivityButton);

            stackLayout.Children.Add(doneEditButton);

            return stackLayout;
        }
    }
}
