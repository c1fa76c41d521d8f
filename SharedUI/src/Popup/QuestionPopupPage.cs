/*
 * Builds a yes/no question popup on top of the information popup layout, with two answer buttons
 * in a stack placed in row 3. The button texts default to the shared yes and no strings. Supplying
 * either custom text switches the stack from side by side to one above the other. A Buttons value
 * chooses which buttons are drawn filled. Each tap raises OnAwnser with true for the positive
 * button and false for the negative one. Neither tap closes the popup.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI.Controls.Buttons;
using SharedUI.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SharedUI.Popup
{
    public sealed class QuestionPopupPage : InformationPopupPage
    {
        public enum Buttons
        {
            /// <summary>
            /// These are flag values: Positive is 1, Negative is 2, and Both is their union, 3.
            /// </summary>
            Positive = 1,

            Negative = 1 << 1,

            Both = Positive | Negative
        }

        /// <summary>
        /// The positive button raises this with true and the negative button with false. With no
        /// subscriber, a tap has no effect.
        /// </summary>
        public event EventHandler<bool> OnAwnser;

        public QuestionPopupPage(string title, string desscription, string customPositiveAwnser = null, string customNegativeAwnser = null, Buttons highlightedButtons = Buttons.Positive,
            ImageSource image = null, string customAutomationId = "") 
            : 
                base(title, desscription, string.IsNullOrWhiteSpace(customAutomationId)
                    ? AutomationIds.Shared.QuestionPopupPage.Page
                    : customAutomationId, image)
        {
            titleLabel.SetAutomationId(AutomationIds.Shared.QuestionPopupPage.TitleLabel);
            messageLabel.SetAutomationId(AutomationIds.Shared.QuestionPopupPage.MessageLabel);

            // Passing either custom text, even for just one button, stacks the buttons vertically
            // so each gets the full row width. With both default texts the buttons sit side by
            // side.
            var buttonsLayout = new StackLayout
            {
                Orientation = customNegativeAwnser != null || customPositiveAwnser != null ? StackOrientation.Vertical : StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 8,
                Padding = new Thickness(16,16,16,0)
            };

            var negativeAwnserButton = new RenritoButton
            {
                Text = customNegativeAwnser ?? SharedResource.TextNo,
                TextColor = SharedStyles.PrimaryTextColorLight,
                BackgroundColor = SharedStyles.BlueMonday,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0,0,0,0),
            };

            negativeAwnserButton.SetAutomationId(AutomationIds.Shared.QuestionPopupPage.NegativeButton);

            negativeAwnserButton.Clicked += NegativeButton_Clicked;

            var positiveAwnserButton = new RenritoButton
            {
                Text = customPositiveAwnser ?? SharedResource.TextYes,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = SharedStyles.PrimaryTextColorLight,
                BackgroundColor = SharedStyles.BlueMonday,
                Margin = new Thickness(0, 0, 0, 0),
            };

            positiveAwnserButton.SetAutomationId(AutomationIds.Shared.QuestionPopupPage.PositiveButton);

            positiveAwnserButton.Clicked += PosiviteButton_Clicked;

            // Side by side, the negative button is on the left. Stacked, the positive button is on
            // top.
            if (buttonsLayout.Orientation == StackOrientation.Horizontal)
            {
                buttonsLayout.Children.Add(negativeAwnserButton);
                buttonsLayout.Children.Add(positiveAwnserButton);
            }
            else
            {
                buttonsLayout.Children.Add(positiveAwnserButton);
                buttonsLayout.Children.Add(negativeAwnserButton);
            }

            // The highlighted button keeps the filled colors set above. The other button becomes
            // outlined, with the page background and a 1-unit JackBlack87 border. Both leaves both
            // buttons filled. Any value outside the three members, such as 0, matches no case and
            // also leaves both filled.
            switch (highlightedButtons)
            {
                case Buttons.Negative:
                    negativeAwnserButton.TextColor = SharedStyles.PrimaryTextColorLight;
                    negativeAwnserButton.BackgroundColor = SharedStyles.BlueMonday;
                    positiveAwnserButton.TextColor = SharedStyles.PrimaryTextColor;
                    positiveAwnserButton.BackgroundColor = SharedStyles.BackgroundColor;
                    positiveAwnserButton.BorderWidth = 1;
                    positiveAwnserButton.BorderColor = SharedStyles.JackBlack87;
                    break;
                case Buttons.Positive:
                    negativeAwnserButton.TextColor = SharedStyles.PrimaryTextColor;
                    negativeAwnserButton.BackgroundColor = SharedStyles.BackgroundColor;
                    negativeAwnserButton.BorderWidth = 1;
                    negativeAwnserButton.BorderColor = SharedStyles.JackBlack87;
                    positiveAwnserButton.TextColor = SharedStyles.PrimaryTextColorLight;
                    positiveAwnserButton.BackgroundColor = SharedStyles.BlueMonday;
                    break;
                case Buttons.Both:
                    positiveAwnserButton.TextColor = SharedStyles.PrimaryTextColorLight;
                    positiveAwnserButton.BackgroundColor = SharedStyles.BlueMonday;
                    negativeAwnserButton.TextColor = SharedStyles.PrimaryTextColorLight;
                    negativeAwnserButton.BackgroundColor = SharedStyles.BlueMonday;
                    break;
            }

            // The buttons go into row 3, the auto-sized row that the base constructor leaves
            // empty.
            popupLayout.Children.Add(buttonsLayout, 0, 3);
        }

        private void NegativeButton_Clicked(object sender, EventArgs e)
        {
            OnAwnser?.Invoke(this, false);
        }

        private void PosiviteButton_Clicked(object sender, EventArgs e)
        {
            OnAwnser?.Invoke(this, true);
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
