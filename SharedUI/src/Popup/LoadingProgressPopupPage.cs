/*
 * Shows a modal loading popup that background taps do not close. A running activity indicator, a
 * centered message and an optional cancel label are stacked in a three-row grid inside a rounded
 * frame. The message, cancel action and cancel text can be changed after construction. Their
 * setters queue the UI changes onto the main thread, so worker code may update them while the
 * popup is shown. The cancel label is visible only while a cancel action is set, and tapping it
 * runs that action without closing the popup.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using SharedResources.AutomationIds;
using SharedResources.Styles;
using SharedUI.Controls;
using SharedUI.Helpers;
using SharedUI.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SharedUI.Popup
{
    public class LoadingProgressPopupPage : AbstractPopupPage
    {
        private readonly Label loadingMessage;

        private readonly RenritoClickableLabel cancelLabel;

        private Action cancelAction;

        /// <summary>
        /// A blank or whitespace custom automation ID falls back to the page's default ID.
        /// </summary>
        public LoadingProgressPopupPage(string loadingMessageText, Action cancelAction = null, string cancelText = "", string customAutomationId = "") : base(string.IsNullOrWhiteSpace(customAutomationId)
            ? AutomationIds.Shared.LoadingProgressPopupPage.Page
            : customAutomationId)
        {
            CloseWhenBackgroundIsClicked = false;

            Animation = new UserAnimation();

            this.cancelAction = cancelAction;

            var layout = SharedControls.GetMainGrid();
            layout.Margin = SharedStyles.GetThickness16(true, true, true, true);
            layout.HorizontalOptions = LayoutOptions.FillAndExpand;
            layout.VerticalOptions = LayoutOptions.Center;
            layout.BackgroundColor = Color.Transparent;

            layout.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) }
            };
            layout.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) }
            };

            loadingMessage = SharedControls.GetLabelCenter(loadingMessageText, NamedSize.Medium);
            loadingMessage.SetAutomationId(AutomationIds.Shared.LoadingProgressPopupPage.LoadingMessage);
            var activityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                Color = SharedStyles.AppThemeColor
            };

            // The starting visibility depends only on whether a cancel action was passed, not on
            // whether cancelText is empty.
            cancelLabel = new RenritoClickableLabel(cancelText)
            {
                TextColor = SharedStyles.AppThemeColor,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = IsCancelable,
                Padding = new Thickness(8, 16, 8, 8)
            };

            cancelLabel.SetAutomationId(AutomationIds.Shared.LoadingProgressPopupPage.CancelButton);
            cancelLabel.Clicked += Cancel_Clicked;

            layout.Children.Add(activityIndicator, 0, 0);
            layout.Children.Add(loadingMessage, 0, 1);
            layout.Children.Add(cancelLabel, 0, 2);

            var content = new RoundFrame
            {
                HasShadow = false,
                BackgroundColor = SharedStyles.BackgroundColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Content = layout
            };

            // An exactly empty message gets the wider side margin, which narrows the frame around
            // the bare spinner: 96 on each side instead of 72. A whitespace-only message counts as
            // text here.
            if (loadingMessage.Text == string.Empty)
            {
                content.Margin = new Thickness(96, 0, 96, 0);
            }
            else
            {
                content.Margin = new Thickness(72, 0, 72, 0);
            }

            Content = content;
        }

        public string LoadingMessage
        {
            get => loadingMessage.Text;
            set
            {
                // The text and the margin change together on the main thread. The getter reads the
                // label directly, so it returns the old text until the queued update has run. A
                // null value is not equal to string.Empty and therefore gets the 72 margin.
                Device.BeginInvokeOnMainThread(() =>
                {
                    loadingMessage.Text = value;

                    if (loadingMessage.Text == string.Empty)
                    {
                        Content.Margin = new Thickness(96, 0, 96, 0);
                    }
                    else
                    {
                        Content.Margin = new Thickness(72, 0, 72, 0);
                    }
                });
            }
        }

        public Action CancelAction
        {
            get => cancelAction;
            set
            {
                // The field is assigned at once, so IsCancelable changes immediately. The label's
                // visibility follows later on the main thread, and assigning null hides the label.
                cancelAction = value;
                Device.BeginInvokeOnMainThread(() =>
                {
                    cancelLabel.IsVisible = IsCancelable;
                });
            }
        }

        public string CancelText
        {
            get => cancelLabel.Text;
            set
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Visibility is checked again here, so setting only the text never shows the
                    // label while no action is set.
                    cancelLabel.Text = value;
                    cancelLabel.IsVisible = IsCancelable;
                });
            }
        }

        public bool IsCancelable => cancelAction != null;

        public int PercentComplete { get; set; }

        /// <summary>
        /// The handler runs the current field value, so an action replaced through CancelAction
        /// applies from the next tap.
        /// </summary>
        private void Cancel_Clicked()
        {
            if (IsCancelable)
            {
                cancelAction?.Invoke();
            }
        }

        protected override async Task OnAppearingAnimationEndAsync()
        {
            await base.OnAppearingAnimationEndAsync();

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
