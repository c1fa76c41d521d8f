/*
 * Shows a popup reporting that deleting a client message failed. It contains a header, an image, a
 * description, and Close and Retry buttons. The constructor builds the layout through
 * GetInformationScreen, wraps it in a frame and makes that frame the page content. Each button
 * handler disables its own button, awaits the navigation service popping the popup, and only then
 * raises DoRetry. It passes true for Retry and false for Close, so subscribers learn the user's
 * choice after the popup has left the stack.
 */
using System;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Interfaces.Animations;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Helpers;
using SharedUI.Pages;
using SharedUI.Popup;
using Xamarin.Forms;
using QuabeLio.Appearance;
using RenritoButton = SharedUI.Controls.Buttons.RenritoButton;

namespace QuabeLio.Pages.Common
{
    class DeleteClientMessageErrorPopup : AbstractPopupPage
    {
        /// <summary>
        /// Raised once per handled button press, after the popup has been popped; the bool is true
        /// when the user chose Retry and false for Close. Nothing is raised when there are no
        /// subscribers.
        /// </summary>
        public event EventHandler<bool> DoRetry;

        /// <summary>
        /// Kept as fields so each click handler can disable the button that was pressed.
        /// </summary>
        private Xamarin.Forms.Button tryAgainButton;
        private Xamarin.Forms.Button cancelButton;

        internal DeleteClientMessageErrorPopup() : base(AutomationIds.HomeCare.CommonHomeCare.DeleteClientMessageErrorPopup.Page)
        {
            // A tap outside the frame leaves the popup open, so the user answers through one of
            // the two buttons instead of dismissing it unnoticed.
            CloseWhenBackgroundIsClicked = false;

            Animation = new UserAnimation();

            Grid helpGrid = GetInformationScreen();
            
            var frame = helpGrid.GetFrame();
            frame.Margin = SharedStyles.GetThickness32(true, false, true, false);
            frame.HorizontalOptions = LayoutOptions.FillAndExpand;
            frame.VerticalOptions = LayoutOptions.Center;

            // The frame built from the grid becomes the whole page content, centred vertically and
            // stretched across the width.
            Content = frame;
        }

        /// <inheritdoc />
        public override Task InitializePage()
        {
            // Nothing to load here, because the whole layout is built synchronously in the
            // constructor.
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public override void CleanUpPage()
        {
        }

        /// <inheritdoc />
        protected override async Task OnAppearingAnimationEndAsync()
        {
            await base.OnAppearingAnimationEndAsync();
        }

        /// <summary>
        /// Lays out one full-width column and stacks the content top to bottom: the header in row
        /// 0, the image in row 1, the description in row 2 and the buttons in row 3. Auto rows size
        /// to their content, so the popup is only as tall as what it shows.
        /// </summary>
        private Grid GetInformationScreen()
        {
            var grid = SharedControls.GetMainGrid();
            grid.Margin = SharedStyles.GetThickness08(true, true, true, true);
            grid.HorizontalOptions = LayoutOptions.FillAndExpand;
            grid.VerticalOptions = LayoutOptions.Center;
            grid.BackgroundColor = Color.Transparent;

            grid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
            };

            grid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) },
            };

            var stackLayout = SharedControls.GetStackLayout();
            stackLayout.Orientation = StackOrientation.Horizontal;

            // The header sits in a horizontal stack so it starts at the left edge and expands
            // across while staying vertically centred.
            var headerLabel = SharedControls.GetLabel(SharedResource.TextDeleteClientMessageErrorHeader, NamedSize.Large, textColor: SharedStyles.PrimaryTextColor);
            headerLabel.Margin = new Thickness(8, 8, 8, 8);
            headerLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            headerLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            headerLabel.VerticalTextAlignment = TextAlignment.Center;

            stackLayout.Children.Add(headerLabel);

            // A width request of 116 combined with AspectFit keeps the image's proportions inside
            // the space that FillAndExpand gives it.
            var cachedImage = SharedControls.LoadImage(DalviDexImages.BouncingOffPaperBin, imageWidth: 116);
            cachedImage.HorizontalOptions = LayoutOptions.FillAndExpand;
            cachedImage.VerticalOptions = LayoutOptions.FillAndExpand;
            cachedImage.Margin = new Thickness(8, 8, 8, 8);
            cachedImage.Aspect = Aspect.AspectFit;

            var deleteClientMessageErrorDescriptionLabel = SharedControls.GetLabel(SharedResource.TextDeleteClientMessageErrorDescription, NamedSize.Medium, textColor: SharedStyles.PrimaryTextColor);

            deleteClientMessageErrorDescriptionLabel.Margin = new Thickness(8, 8, 8, 8);

            tryAgainButton = new RenritoButton
            {
                Text = SharedResource.TextRetry,
                BackgroundColor = SharedStyles.BlueMonday,
                TextColor = SharedStyles.PrimaryTextColorLight,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Automation ids let UI tests find both buttons.
            tryAgainButton.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.DeleteClientMessageErrorPopup.RetryButton);
            tryAgainButton.Clicked += TryAgainButton_Clicked;

            cancelButton = new RenritoButton
            {
                Text = SharedResource.ButtonClose,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = SharedStyles.JackBlack87,
                BorderWidth = 1,
            };
            cancelButton.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.DeleteClientMessageErrorPopup.CancelButton);
            cancelButton.Clicked += CancelButton_Clicked;

            var buttonStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 16,
                Margin = new Thickness(8, 8, 8, 8)
            };

            // Cancel is added before Retry, so Close sits on the left and Retry on the right. Both
            // use FillAndExpand, so they share the row width with 16 units of spacing between
            // them.
            buttonStackLayout.Children.Add(cancelButton);
            buttonStackLayout.Children.Add(tryAgainButton);

            grid.Children.Add(stackLayout, 0, 0);
            grid.Children.Add(cachedImage, 0, 1);
            grid.Children.Add(deleteClientMessageErrorDescriptionLabel, 0, 2);
            grid.Children.Add(buttonStackLayout, 0, 3);

            return grid;
        }

        /// <summary>
        /// If the user presses cancel, they intend to close the modal
        /// </summary>
        /// <param name="sender">Typically the source of the user event</param>
        /// <param name="e">Event arguments</param>
        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            // Disabled before the await because an async void handler returns to the caller at the
            // await. A second tap during the pop animation would otherwise pop again and raise
            // DoRetry twice.
            cancelButton.IsEnabled = false;
            await SharedAppUI.Current.NavigationService.PopPopupAsync(true);
            // Raised only after the pop completes, so a subscriber that shows another page or
            // popup does so with this popup already gone.
            DoRetry?.Invoke(this, false);
        }

        /// <summary>
        /// If the user presses retry, they intend to retry the action which caused the error popup, i.e. delete a client message
        /// </summary>
        /// <param name="sender">Typically the source of the user event</param>
        /// <param name="e">Event arguments</param>
        private async void TryAgainButton_Clicked(object sender, EventArgs e)
        {      
            // Same order as the Close handler (disable, pop, then raise), here with true so the
            // subscriber repeats the failed deletion.
            tryAgainButton.IsEnabled = false;
            await SharedAppUI.Current.NavigationService.PopPopupAsync(true);
            DoRetry?.Invoke(this, true);
        }
    }
}
