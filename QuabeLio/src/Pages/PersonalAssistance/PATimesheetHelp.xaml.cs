/*
 * Builds a fixed help screen for timesheets: five framed cards stacked in a one-column grid inside
 * a scroll view. Each card holds a medium header label over a small body label, both taken from
 * shared resources. All layout happens in the constructor, which also sets the automation id, the
 * navigation bar with its back button, the icon, the title and the background, so nothing on the
 * page changes after it is built. InitializePage only logs, since there is no data to load.
 */
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using System.Threading.Tasks;
using QuabeLio.Viewmodels.PersonalAssistance;
using Xamarin.Forms;
using System;
using SharedResources.AutomationIds;
using SharedCore.Logging;

namespace QuabeLio.Pages.PersonalAssistance
{
    /// <summary>
    /// Page built entirely from resource strings; the view model is only passed on to the base
    /// page.
    /// </summary>
    public class PATimesheetHelp : AbstractRenritoPage
    {
        /// <summary>
        /// Tag passed to Logger.Info so this page's entries can be told apart in the log.
        /// </summary>
        private const string DEBUG_TAG = "PATimesheetHelp";

        public PATimesheetHelp(INavigationService navigation, PATimesheetHelpViewModel viewModel) : base(navigation, viewModel)
        {
            this.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.TimesheetHelpPage.Page);

            // The navigation-bar back button stays visible with the shared back text, since the
            // page offers no button of its own to leave it.
            NavigationPage.SetBackButtonTitle(this, SharedResource.TextNavigationBack);
            NavigationPage.SetHasBackButton(this, true);
            NavigationPage.SetHasNavigationBar(this, true);

            IconImageSource = SharedControls.LoadIconAsSource("\uE91D", SharedStyles.RenritoBlue);
            PageTitle = SharedResource.TextHelp;
            BackgroundColor = SharedStyles.BackgroundGrayColor;

            Grid mainGrid = SharedControls.GetGrid();
            mainGrid.Margin = SharedStyles.GetThickness16(true, true, true, true);
            mainGrid.BackgroundColor = SharedStyles.BackgroundGrayColor;
            mainGrid.RowSpacing = 16;
            // Five Auto rows, one per card, so each row is as tall as its card's text needs and
            // long help text makes the grid grow instead of being clipped; RowSpacing puts 16
            // units between cards.
            mainGrid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
            };
            // With a single star column the weight 100 has no effect; the column simply takes the
            // full width.
            mainGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) }
            };

            // Every card follows the same steps: a stack padded 16 on each side, a header label, a
            // body label, then a frame added to the next row (0 to 4); keep the row index in step
            // with the row definitions above when adding or removing a card.
            var stackLayout01 = SharedControls.GetStackLayout();
            stackLayout01.VerticalOptions = LayoutOptions.StartAndExpand;
            stackLayout01.Padding = SharedStyles.GetThickness16(true, true, true, true);
            stackLayout01.Children.Add(SharedControls.GetLabel(SharedResource.TextTimesheetHelpHeader01, NamedSize.Medium));
            // string.Format replaces any {0} placeholder in the body resource with
            // Environment.NewLine, so the resource text can carry the platform's line breaks.
            stackLayout01.Children.Add(SharedControls.GetLabel(string.Format(SharedResource.TextTimesheetHelpBody01, Environment.NewLine), NamedSize.Small));
            mainGrid.AddChild(SharedControls.GetFrame(stackLayout01), 0);

            var stackLayout02 = SharedControls.GetStackLayout();
            stackLayout02.VerticalOptions = LayoutOptions.StartAndExpand;
            stackLayout02.Padding = SharedStyles.GetThickness16(true, true, true, true);
            stackLayout02.Children.Add(SharedControls.GetLabel(SharedResource.TextTimesheetHelpHeader02, NamedSize.Medium));
            stackLayout02.Children.Add(SharedControls.GetLabel(string.Format(SharedResource.TextTimesheetHelpBody02, Environment.NewLine), NamedSize.Small));
            mainGrid.AddChild(SharedControls.GetFrame(stackLayout02), 1, 0);

            var stackLayout03 = SharedControls.GetStackLayout();
            stackLayout03.VerticalOptions = LayoutOptions.StartAndExpand;
            stackLayout03.Padding = SharedStyles.GetThickness16(true, true, true, true);
            stackLayout03.Children.Add(SharedControls.GetLabel(SharedResource.TextTimesheetHelpHeader03, NamedSize.Medium));
            stackLayout03.Children.Add(SharedControls.GetLabel(string.Format(SharedResource.TextTimesheetHelpBody03, Environment.NewLine), NamedSize.Small));
            mainGrid.AddChild(SharedControls.GetFrame(stackLayout03), 2, 0);

            var stackLayout04 = SharedControls.GetStackLayout();
            stackLayout04.VerticalOptions = LayoutOptions.StartAndExpand;
            stackLayout04.Padding = SharedStyles.GetThickness16(true, true, true, true);
            stackLayout04.Children.Add(SharedControls.GetLabel(SharedResource.TextTimesheetHelpHeader04, NamedSize.Medium));
            stackLayout04.Children.Add(SharedControls.GetLabel(string.Format(SharedResource.TextTimesheetHelpBody04, Environment.NewLine), NamedSize.Small));
            mainGrid.AddChild(SharedControls.GetFrame(stackLayout04), 3, 0);

            var stackLayout05 = SharedControls.GetStackLayout();
            stackLayout05.VerticalOptions = LayoutOptions.StartAndExpand;
            stackLayout05.Padding = SharedStyles.GetThickness16(true, true, true, true);
            stackLayout05.Children.Add(SharedControls.GetLabel(SharedResource.TextTimesheetHelpHeader05, NamedSize.Medium));
            stackLayout05.Children.Add(SharedControls.GetLabel(string.Format(SharedResource.TextTimesheetHelpBody05, Environment.NewLine), NamedSize.Small));
            mainGrid.AddChild(SharedControls.GetFrame(stackLayout05), 4, 0);

            // The grid is wrapped in a ScrollView because five Auto rows of text can be taller
            // than the screen.
            Content = new ScrollView { Content = mainGrid };
        }

        /// <summary>
        /// Content is fixed at construction, so this only logs and returns an already completed
        /// task.
        /// </summary>
        public override Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing");
            return Task.CompletedTask;
        }
    }
}
