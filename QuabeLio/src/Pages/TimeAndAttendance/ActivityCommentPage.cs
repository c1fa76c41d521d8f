/*
 * Lists an activity's comments. On each appearance it shows progress, asks the view model to
 * refresh the notes, rebuilds the list on the main thread, and then hides progress. Each comment
 * becomes an ActivityNoteViewLayout that runs OpenNoteCommand with that note as its parameter,
 * followed by a spacer. When there are no comments, a placeholder with an image and two labels is
 * shown instead. An add-comment toolbar item takes its visibility from the view model's AllowEdit.
 */
using System.Threading.Tasks;
using SharedCore.Device;
using SharedCore.Logging;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Helpers;
using SharedUI.Pages;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using VelriVex;
using QuabeLio.Appearance;
using QuabeLio.CustomControls.Layouts;
using QuabeLio.Viewmodels.TimeAndAttendance;
using Xamarin.Forms;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI.Navigation;

namespace QuabeLio.Pages.TimeAndAttendance
{

    internal class ActivityCommentPage : AbstractRenritoPage
    {
        const string DEBUG_TAG = nameof(ActivityCommentPage);
        readonly ActivityCommentViewModel viewModel;

        // Layouts
        readonly StackLayout topLayout;

        public ActivityCommentPage(INavigationService navigation, ActivityCommentViewModel viewModel) : base(navigation, viewModel, enableBackButton: true)
        {
            this.viewModel = viewModel;
            this.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.ActivityCommentPage.Page);

            // The title is read once, at construction.
            PageTitle = viewModel.Title;

            topLayout = SharedControls.GetStackLayout();
            topLayout.Padding = SharedStyles.GetThickness08(true, true, true, true);
            topLayout.BackgroundColor = SharedStyles.BackgroundGrayColor;

            var barItem = new BindableToolbarItem
            {
                IconImageSource = SharedControls.LoadIconAsSource("\uE941", SharedStyles.NavigationBarContentColor),
                Command = viewModel.AddCommentCommand,
                Order = ToolbarItemOrder.Primary,
                Text = AutomationIds.HomeCare.TimeAndAttendance.ActivityCommentPage.AddCommentButton
            };
            barItem.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.ActivityCommentPage.AddCommentButton);
            barItem.Parent = this;
            // Binds to AllowEdit; because BindingContext is set explicitly on the next line, the
            // binding resolves against viewModel.
            barItem.SetBinding(BindableToolbarItem.IsVisibleProperty, "AllowEdit");
            barItem.BindingContext = viewModel;
            // Page Content

            Content = new ScrollView { Content = topLayout };
            // Records an analytics event each time the page is constructed.
            VelriVex.AbstractVelriVex.Core.Analytics.TrackEvent("Notes Open", null);
            BindingContext = viewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The steps are awaited in order, so progress is hidden only after the refresh and the
            // rebuild have both finished.
            await navigation.ShowProgress(string.Empty, caller: nameof(OnAppearing));
            await viewModel.RefreshNotes();
            await ReloadUI();
            await navigation.HideProgress(caller: nameof(OnAppearing));
        }


        /// <summary>
        /// Builds a new placeholder view on each call: vertically centred, with an image inset 56
        /// units on each side and a bold prompt above an information label.
        /// </summary>
        View EmptyLayout()
        {
            var layout = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            layout.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.ActivityCommentPage.NoCommentsLayout);

            var imageView = SharedControls.LoadImage(DalviDexImages.NoNotes);

            imageView.Margin = new Thickness(56, 0, 56, 0);
            imageView.Aspect = Aspect.AspectFit;
            imageView.VerticalOptions = LayoutOptions.Center;


            var writeLabel = SharedControls.GetLabelCenter(SharedResource.TextWriteSomething, NamedSize.Large, 0, SharedStyles.BlueMonday, null, FontAttributes.Bold);

            var noticeLabel = SharedControls.GetLabelCenter(SharedResource.TextNotesInfo, NamedSize.Medium);

            noticeLabel.Margin = SharedStyles.GetThickness16(true, false, true, false);

            layout.Children.Add(imageView);
            layout.Children.Add(writeLabel);
            layout.Children.Add(noticeLabel);

            return layout;
        }




        Task ReloadUI()
        {
            // Runs the child changes on the main thread, whichever thread calls ReloadUI.
            return SharedEssentials.GetMainThread.InvokeOnMainThreadAsync(() =>
            {
                // Cleared first so that repeated appearances replace the list instead of appending
                // duplicates.
                topLayout.Children.Clear();

                if (viewModel.Comments.Count > 0)
                {
                    foreach (var activityNote in viewModel.Comments)
                    {
                        var stackLayout = new ActivityNoteViewLayout(activityNote, viewModel.CommentTypes)
                        {
                            Command = viewModel.OpenNoteCommand,
                            CommandParameter = activityNote
                        };
                        topLayout.Children.Add(stackLayout);
                        // A spacer follows every entry, including the last, so three comments
                        // produce six children.
                        topLayout.Children.Add(SharedControls.GetSpacer());
                    }
                }
                else
                {
                    // With no comments, the layout holds only the placeholder.
                    topLayout.Children.Add(EmptyLayout());

                }
            });
        }

        /// <summary>
        /// Only logs; loading the notes happens in OnAppearing.
        /// </summary>
        public override Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, $"Page is initializing", nameof(InitializePage));
            return Task.CompletedTask;
        }
    }
}
