/*
 * Shows a modal page that waits while the view model carries out a signing, which starts only
 * after the page has been pushed. The page shows a heading chosen by SigningMethod, a status line
 * bound to StatusText and a running spinner. For BankId it also shows a web view that renders
 * bound HTML and receives QR image updates through a callback the view model calls. Cancel and
 * close buttons share the bottom row, with visibility bound to ShowCancel and ShowClose. The
 * hardware back button is swallowed.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

using TellaRen;

using DalviDex.AssistedLiving.Model;

using SharedCore;
using SharedCore.Logging;
using SharedCore.Model;

using SharedResources.AutomationIds;
using SharedResources.Images;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls.Buttons;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.Platforms;
using QuabeLio.Viewmodels.PersonalAssistance;
using DalviDex.AssistedLiving;
using SharedCore.Device;

namespace QuabeLio.Pages.PersonalAssistance
{
    /// <summary>
    /// Modal page shown while a care document is signed. It shows a status line and a spinner, plus
    /// a QR code only for BankId, and cancel and close buttons that share one grid row.
    /// </summary>
    class WaitForSigning : AbstractRenritoModalPage
    {
        private const string DEBUG_TAG = nameof(WaitForSigning);
        private readonly WaitForSigningViewModel viewModel;
        /// <summary>
        /// Held in a field so that the QR callback can run JavaScript in the web view after the
        /// constructor has finished.
        /// </summary>
        private readonly WebView bankIdQRCodeWebView;

        public WaitForSigning(INavigationService navigationService, WaitForSigningViewModel waitForSigningViewModel) : base(navigationService, waitForSigningViewModel, true, true)
        {
            AutomationId = AutomationIds.HomeCare.PersonalAssistance.WaitForMobileBankIdPage.Page;
            viewModel = waitForSigningViewModel;

            BackgroundColor = SharedStyles.BackgroundColor;

            var grid = SharedControls.GetMainGrid();
            grid.HorizontalOptions = LayoutOptions.FillAndExpand;
            grid.VerticalOptions = LayoutOptions.FillAndExpand;
            grid.BackgroundColor = SharedStyles.BackgroundColor;

            #region RowDefinition
            // There are six rows: 0 for the header, 1 for status, 2 for the QR web view taking all
            // remaining height, 3 for the spinner, 4 left empty (an Auto row with no child has no
            // height) and 5 for the buttons. Without BankId, row 2 is empty but still takes the
            // star space, which pushes the spinner and buttons down.
            grid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(100, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) }
            };
            #endregion RowDefinition

            #region ColumnDefinition
            grid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) }
            };
            #endregion ColumnDefinition

            // Only BankId gets its own heading. Every other SigningMethod shares the basic-signing
            // text.
            var headerLabel = SharedControls.GetHeaderLabel(waitForSigningViewModel.SigningMethod == SigningMethod.BankId ? SharedResource.TextWaitingForBankIDSigning : SharedResource.TextWaitingForBasicSigning);
            headerLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            headerLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            grid.Children.Add(headerLabel, 0, 0);

            // The label starts empty, and its text comes from StatusText once BindingContext is
            // set at the end of the constructor.
            var statusLabel = SharedUI.SharedControls.GetLabelCenter(string.Empty);
            statusLabel.Margin = new Thickness(16, 8, 16, 8);
            statusLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            statusLabel.SetBinding(Label.TextProperty, nameof(viewModel.StatusText));
            grid.Children.Add(statusLabel, 0, 1);

            // The web view and the QR callback exist only for BankId. For other methods
            // bankIdQRCodeWebView stays null, and UpdateImageSource checks for that.
            if (waitForSigningViewModel.SigningMethod == SigningMethod.BankId)
            {
                #region QRCodeWebview
                var htmlWebViewSource = new HtmlWebViewSource
                {
                    BaseUrl = DependencyService.Get<IBaseUrl>().Get()
                };

                // The path is a plain string, so the view model must expose a property named Html
                // for the page to render anything.
                htmlWebViewSource.SetBinding(HtmlWebViewSource.HtmlProperty, "Html");

                bankIdQRCodeWebView = new WebView
                {
                    BackgroundColor = SharedStyles.BackgroundColor,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Source = htmlWebViewSource
                };

                grid.Children.Add(bankIdQRCodeWebView, 0, 2);
                // Registering the callback lets the view model push new QR image data into the
                // page without holding a reference to the web view.
                viewModel.SetQRCodeUpdateCallback(UpdateImageSource);
                #endregion QRCodeWebview
            }

            var loadingIndicator = new ActivityIndicator()
            {
                Color = SharedStyles.PrimaryTextColor,
                IsRunning = true,
                IsEnabled = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 50,
                WidthRequest = 50,
                Margin = SharedStyles.GetThickness08()
            };
            grid.Children.Add(loadingIndicator, 0, 3);

            #region Cancel
            var cancelButton = new RenritoButton
            {
                Text = SharedResource.ButtonCancel,
                BackgroundColor = SharedStyles.TomatoRed,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Command = viewModel.CancelSigningCommand,
                Margin = new Thickness(8)
            };
            cancelButton.SetBinding(VisualElement.IsVisibleProperty, nameof(viewModel.ShowCancel));
            cancelButton.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.WaitForMobileBankIdPage.CancelButton);
            // Cancel and close both sit in row 5, and only their bound visibility separates them.
            // If ShowCancel and ShowClose were both true, the close button, added later, would be
            // drawn over cancel.
            grid.Children.Add(cancelButton, 0, 5);
            #endregion Cancel

            #region Close
            var closeButton = new RenritoButton
            {
                Text = SharedResource.ButtonClose,
                BackgroundColor = SharedStyles.PayDayGreen,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                IsVisible = false,
                Margin = new Thickness(8)
            };
            // IsVisible is false in the initializer, and from here on ShowClose on the view model
            // decides whether the button shows.
            closeButton.SetBinding(VisualElement.IsVisibleProperty, nameof(viewModel.ShowClose));
            closeButton.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.WaitForMobileBankIdPage.CloseButton);
            closeButton.Command = viewModel.CloseCommand;
            grid.Children.Add(closeButton, 0, 5);
            #endregion Close

            Content = grid;

            BindingContext = viewModel;
        }

        private async Task UpdateImageSource(string imageSource)
        {
            if (bankIdQRCodeWebView != null)
            {
                // The string is inserted between single quotes as the argument of
                // updateImageSource, a function the loaded HTML must define. For example,
                // imageSource "abc" runs updateImageSource('abc');.
                await bankIdQRCodeWebView.EvaluateJavaScriptAsync($"updateImageSource('{imageSource}');");
            }
        }

        public override Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, $"Page is initializing");

            return Task.CompletedTask;
        }

        public override void CleanUpPage()
        {
        }

        protected override async Task PagePushed()
        {
            // The base step runs first, then PerformSigning is awaited. Signing therefore begins
            // only once the page is on screen, with its callback and bindings already in place.
            await base.PagePushed();

            await viewModel.PerformSigning();
            return;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back press as handled, so it does not close the
            // page. The cancel and close buttons are the exits this page provides.
            return true;
        }
    }
}
