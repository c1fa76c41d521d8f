/*
 * Shows a vertical, scrollable list of specified times for the view model given to the
 * constructor, with a header that appears only when the view model allows editing. The repeater's
 * check, hour and minute change events go straight to the view model's handlers, and its items
 * come from SpecifiedTimesItems.
 */
using SharedCore.Logging;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using System.Threading.Tasks;
using Xamarin.Forms;
using QuabeLio.CustomControls.Repeaters.SpecifiedTimes;
using QuabeLio.Viewmodels.TimeAndAttendance;
using static SharedUI.SharedControls;

namespace QuabeLio.Pages.TimeAndAttendance
{
    internal class SpecifiedTimesPage : AbstractRenritoPage
    {
        private const string DEBUG_TAG = nameof(SpecifiedTimesPage);

        public SpecifiedTimesPage(INavigationService navigation, SpecifiedTimesViewModel viewModel) : base(navigation, viewModel, enableNavigationBar: true)
        {
            this.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.SpecifiedTimePage.Page);

            PageTitle = SharedResource.TextSpecifiedTimesPageTitle;
            BackgroundColor = SharedStyles.BackgroundGrayColor;

            var layout = GetStackLayout();
            layout.Orientation = StackOrientation.Vertical;
            layout.VerticalOptions = LayoutOptions.Start;
            layout.BackgroundColor = SharedStyles.BackgroundGrayColor;

            var headerLabel = GetHeaderLabel(SharedResource.TextSelectSpecifiedTimes);
            // Bound to AllowEdit, so the prompt to select times is hidden when editing is not
            // allowed.
            headerLabel.SetBinding(IsVisibleProperty, nameof(viewModel.AllowEdit));
            layout.Children.Add(headerLabel);

            var repeater = new SpecifiedTimesRepeater()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // The handlers are attached before ItemsSource is set, so they are in place before any
            // items are shown.
            repeater.ItemChecked += viewModel.SpecifiedTimesRepeater_ItemChecked;
            repeater.HourChanged += viewModel.SpecifiedTimesRepeater_HourChanged;
            repeater.MinutesChanged += viewModel.SpecifiedTimesRepeater_MinutesChanged;

            repeater.ItemsSource = viewModel.SpecifiedTimesItems;

            layout.Children.Add(repeater);


            var scrollView = new ScrollView()
            {
                Content = layout
            };

            Content = scrollView;
            // The view model is kept only as the binding context, and the page stores no field of
            // its own for it.
            BindingContext = viewModel;
        }

        public override Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing");

            return Task.CompletedTask;
        }
    }
}
