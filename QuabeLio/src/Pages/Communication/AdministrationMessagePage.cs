/*
 * Displays one administration message. A header grid holds an icon, the primary sender, an
 * optional secondary sender and a sent/valid-to line, and the message text follows in a scrolling
 * frame. Every visible text is bound to the view model, which becomes the binding context at the
 * end of the constructor. The automation ids are formatted once from the values present at
 * construction.
 */
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedResources.Styles;
using SharedUI.Controls;
using SharedUI.Controls.Layouts;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using Xamarin.Forms;
using QuabeLio.Viewmodels.Communication;
using static SharedResources.Styles.SharedStyles;
using static SharedUI.SharedControls;

namespace QuabeLio.Pages.Communication
{
    public class AdministrationMessagePage : AbstractRenritoPage
    {
        private const string DEBUG_TAG = nameof(AdministrationMessagePage);

        /// <summary>
        /// Public, so code holding the page can reach its view model; it also names the binding
        /// paths through nameof.
        /// </summary>
        public AdministrationMessageViewModel ViewModel { get; }

        public AdministrationMessagePage(INavigationService navigation, AdministrationMessageViewModel viewModel)
            : base(navigation, viewModel, true, true)
        {
            ViewModel = viewModel;
            // The page title is bound to the view model's Title rather than copied once.
            this.SetBinding(TitleProperty, nameof(ViewModel.Title));
            this.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.Communication.AdministrationMessagePage.Page);

            // Three auto-height rows hold the sender and date lines. The fixed 48-unit first
            // column holds the icon, and the star column takes the remaining width.
            var grid = new Grid
            {
                Padding = 16,
                Margin = 0,
                ColumnSpacing = 16,
                RowSpacing = 4,
                BackgroundColor = SharedStyles.BackgroundColor,
                RowDefinitions =
                {
                    new RowDefinition{Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition{Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition{Height = new GridLength(1, GridUnitType.Auto)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(48, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            // The 40 by 40 round icon fits inside the 48-unit column.
            var iconLayout = new RoundIconWithBorderLayout(JackBlack12, LoadIconAsSource("\ue999"), 40, 40);

            var headerLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = PrimaryTextColor,
                Padding = 0
            };
            // The automation id embeds the sender value as it is at construction; the bound text
            // can change later, but the id does not.
            headerLabel.SetAutomationId(string.Format(SharedResources.AutomationIds.AutomationIds.HomeCare.Communication.AdministrationMessagePage.PrimarySender,viewModel.PrimarySender));
            headerLabel.SetBinding(Label.TextProperty, nameof(ViewModel.PrimarySender));

            var subHeaderLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = SecondaryTextColor,
                Padding = 0
            };
            subHeaderLabel.SetAutomationId(string.Format(SharedResources.AutomationIds.AutomationIds.HomeCare.Communication.AdministrationMessagePage.SecondarySender,viewModel.SecondarySender));
            subHeaderLabel.SetBinding(Label.TextProperty, nameof(ViewModel.SecondarySender));
            // The secondary sender line is shown or hidden according to ShowSecondarySender.
            subHeaderLabel.SetBinding(IsVisibleProperty, nameof(ViewModel.ShowSecondarySender));

            var detailLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = SecondaryTextColor,
                Padding = new Thickness(0, 4, 0, 0)
            };
            detailLabel.SetAutomationId(string.Format(SharedResources.AutomationIds.AutomationIds.HomeCare.Communication.AdministrationMessagePage.WrittenAtAndValidTo,ViewModel.WrittenAt,ViewModel.ValidTo));
            // The text comes from the combined SentAndValidTo property, while the automation id
            // above is built from the separate WrittenAt and ValidTo values.
            detailLabel.SetBinding(Label.TextProperty, nameof(ViewModel.SentAndValidTo));

            // The arguments are left, right, top and bottom, with exclusive right and bottom. The
            // icon therefore spans column 0 across rows 0 to 2, and each label fills one row of
            // column 1.
            grid.Children.Add(iconLayout,0,1,0,3);
            grid.Children.Add(headerLabel,1,2,0,1);
            grid.Children.Add(subHeaderLabel,1,2,1,2);
            grid.Children.Add(detailLabel,1,2,2,3);

            var messageLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = PrimaryTextColor,
                Padding = 16,
                LineBreakMode = LineBreakMode.WordWrap
            };
            // Only the first 10 characters of the message go into the automation id: a
            // 25-character message contributes characters 0 to 9, while a 7-character message is
            // used whole.
            messageLabel.SetAutomationId(string.Format(SharedResources.AutomationIds.AutomationIds.HomeCare.Communication.AdministrationMessagePage.Message, viewModel.MessageText.Length <= 10 ? viewModel.MessageText : viewModel.MessageText.Substring(0,10)));
            messageLabel.SetBinding(Label.TextProperty, nameof(ViewModel.MessageText));

            var messageWrapper = new RoundFrame
            {
                BackgroundColor = SharedStyles.BackgroundColor,
                Content = messageLabel,
                VerticalOptions = LayoutOptions.Start,
                HasShadow = false
            };

            // The header grid, a thin gray divider and the message scroll view are stacked in
            // TopLayout. The scroll view fills the remaining height, so a long message scrolls
            // while the header stays in place.
            TopLayout.Children.Add(grid);
            TopLayout.Children.Add(GetSpacerMicro(SpacingGrayColor));
            TopLayout.Children.Add(new ScrollView
            {
                Margin = 16,
                Content = messageWrapper,
                VerticalOptions = LayoutOptions.FillAndExpand
                
            });

            // Assigned after all bindings are declared; they resolve against the view model from
            // here on.
            BindingContext = ViewModel;
        }

        public override Task InitializePage()
        {
            // Initialization only logs; all content is built in the constructor.
            Logger.Info(DEBUG_TAG, "Page is initializing");
            return Task.CompletedTask;
        }

        
    }
}
