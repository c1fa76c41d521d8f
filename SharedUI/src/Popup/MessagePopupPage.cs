/*
 * Builds an information popup with a single close button in the base layout's last row, and tags
 * the title, message and button with the message-popup automation IDs. Tapping the button pops the
 * top popup through the app's navigation service on the main thread, and only then sets
 * WaitForPageToPop.
 */
using System;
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
    public sealed class MessagePopupPage : InformationPopupPage
    {
        /// <summary>
        /// A blank automation ID is resolved to the default before delegating. The formatted
        /// constructor then receives a non-blank ID and passes it through unchanged.
        /// </summary>
        public MessagePopupPage(string messageTitle, string messageText, string buttonText, ImageSource image = null, string customAutomationId = "") 
            : this(messageTitle, new FormattedString{ Spans = { new Span { Text = messageText } } }, buttonText, image, string.IsNullOrWhiteSpace(customAutomationId)
                ? AutomationIds.Shared.MessagePopupPage.Page
                : customAutomationId)
        {
        }

        public MessagePopupPage(string messageTitle, FormattedString messageText, string buttonText, ImageSource image = null, string customAutomationId = "")
            : base(messageTitle, messageText,string.IsNullOrWhiteSpace(customAutomationId)
               ? AutomationIds.Shared.MessagePopupPage.Page
               : customAutomationId, image)
        {
            titleLabel.SetAutomationId(AutomationIds.Shared.MessagePopupPage.TitleLabel);
            messageLabel.SetAutomationId(AutomationIds.Shared.MessagePopupPage.MessageLabel);

            var closeButton = new RenritoButton
            {
                Text = buttonText,
                TextColor = SharedStyles.PrimaryTextColorLight,
                BackgroundColor = SharedStyles.BlueMonday,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(16, 16,16, 0)
            };

            closeButton.SetAutomationId(AutomationIds.Shared.MessagePopupPage.CloseButton);

            closeButton.Clicked += CloseButton_Clicked;

            // Row 3 is the auto-sized row that the base constructor leaves empty.
            popupLayout.Children.Add(closeButton, 0, 3);
        }

        /// <summary>
        /// The order matters: WaitForPageToPop is set only after PopPopupAsync has completed, so
        /// anything waiting on it resumes once the pop has finished rather than at the moment of
        /// the tap.
        /// </summary>
        private void CloseButton_Clicked(object sender, EventArgs e) 
            => Device.BeginInvokeOnMainThread(async () =>
                { 
                    await SharedAppUI.Current.NavigationService.PopPopupAsync();
                    WaitForPageToPop.Set();
                }
            );
    }
}
