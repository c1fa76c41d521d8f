/*
 * Shows and edits a resource activity. A scrollable grid holds the time section, a tasks header
 * and the repeater of resource tasks sorted by sort order, and a Close and a Save Changes button
 * sit below it. While the page is built, the time section reads the view model's edit permission,
 * planned time text and pre-planned flag once, but the start and end pickers stay bound to the
 * view model's times. Taps on pickers, tasks and the two buttons are passed to view model
 * commands, and the toolbar icon runs the cancel command. The save button is visible only while
 * the view model reports unsaved changes.
 */
using SharedCore.Logging;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedUI.Controls.Buttons;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using QuabeLio.CustomControls;
using QuabeLio.CustomControls.Layouts;
using QuabeLio.CustomControls.Repeaters.ResourceTasks;
using QuabeLio.Viewmodels.TimeAndAttendance;
using static SharedUI.SharedControls;
using Styles = SharedResources.Styles;

namespace QuabeLio.Pages.TimeAndAttendance
{
    internal class EditResourceActivityPage : AbstractRenritoPage
    {
        private const string DEBUG_TAG = nameof(EditResourceActivityPage);

        private readonly EditResourceActivityViewModel viewModel;

        public EditResourceActivityPage(INavigationService navigation, EditResourceActivityViewModel viewModel) : base(navigation, viewModel, enableNavigationBar: true)
        {
            this.viewModel = viewModel;

            this.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.EditResourceActivityPage.Page);

            PageTitle = SharedResource.TextResourceActivityPageTitle;
            BackgroundColor = Styles.SharedStyles.BackgroundGrayColor;

            AddToolbarItems();

            var mainGrid = GetMainGrid();
            var mainContent = GetGrid();

            // Three auto-height rows, each taking only the height its content needs: row 0 holds
            // the time section, row 1 the task header and row 2 the task repeater.
            mainContent.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition
                {
                    Height = new GridLength(0, GridUnitType.Auto)
                },
                new RowDefinition
                {
                    Height = new GridLength(0, GridUnitType.Auto)
                },
                new RowDefinition
                {
                    Height = new GridLength(0, GridUnitType.Auto)
                }
            };

            mainContent.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition
                {
                    // A single star column takes the full width whatever its weight, so 100 here
                    // has the same effect as 1.
                    Width = new GridLength(100, GridUnitType.Star)
                }
            };

            mainContent.Children.Add(GetTimeLayout(), 0, 0);
            mainContent.Children.Add(GetHeaderLabel(SharedResource.TextResourceTasks), 0, 1);

            var resourceTaskRepeater = new ResourceTaskRepeater<ResourceTaskSelectorCell>()
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            resourceTaskRepeater.ItemSelected += ResourceTaskRepeater_ItemSelected;

            // OrderBy gives a deferred LINQ sequence sorted ascending by Item.SortOrder. Because
            // the sort is stable, items with equal sort orders keep their order from
            // ResourceTaskItems.
            resourceTaskRepeater.ItemsSource = viewModel.ResourceTaskItems.OrderBy(o => o.Item.SortOrder);

            mainContent.Children.Add(resourceTaskRepeater, 0, 2);

            var scrollView = new ScrollView()
            {
                Content = mainContent
            };

            // The scroll view goes in row 0 of the main grid and the button bar in row 1, so the
            // buttons are not part of the scrolling content.
            mainGrid.Children.Add(scrollView, 0, 0);
            mainGrid.Children.Add(GetDoneEditButton(), 0, 1);
            
            
            Content = mainGrid;
            // Assigned after all bindings are created. The picker time bindings and the save
            // button visibility binding resolve against this view model.
            BindingContext = viewModel;
        }

        private void AddToolbarItems()
        {
            // The toolbar icon runs CancelResourceActivityCommand, and ToolbarItemOrder.Primary
            // places it in the primary toolbar area.
            var barButtonItem = new ToolbarItem()
            {
                IconImageSource = LoadIconAsSource("\uE94B", Styles.SharedStyles.NavigationBarContentColor, iconSize: 24),
                Command = viewModel.CancelResourceActivityCommand,
                Text = SharedResources.AutomationIds.AutomationIds.HomeCare.TimeAndAttendance.EditResourceActivityPage.RemoveResourceActivityIcon,
                Order = ToolbarItemOrder.Primary
            };

            barButtonItem.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.TimeAndAttendance.EditResourceActivityPage.RemoveResourceActivityIcon);

            ToolbarItems.Add(barButtonItem);
        }



        /// <summary>
        /// Nothing is loaded here, because all content comes from the view model passed to the
        /// constructor. Initialization only logs.
        /// </summary>
        public override Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing");

            return Task.CompletedTask;
        }

        private StackLayout GetTimeLayout()
        {
            var timeLayout = GetStackLayout();
            // Read once while the page is built, so enabling or disabling the section and its
            // pickers does not follow later changes to AllowEditStartAndEndTime.
            timeLayout.IsEnabled = viewModel.AllowEditStartAndEndTime;

            var timeHeaderLayout = GetStackLayout();
            timeHeaderLayout.BackgroundColor = Styles.SharedStyles.BackgroundGrayColor;
            timeHeaderLayout.Orientation = StackOrientation.Horizontal;
            timeHeaderLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            timeHeaderLayout.VerticalOptions = LayoutOptions.Center;

            timeHeaderLayout.Children.Add(GetHeaderLabel(SharedResource.TextTime));

            var plannedTimeIconLabelLayout = new IconAndTwoLabelsLayout(LoadIconAsSource("\uE917", iconSize: 24));
            plannedTimeIconLabelLayout.LeftLabel.Text = SharedResource.TextPlannedTime;
            // PlannedTimeText and IsPrePlanned are also copied once, unlike the bound start and
            // end times below. The planned row is hidden for activities that are not pre-planned.
            plannedTimeIconLabelLayout.RightLabel.Text = viewModel.PlannedTimeText;

            plannedTimeIconLabelLayout.IsVisible = viewModel.IsPrePlanned;

            var iconLabelTimePickersLayout = new IconLabelAndTimePickersLayout(LoadIconAsSource("\uE917", iconSize: 24));

            // No binding mode is given, so the property's default mode applies. A tap on either
            // picker runs the view model's EditTimeCommand through
            // PerformedCellTimePicker_Clicked.
            iconLabelTimePickersLayout.StartTimePicker.SetBinding(CustomControls.RenritoTimeDateLabel.DateTimeProperty, nameof(viewModel.StartTime));
            iconLabelTimePickersLayout.StartTimePicker.IsEnabled = viewModel.AllowEditStartAndEndTime;
            iconLabelTimePickersLayout.StartTimePicker.Clicked += PerformedCellTimePicker_Clicked;
            iconLabelTimePickersLayout.StartTimePicker.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.EditResourceActivityPage.PerformedActivityStartTimePicker);


            iconLabelTimePickersLayout.EndTimePicker.SetBinding(CustomControls.RenritoTimeDateLabel.DateTimeProperty, nameof(viewModel.EndTime));
            iconLabelTimePickersLayout.EndTimePicker.IsEnabled = viewModel.AllowEditStartAndEndTime;
            iconLabelTimePickersLayout.EndTimePicker.Clicked += PerformedCellTimePicker_Clicked;
            iconLabelTimePickersLayout.EndTimePicker.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.EditResourceActivityPage.PerformedActivityEndTimePicker);

            iconLabelTimePickersLayout.MainLabel.Text = SharedResource.TextActualTime;

            timeLayout.Children.Add(timeHeaderLayout);
            timeLayout.Children.Add(plannedTimeIconLabelLayout);
            timeLayout.Children.Add(iconLabelTimePickersLayout);

            return timeLayout;
        }

        private StackLayout GetDoneEditButton()
        {
            var stackLayout = GetStackLayout();
            stackLayout.Orientation = StackOrientation.Horizontal;
            stackLayout.BackgroundColor = Color.Transparent;

            // Starts hidden and is then bound to HasUnsavedChanges, so it appears only once the
            // view model reports something to save.
            var doneEditButton = new RenritoButton()
            {
                Text = SharedResource.ButtonSaveChanges,
                TextColor = Styles.SharedStyles.PrimaryTextColorLight,
                BackgroundColor = Styles.SharedStyles.PayDayGreen,
                Margin = Styles.SharedStyles.GetThickness08(true, true, true, true),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };

            doneEditButton.SetBinding(IsVisibleProperty, nameof(viewModel.HasUnsavedChanges));
            doneEditButton.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.EditResourceActivityPage.EditButton);
            doneEditButton.Clicked += DoneEditButton_Clicked;

            var closeButton = new RenritoButton()
            {
                Text = SharedResource.ButtonClose,
                Margin = Styles.SharedStyles.GetThickness08(true, true, true, true),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            closeButton.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.EditResourceActivityPage.CloseButton);

            closeButton.Clicked += CloseButton_Clicked;

            // Close is added first, so it sits before Save Changes in the horizontal row.
            stackLayout.Children.Add(closeButton);
            stackLayout.Children.Add(doneEditButton);

            return stackLayout;
        }

        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            // The command's task is started and not awaited, so the click handler returns while
            // the command runs.
            viewModel.AbortEditCommand.ExecuteAsync();
        }

        private void DoneEditButton_Clicked(object sender, EventArgs e)
        {
            viewModel.SaveEditCommand.ExecuteAsync();
        }

        /// <summary>
        /// Shared by both pickers. The sender and data are ignored, so start and end taps run the
        /// same EditTimeCommand.
        /// </summary>
        private void PerformedCellTimePicker_Clicked(object sender, object data)
        {
            viewModel.EditTimeCommand.ExecuteAsync();
        }

        private void ResourceTaskRepeater_ItemSelected(object sender, ItemTappedEventArgs e)
        {
            // Only items that are a ResourceTaskItem are passed on. A tap on anything else,
            // including a null item, is ignored.
            if (e.Item is ResourceTaskItem resourceTaskItem)
            {
                viewModel.SelectResourceActivityCommand.Execute(resourceTaskItem);
            }
        }
    }
}
