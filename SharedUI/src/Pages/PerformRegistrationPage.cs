/*
 * Shows a popup that reports the progress of a registration run by
 * SharedPerformRegistrationViewModel and lets the user retry, skip or cancel it. The constructor
 * builds one grid inside a frame and binds every changing label, spinner and button visibility to
 * the view model. Registration starts on its own once the appearing animation has finished. Verify
 * and Skip both run the same RegisterCommand and differ only in the flag they pass. CleanUpPage
 * disposes the view model.
 */
using Rg.Plugins.Popup.Interfaces.Animations;
using SharedResources.Resources;
using SharedUI.Controls.Buttons;
using SharedUI.Helpers;
using SharedUI.Popup;
using SharedUI.ValueConveters;
using SharedUI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SharedResources.Styles;
using SharedResources.AutomationIds;

namespace SharedUI.Pages
{
    using System.Threading.Tasks;
    using SharedCore.Logging;

    public class PerformRegistrationPage : AbstractPopupPage
    {
        private const string DEBUG_TAG = "PerformRegistrationPage";

        /// <summary>
        /// Shared by the constructor, the layout builder and the lifecycle overrides.
        /// </summary>
        private readonly SharedPerformRegistrationViewModel viewModel;


        public PerformRegistrationPage(SharedPerformRegistrationViewModel performRegistrationViewModel) : base(AutomationIds.Shared.PerformRegistrationPage.Page)
        {
            // Assigned before GetInformationScreen runs, because that method reads FailText,
            // RegisterCommand and CancelRegistrationCommand straight from the view model.
            this.viewModel = performRegistrationViewModel;

            // A tap on the dimmed backdrop does not dismiss the popup, so only the buttons or the
            // view model end it.
            this.CloseWhenBackgroundIsClicked = false;
            this.Animation = new UserAnimation();

            var grid = this.GetInformationScreen();
            var frame = SharedControls.GetFrame(grid);

            frame.Margin = SharedStyles.GetThickness32();
            frame.HorizontalOptions = LayoutOptions.FillAndExpand;
            frame.VerticalOptions = LayoutOptions.Center;

            this.Content = frame;
            // Set after the layout is built; every SetBinding path in GetInformationScreen
            // resolves against this view model.
            this.BindingContext = this.viewModel;
        }


        public override Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing");
            return Task.CompletedTask;
        }

        public override void CleanUpPage()
        {
            // Disposes the injected view model, so the same instance should not be reused for
            // another page.
            this.viewModel.Dispose();
        }

        protected override async Task OnAppearingAnimationEndAsync()
        {
           
            await base.OnAppearingAnimationEndAsync();
            // Passes false, the same parameter the Verify button sends (Skip sends true). The call
            // is not awaited, so this override returns without waiting for registration to finish.
            this.viewModel.RegisterCommand.ExecuteAsync(false);
        }

        /// <summary>
        /// Builds the popup body: a header, a scrollable description, a spinner, a status or
        /// failure line and a row of buttons, with their texts and visibilities bound to view model
        /// properties.
        /// </summary>
        private Grid GetInformationScreen()
        {
            var informationGrid = SharedControls.GetMainGrid();
            informationGrid.Margin = SharedStyles.GetThickness16();
            informationGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            informationGrid.VerticalOptions = LayoutOptions.Center;
            informationGrid.BackgroundColor = Color.Transparent;
            // Row 0 holds the header, row 1 the scrolling description and takes the leftover
            // height, row 2 the spinner, row 3 the status and failure labels, and row 4 the
            // buttons.
            informationGrid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition{Height = new GridLength(1, GridUnitType.Auto)},
                new RowDefinition{Height = new GridLength(1, GridUnitType.Star)},
                new RowDefinition{Height = new GridLength(1, GridUnitType.Auto)},
                new RowDefinition{Height = new GridLength(1, GridUnitType.Auto)},
                new RowDefinition{Height = new GridLength(1, GridUnitType.Auto)}
            };
            informationGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)}
            };

            // The resource text is only the starting text; the binding to HeaderText replaces it.
            var headerLabel = SharedControls.GetLabelCenter(SharedResource.TextRegisterRegistering);
            headerLabel.Margin = SharedStyles.GetThickness08();
            headerLabel.SetBinding(Label.TextProperty, nameof(this.viewModel.HeaderText));

            // IsRunning stays true, so the ShowSpinner binding on IsVisible is the only thing that
            // shows or hides the spinner.
            var activityIndicator = new ActivityIndicator
            {
                IsVisible = false,
                Color = SharedStyles.PrimaryTextColor,
                IsRunning = true,
                IsEnabled = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 50,
                WidthRequest = 50,
                Margin = SharedStyles.GetThickness08()
            };
            activityIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(this.viewModel.ShowSpinner));

            var descriptionLabel = SharedControls.GetLabel(string.Empty);
            descriptionLabel.Margin = SharedStyles.GetThickness08();
            descriptionLabel.SetBinding(Label.TextProperty, nameof(this.viewModel.DescriptionText));
            descriptionLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(this.viewModel.ShowDescription));

            var statusLabel = SharedControls.GetLabel(string.Empty);
            statusLabel.Margin = new Thickness(4);
            statusLabel.HorizontalOptions = LayoutOptions.Center;
            statusLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(this.viewModel.IsRegistering));
            statusLabel.SetBinding(Label.TextProperty, nameof(this.viewModel.StatusText));

            // FailText is read once here and not bound, so a later change to it in the view model
            // does not update this label.
            var failLabel = SharedControls.GetLabel(this.viewModel.FailText, textColor: SharedStyles.TomatoRed);
            failLabel.Margin = new Thickness(4);
            failLabel.HorizontalOptions = LayoutOptions.Center;
            // IsRegistering goes through NotValueConverter and is combined with
            // HasFailedAuthentication by AndValueConverter. The status label in the same cell is
            // bound to IsRegistering directly.
            failLabel.SetBinding(VisualElement.IsVisibleProperty, new MultiBinding {Bindings = {new Binding(nameof(this.viewModel.IsRegistering), converter: new NotValueConverter()), new Binding(nameof(this.viewModel.HasFailedAuthentication))}, Converter = new AndValueConverter()});

            // Verify and Skip are both shown only through HasFailedAuthentication and both invoke
            // RegisterCommand; only their CommandParameter differs (false here, true for Skip).
            var verifyButton = new RenritoButton
            {
                Text = SharedResource.TextVerify,
                TextColor = SharedStyles.PrimaryTextColorLight,
                BackgroundColor = SharedStyles.BlueMonday,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Command = this.viewModel.RegisterCommand,
                CommandParameter = false
            };
            verifyButton.SetBinding(VisualElement.IsVisibleProperty, nameof(this.viewModel.HasFailedAuthentication));
            verifyButton.SetAutomationId(AutomationIds.Shared.PerformRegistrationPage.Verify);

            var skipButton = new RenritoButton
            {
                Text = SharedResource.TextSkip,
                BorderColor = SharedStyles.JackBlack87,
                BorderWidth = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Command = this.viewModel.RegisterCommand,
                CommandParameter = true
            };
            skipButton.SetBinding(VisualElement.IsVisibleProperty, nameof(this.viewModel.HasFailedAuthentication));
            skipButton.SetAutomationId(AutomationIds.Shared.PerformRegistrationPage.SkipVerify);

            var cancelButton = new RenritoButton
            {
                Text = SharedResource.ButtonCancel,
                BorderColor = SharedStyles.JackBlack87,
                BorderWidth = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Command = this.viewModel.CancelRegistrationCommand
            };

            cancelButton.SetAutomationId(AutomationIds.Shared.PerformRegistrationPage.Cancel);
            cancelButton.SetBinding(VisualElement.IsVisibleProperty, nameof(this.viewModel.ShowCancel));
            // Children are added in order, so the buttons read Cancel, Skip, Verify from left to
            // right.
            var buttonLayout = new StackLayout {Orientation = StackOrientation.Horizontal, Margin = new Thickness(0, 4, 0, 0)};
            buttonLayout.Children.Add(cancelButton);
            buttonLayout.Children.Add(skipButton);
            buttonLayout.Children.Add(verifyButton);

            informationGrid.Children.Add(headerLabel, 0, 0);
            informationGrid.Children.Add(new ScrollView{Content = descriptionLabel}, 0, 1);
            informationGrid.Children.Add(activityIndicator, 0, 2);
            // statusLabel and failLabel share row 3 and overlap; their visibility bindings decide
            // which one is shown.
            informationGrid.Children.Add(statusLabel, 0, 3);
            informationGrid.Children.Add(failLabel, 0, 3);
            informationGrid.Children.Add(buttonLayout, 0, 4);

            return informationGrid;
        }
    }
}
