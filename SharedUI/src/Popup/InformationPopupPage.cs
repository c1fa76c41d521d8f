/*
 * Builds the shared body of an information popup: a framed, always-scrollable grid with the title
 * in row 0, an optional image in row 1, the message in row 2, and row 3 left empty for a derived
 * page to fill. The plain-text constructor wraps its text in a one-span FormattedString and
 * forwards to the formatted constructor, which does all the layout. Derived pages reach the title
 * label, message label and grid through protected fields and add their own controls after this
 * constructor has run. Background taps do not close the popup.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using SharedResources.AutomationIds;
using SharedResources.Styles;
using SharedUI.Helpers;
using SharedUI.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SharedUI.Popup
{
    public abstract class InformationPopupPage : AbstractPopupPage
    {

        protected readonly Label titleLabel;

        protected readonly Label messageLabel;

        protected readonly Grid popupLayout;

        protected InformationPopupPage(string messageTitle, string messageText, string customAutomationId, ImageSource image = null) 
            : this(messageTitle, new FormattedString { Spans = { new Span { Text = messageText } } }, customAutomationId, image)
        {
        }

        protected InformationPopupPage(string messageTitle, FormattedString messageText, string customAutomationId, ImageSource image = null) : base(customAutomationId)
        {
            CloseWhenBackgroundIsClicked = false;

            Animation = new UserAnimation();

            popupLayout = SharedControls.GetMainGrid();
            popupLayout.Margin = new Thickness(0, 16, 0, 16);
            popupLayout.RowSpacing = 0;
            popupLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            popupLayout.VerticalOptions = LayoutOptions.Center;
            popupLayout.BackgroundColor = Color.Transparent;

            // All four rows size to their content. The image row collapses when no image is given,
            // and row 3 takes no space until a derived page puts something in it.
            popupLayout.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) }
            };

            // This is the only column, so every row spans the full popup width and the 100 star
            // weight has no visible effect.
            popupLayout.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star)}                
            };

            titleLabel = SharedControls.GetLabel(messageTitle, NamedSize.Large, 0, SharedStyles.PrimaryTextColor);
            titleLabel.Margin = new Thickness(16, 0, 16, 16);
            popupLayout.Children.Add(titleLabel, 0, 0);

            if (image != null)
            {
                var previewImage = new Image
                {
                    Source = image,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0),
                    Aspect = Aspect.AspectFit
                };

                popupLayout.Children.Add(previewImage, 0, 1);
            }

            messageLabel = SharedControls.GetLabel(string.Empty, NamedSize.Medium, 0, SharedStyles.PrimaryTextColor);
            messageLabel.FormattedText = messageText;
            // The top margin separates the message from the image only when an image is shown: 16
            // with one, 0 without.
            messageLabel.Margin = new Thickness(16, image != null ? 16 : 0, 16, 0);
            // The label is hidden when the string form of the formatted text is blank or
            // whitespace, so an empty message leaves no gap under the title.
            messageLabel.IsVisible = !string.IsNullOrWhiteSpace(messageText.ToString());
            popupLayout.Children.Add(messageLabel, 0,2);

            // The ScrollView keeps a long message or a tall image reachable when the content is
            // taller than the space the frame gets.
            var content = SharedControls.GetFrame(new ScrollView
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                Content = popupLayout
            });

            content.Margin = new Thickness(32, 32, 32, 32);
            content.HorizontalOptions = LayoutOptions.FillAndExpand;
            content.VerticalOptions = LayoutOptions.Center;

            Content = content;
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
