/*
 * Shows a brief success notice, a centered header text over the shared success icon inside a
 * frame, and removes it automatically after a delay given in milliseconds. The timer fires once
 * and starts only when the appearing animation has ended. With the default 1500 ms and the 300 ms
 * UserAnimation, the popup closes about 1.8 seconds after it starts to appear. Background taps
 * close it only when that was enabled at construction. Both the timer path and the background-tap
 * path set WaitForPageToPop.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Rg.Plugins.Popup.Services;
using SharedResources.AutomationIds;
using SharedResources.Images;
using SharedResources.Styles;
using SharedUI.Helpers;
using SharedUI.Pages;
using Timer = System.Timers.Timer;
using Xamarin.Essentials;
using Xamarin.Forms;
using SharedCore.Logging;

namespace SharedUI.Popup
{
    public class ShowStatusPopupPage : AbstractPopupPage
    {
        private const string DEBUG_TAG = nameof(ShowStatusPopupPage);


        private readonly Timer autoCloseTimer;

        /// <summary>
        /// When background closing is enabled, the timer is stopped first so it cannot later try to
        /// remove a popup that is already closed. Otherwise, returning false keeps the popup open.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            if (CloseWhenBackgroundIsClicked)
            {
                autoCloseTimer.Stop();
                autoCloseTimer.Enabled = false;
                WaitForPageToPop.Set();
                return base.OnBackgroundClicked();
            }

            return false;
        }

        public ShowStatusPopupPage(string headerText, int autoCloseAfter = 1500, bool closeWhenBackgroundIsClicked = false, string customAutomationId = "") : base(string.IsNullOrWhiteSpace(customAutomationId)
            ? AutomationIds.Shared.ShowStatusPopupPage.Page
            : customAutomationId)
        {
            CloseWhenBackgroundIsClicked = closeWhenBackgroundIsClicked;

            Animation = new UserAnimation();

            var frame = SharedControls.GetFrame(GetInformationScreen(headerText));
            frame.Margin = new Thickness(96, 0, 96, 0);
            frame.HorizontalOptions = LayoutOptions.FillAndExpand;
            frame.VerticalOptions = LayoutOptions.Center;

            // With AutoReset false, the timer fires a single time.
            autoCloseTimer = new Timer(autoCloseAfter)
            {
                AutoReset = false
            };

            autoCloseTimer.Elapsed += AutoCloseTimer_Elapsed;

            Content = frame;
        }

        private void AutoCloseTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers raises Elapsed on a pool thread, so the removal is marshalled to the
            // main thread. If this page is on top of the stack it is popped normally. If another
            // popup has been pushed above it, only this page is removed and the newer one stays. A
            // page that is no longer on the stack, for example one closed by a background tap, is
            // only logged, and WaitForPageToPop is not set a second time.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (SharedAppUI.Current.NavigationService.PopupStack.Contains(this))
                {
                    if (SharedAppUI.Current.NavigationService.PopupStack.LastOrDefault() == this)
                    {
                        await SharedAppUI.Current.NavigationService.PopPopupAsync();
                    }
                    else
                    {
                        await SharedAppUI.Current.NavigationService.RemovePopupPageAsync(this);
                    }

                    WaitForPageToPop.Set();
                }
                else
                {
                    Logger.Debug(DEBUG_TAG, "No ShowStatusPopupPage could be found on the stack");
                }
            });
        }

        /// <summary>
        /// The layout has two auto-sized rows in one full-width column, with the header text above
        /// the success icon.
        /// </summary>
        private Grid GetInformationScreen(string headerText)
        {
            var layout = SharedControls.GetMainGrid();
            layout.Margin = SharedStyles.GetThickness16(true, true, true, true);
            layout.HorizontalOptions = LayoutOptions.FillAndExpand;
            layout.VerticalOptions = LayoutOptions.Center;
            layout.BackgroundColor = Color.Transparent;

            layout.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) }
            };
            layout.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) }
            };

            var headerLabel = SharedControls.GetLabelCenter(headerText, NamedSize.Medium);
            var checkMarkImage = SharedControls.LoadImage(SharedImages.SuccessIcon);

            layout.Children.Add(headerLabel, 0, 0);
            layout.Children.Add(checkMarkImage, 0, 1);

            return layout;
        }

        protected override async Task OnAppearingAnimationEndAsync()
        {
            await base.OnAppearingAnimationEndAsync();
            autoCloseTimer.Start();
        }

        public override Task InitializePage()
        {
            return Task.CompletedTask;
        }

        public override void CleanUpPage()
        {

        }
    }
}
