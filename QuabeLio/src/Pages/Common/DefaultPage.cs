/*
 * Shows a fallback page holding one centered, bold label with the login no-permissions text. The
 * view model is only handed to the base page; no binding context is set and nothing is bound.
 */
using System.Threading.Tasks;
using SharedResource = SharedResources.Resources.SharedResource;
using SharedResources.AutomationIds;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using Xamarin.Forms;
using QuabeLio.Viewmodels.Common;
using static SharedResources.Styles.SharedStyles;

namespace QuabeLio.Pages.Common
{
    public class DefaultPage : AbstractRenritoPage
    {
        public DefaultPage(INavigationService navigation, DefaultViewModel viewModel) : base(
            navigation, viewModel, true, true)
        {
            this.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.CommonHomeCare.DefaultPage.Page);
            // Content is replaced with a stack that fills the page inside a 16-unit margin, with
            // the gray background color behind the single label.
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                BackgroundColor = BackgroundGrayColor,
                Margin = 16,
                Children =
                {
                    new Label
                    {
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontSize = Device.GetNamedSize(NamedSize.Large,typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                        Text = SharedResource.TextLoginNoPermissions,
                        
                    }
                }
            };
        }

        public override Task InitializePage()
        {
            // There is nothing to load, because the page content is fixed at construction.
            return Task.CompletedTask;
        }
    }
}
