/*
 * Shows a confirmation after a timesheet is signed: the timesheet's month and year, the client's
 * name and national id, who signed it and which organization received it, plus one button to go
 * back. The constructor looks up the timesheet by id and builds the layout, leaving the two client
 * labels empty. InitializePage later fetches the client, fills those labels and sends a request
 * reporting that the client's details were displayed. When the id matches no timesheet, the title
 * shows the unknown text and InitializePage stops before any lookup or request. The navigation-bar
 * back button is hidden, so the page is left through its own button, which pops it.
 */
using SharedCore.Logging;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls.Buttons;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.ViewModels;
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving;
using DalviDex.AssistedLiving.PersonalAssistance.Model;
using DalviDex.AssistedLiving.Request;
using VelriVex;
using QuabeLio.Viewmodels.PersonalAssistance;
using Xamarin.Forms;

namespace QuabeLio.Pages.PersonalAssistance
{
    public class PATimesheetSigningDone : AbstractRenritoPage
    {
        /// <summary>
        /// Page name sent in ClientInformationDisplayedRequest; it is kept apart from DEBUG_TAG,
        /// which only labels log entries, although both hold the same text.
        /// </summary>
        private const string PATH = "PATimesheetSigningDone";
        private const string DEBUG_TAG = "PATimesheetSigningDone";

        /// <summary>
        /// Created empty in the constructor and kept as fields so InitializePage can set their text
        /// once the client has loaded.
        /// </summary>
        private readonly Label clientNameLabel;
        private readonly Label clientNationalIdLabel;
        /// <summary>
        /// Looked up once in the constructor; the code treats null as no matching timesheet, and
        /// InitializePage checks for it before use.
        /// </summary>
        private readonly Timesheet detailedTimesheet;

        /// <summary>
        /// The base page is given enableBackButton false, which matches the hidden navigation-bar
        /// back button set below.
        /// </summary>
        public PATimesheetSigningDone(INavigationService navigation, PATimesheetSigningDoneViewModel viewModel, string timesheetObjectId) : base(navigation, viewModel, enableBackButton: false)
        {
            this.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.TimesheetSigningDonePage.Page);

            NavigationPage.SetBackButtonTitle(this, SharedResource.TextNavigationBack);
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, true);

            IconImageSource = SharedControls.LoadIconAsSource("\uE91D", SharedStyles.RenritoBlue);
            PageTitle = SharedResource.TextSigned;
            BackgroundColor = SharedStyles.BackgroundGrayColor;

            // Synchronous lookup during construction, so the title can be built before the page is
            // shown.
            detailedTimesheet = AbstractVelriVex.Core.PersonalAssistanceManager.TimesheetManager.GetTimesheetById(timesheetObjectId);

            Grid mainGrid = SharedControls.GetGrid();
            mainGrid.BackgroundColor = SharedStyles.BackgroundColor;
            mainGrid.Padding = SharedStyles.GetThickness16(true, true, true, true);
            mainGrid.RowSpacing = 8;
            mainGrid.RowDefinitions.Clear();
            // Nine Auto rows, in order: title, client name, national id, line, signed-by caption,
            // signer, line, received-by caption, organization.
            mainGrid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
            };
            mainGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) }
            };

            string dateStringTitle = SharedResource.TextUnknown;
            if (detailedTimesheet != null)
            {
                // Day 1 of the timesheet's month gives a DateTime to format; DateTime throws if
                // Year or Month is outside its valid range, which would stop the page from being
                // built.
                DateTime periodStart = new DateTime(detailedTimesheet?.Year ?? 0, detailedTimesheet?.Month ?? 0, 1);
                string datePeriod = periodStart.ToString("MMMM");
                // The month name comes from the current culture and may be lowercase, so its first
                // character is upper-cased and joined with the rest: a name such as "march"
                // becomes "March", followed by a space and the four-digit year.
                dateStringTitle = $"{char.ToUpper(datePeriod[0])}{datePeriod[1..]} {periodStart.ToString("yyyy")}";
            }
            mainGrid.AddChild(SharedControls.GetLabelCenter(dateStringTitle, NamedSize.Medium, 0), 0, 0);

            // Empty until InitializePage sets the client's full name or the unknown-client text.
            clientNameLabel = SharedControls.GetLabelCenter("", NamedSize.Medium, 0, null, null, FontAttributes.Bold);
            mainGrid.AddChild(clientNameLabel, 1, 0);

            // Empty until InitializePage sets the client's national id; it stays empty when no
            // client is found.
            clientNationalIdLabel = SharedControls.GetLabelCenter("", NamedSize.Small, 0, SharedStyles.PrimaryTextColor, null, FontAttributes.None);
            mainGrid.AddChild(clientNationalIdLabel, 2, 0);

            mainGrid.AddChild(SharedControls.GetLineHorizontal(SharedStyles.PrimaryTextColor), 3, 0);
            mainGrid.AddChild(SharedControls.GetLabelCenter(SharedResource.TextSignedBy, NamedSize.Medium, 0, SharedStyles.PrimaryTextColor), 4, 0);
            // The signer is the logged-in resource from core info; if core info or that value is
            // null, the missing-info text is shown instead.
            mainGrid.AddChild(SharedControls.GetLabelCenter(AbstractVelriVex.Core.CoreInfo?.LoggedinResource ?? SharedResource.TextInfoMissing, NamedSize.Medium, 0), 5, 0);
            mainGrid.AddChild(SharedControls.GetLineHorizontal(SharedStyles.PrimaryTextColor), 6, 0);
            mainGrid.AddChild(SharedControls.GetLabelCenter(SharedResource.TextReceivedBy, NamedSize.Medium, 0, SharedStyles.PrimaryTextColor), 7, 0);
            // Same fallback for the receiving organization.
            mainGrid.AddChild(SharedControls.GetLabelCenter(AbstractVelriVex.Core.CoreInfo?.Organization ?? SharedResource.TextInfoMissing, NamedSize.Medium, 0), 8, 0);

            // The scrolling details go in row 0 and the back button in row 1 of the shared main
            // grid, which keeps the button outside the scroll view.
            Grid mainGridWithBack = SharedControls.GetMainGrid();
            mainGridWithBack.AddChild(new ScrollView { Content = mainGrid }, 0, 0);
            mainGridWithBack.AddChild(GetBackButton(), 1, 0);

            Content = mainGridWithBack;
        }

        /// <summary>
        /// Builds a horizontal stack 64 units high holding one button that fills it; clicking the
        /// button runs BackButton_Clicked.
        /// </summary>
        private View GetBackButton()
        {
            var becomeMobileStackLayout = SharedControls.GetStackLayout();
            becomeMobileStackLayout.HeightRequest = 64;
            becomeMobileStackLayout.Orientation = StackOrientation.Horizontal;
            var button = new RenritoButton()
            {
                Text = SharedResource.TextBackToOverview.ToUpper(),
                TextColor = SharedStyles.PrimaryTextColorLight,
                BackgroundColor = SharedStyles.PayDayGreen,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            button.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.TimesheetSigningDonePage.BackButton);
            button.Clicked += BackButton_Clicked;
            becomeMobileStackLayout.Children.Add(button);
            return becomeMobileStackLayout;
        }

        /// <summary>
        /// async void because it handles the Clicked event; it awaits PopPage to remove this page,
        /// the only way out since the bar's back button is hidden.
        /// </summary>
        private async void BackButton_Clicked(object sender, System.EventArgs e)
        {
            await navigation.PopPage(this);
        }

        public override async Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing");

            // Without a timesheet there is no client to look up, so the labels stay empty and no
            // request is sent.
            if (detailedTimesheet == null) return;

            // The client is resolved through the timesheet using the assisted-living model,
            // authorization and settings; a null result is handled in the lines below.
            var client = await detailedTimesheet.GetClient(AbstractVelriVex.Core.AssistedLivingManager.Model, AbstractVelriVex.Core.AssistedLivingManager.Authorization, AbstractVelriVex.Core.Settings);
            clientNameLabel.Text = client != null ? client.Fullname : SharedResource.TextUnknownClient;
            clientNationalIdLabel.Text = client != null ? client.NationalIdNumber : string.Empty;
            // Only a found client is reported; the request carries its ObjectId, the app token and
            // PATH as the page name.
            if (client != null)
            {
                ClientInformationDisplayedRequest request = new()
                {
                    ClientId = client.ObjectId,
                    Token = await SharedAppUI.AppToken(),
                    Page = PATH
                };
                // The response is discarded, but awaiting it means any exception from
                // ProcessRequest surfaces from InitializePage.
                _ = await AbstractVelriVex.Core.ProcessRequest<ClientInformationDisplayedRequest, DalviDex.AssistedLiving.Response.ClientInformationDisplayedResponse>(request);

            }
        }
    }
}
