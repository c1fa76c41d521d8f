/*
 * Shows a non-dismissable popup card for the help-a-friend flow, made of a title, a description, a
 * success icon, a status line and a cancel button, with every value except the title bound to the
 * given view model. The view model becomes the binding context once the layout is built. When the
 * appearing animation finishes, the page starts the view model's help command. Cleaning up the
 * page disposes that view model.
 */
using Xamarin.Forms;

namespace VelriVex.Pages
{
    public class HelpMyFriendPage : SharedUI.Pages.AbstractPopupPage
    {
        private const string DEBUG_TAG = "HelpMyFriendPage";

        private readonly VelriVex.ViewModels.HelpAFriendViewModel viewModel;

        public HelpMyFriendPage(VelriVex.ViewModels.HelpAFriendViewModel helpAFriendViewModel) : base(SharedResources.AutomationIds.AutomationIds.DalviDexShared.HelpMyFriendPage.Page)
        {
            this.viewModel = helpAFriendViewModel;
            this.Animation = new SharedUI.Popup.UserAnimation();
            // Tapping the dimmed area outside the card leaves the popup open.
            this.CloseWhenBackgroundIsClicked = false;

            Xamarin.Forms.Grid grid = SharedUI.SharedControls.GetMainGrid();
            grid.Margin = SharedResources.Styles.SharedStyles.GetThickness16();
            grid.HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
            grid.VerticalOptions = Xamarin.Forms.LayoutOptions.Center;
            grid.BackgroundColor = Xamarin.Forms.Color.Transparent;

            // Five Auto rows, one for each child in the order title, description, icon, status and
            // cancel button, so each row takes the height of its content.
            grid.RowDefinitions = new Xamarin.Forms.RowDefinitionCollection
            {
                new Xamarin.Forms.RowDefinition
                {
                    Height = new Xamarin.Forms.GridLength(0, Xamarin.Forms.GridUnitType.Auto),
                },
                new Xamarin.Forms.RowDefinition
                {
                    Height = new Xamarin.Forms.GridLength(0, Xamarin.Forms.GridUnitType.Auto)
                },
                new Xamarin.Forms.RowDefinition
                {
                    Height = new Xamarin.Forms.GridLength(0, Xamarin.Forms.GridUnitType.Auto)
                },
                new Xamarin.Forms.RowDefinition
                {
                    Height = new Xamarin.Forms.GridLength(0, Xamarin.Forms.GridUnitType.Auto)
                },
                new Xamarin.Forms.RowDefinition
                {
                    Height = new Xamarin.Forms.GridLength(0, Xamarin.Forms.GridUnitType.Auto)
                }
            };

            grid.ColumnDefinitions = new Xamarin.Forms.ColumnDefinitionCollection
            {
                new Xamarin.Forms.ColumnDefinition
                {
                    // With only one column the star weight just makes it fill the grid's width;
                    // the value 100 has no other effect.
                    Width = new Xamarin.Forms.GridLength(100, Xamarin.Forms.GridUnitType.Star)
                }
            };

            Xamarin.Forms.Label title = SharedUI.SharedControls.GetLabelCenter(SharedResources.Resources.SharedResource.TextHelpAFriend, fontSize: Xamarin.Forms.NamedSize.Large);
            grid.Children.Add(title, 0, 0);

            Xamarin.Forms.Label description = SharedUI.SharedControls.GetLabel(SharedResources.Resources.SharedResource.TextHelpFriendAssistantHelpLine1, fontSize: Xamarin.Forms.NamedSize.Medium);
            description.Margin = SharedResources.Styles.SharedStyles.GetThickness08();
            // The bindings use the view model's property names as paths and resolve once
            // BindingContext is assigned at the end of the constructor; until then the label shows
            // the resource text given to GetLabel.
            description.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(this.viewModel.DescriptionText));
            description.SetBinding(Xamarin.Forms.Label.IsVisibleProperty, nameof(this.viewModel.ShowDescription));

            Xamarin.Forms.Label status = SharedUI.SharedControls.GetLabel(string.Empty, fontSize: Xamarin.Forms.NamedSize.Small);
            status.Margin = new Xamarin.Forms.Thickness(4);
            status.HorizontalOptions = Xamarin.Forms.LayoutOptions.Center;
            status.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(this.viewModel.StatusText));

            SharedUI.Controls.Buttons.NegativeRenritoButton button = new SharedUI.Controls.Buttons.NegativeRenritoButton
            {
                Text = SharedResources.Resources.SharedResource.ButtonCancel,
                Command = this.viewModel.CancelCommand,
            };
            // Label.IsVisibleProperty is the IsVisible property inherited from VisualElement, so
            // the same binding also works on the button and the cached image.
            button.SetBinding(Xamarin.Forms.Label.IsVisibleProperty, nameof(this.viewModel.ShowCancel));

            FFImageLoading.Forms.CachedImage icon = SharedUI.SharedControls.LoadImage(SharedResources.Images.SharedImages.SuccessIcon, 48, 48);
            icon.SetBinding(Xamarin.Forms.Label.IsVisibleProperty, nameof(this.viewModel.ShowStatusImage));

            grid.Children.Add(description, 0, 1);
            grid.Children.Add(icon, 0, 2);
            grid.Children.Add(status, 0, 3);
            grid.Children.Add(button, 0, 4);

            Xamarin.Forms.Frame frame = SharedUI.SharedControls.GetFrame(grid);
            frame.Margin = SharedResources.Styles.SharedStyles.GetThickness32(true, false, true, false);
            frame.HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
            frame.VerticalOptions = Xamarin.Forms.LayoutOptions.Center;

            // The frame wraps the grid and becomes the whole popup content, with 32 units of side
            // margin and vertical centring.
            this.Content = frame;

            // Assigned after every SetBinding call, so all the bindings above pick up the view
            // model at this point.
            this.BindingContext = this.viewModel;
        }

        /// <summary>
        /// Starts the help work only once the popup is fully on screen, so the status bindings
        /// change while the popup is visible.
        /// </summary>
        protected override async System.Threading.Tasks.Task OnAppearingAnimationEndAsync()
        {
            await base.OnAppearingAnimationEndAsync();

            // The returned task is not awaited, so this override completes while the command is
            // still running.
            this.viewModel.HelpAFriendCommand.ExecuteAsync();
        }

        #region Overrides

        public override System.Threading.Tasks.Task InitializePage()
        {
            SharedCore.Logging.Logger.Info(HelpMyFriendPage.DEBUG_TAG, "Page is initializing");

            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// The page disposes the view model it was given, so that instance must not be reused after
        /// the page is cleaned up.
        /// </summary>
        public override void CleanUpPage()
        {
            this.viewModel.Dispose();
        }

        #endregion
    }
}
