/*
 * Shows a performed work shift as a picture above a scrollable list of its activities, bound to
 * the view model's activity items. All layout is built in the constructor, and InitializePage only
 * logs.
 */
using SharedCore.Logging;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Pages;
using System.Threading.Tasks;
using Xamarin.Forms;
using QuabeLio.Viewmodels.TimeAndAttendance;
using QuabeLio.CustomControls.Repeaters.Activities;
using SharedUI.Navigation;
using QuabeLio.Appearance;

namespace QuabeLio.Pages.TimeAndAttendance
{
    internal class ViewPerformedWorkshiftPage : AbstractRenritoPage
    {
        private const string DEBUG_TAG = "ViewPerformedWorkshiftPage";
        private readonly ViewPerformedWorkshiftViewModel viewModel;

        internal ViewPerformedWorkshiftPage(INavigationService navigation, ViewPerformedWorkshiftViewModel viewModel)
            : base(navigation, viewModel, true, true)
        {
            this.viewModel = viewModel;

            PageTitle = viewModel.Title;

            var grid = SharedControls.GetMainGrid();
            // The first row sizes itself to the image. The second row is the only star row, so it
            // takes all the remaining height.
            grid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(6, GridUnitType.Star) }
            };

            // A single star column spans the full width, whatever its weight.
            grid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width = new GridLength(100, GridUnitType.Star) }
            };

            var repeater = new ActivityRepeater
            {
                ItemsSource = viewModel.ActivityItems
            };

            // On iOS the image is stretched to fill the cell, which may distort it. Elsewhere it
            // is scaled to cover the cell, keeping its proportions and cropping what falls
            // outside.
            grid.Children.Add(new Image
            {
                Aspect = Device.RuntimePlatform == Device.iOS ? Aspect.Fill : Aspect.AspectFill,
                Source = SharedControls.LoadImageSource(DalviDexImages.PanoramaOneWorkshift)
            }, 0, 0);

            // The scroll bar is always shown, so the list reads as scrollable even when it fits on
            // screen.
            grid.Children.Add(new ScrollView
            {
                Content = repeater,
                VerticalScrollBarVisibility = ScrollBarVisibility.Always
            }, 0, 1);

            Content = grid;
            BindingContext = viewModel;
        }

        /// <summary>
        /// Adds no content here, because the repeater already got its items source in the
        /// constructor.
        /// </summary>
        public override Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing");

            return Task.CompletedTask;
        }
    }
}
