using SharedResources.Styles;
using SharedUI.Pages;
using Xamarin.Forms;

namespace QuabeLio.Pages.Common.Flyout
{
    public class HomeCareFlyoutPage : SharedFlyoutPage
    {
        /// <summary>
        /// The base constructor wraps the initial detail page in a CustomNavigationPage, whose
        /// bar is coloured below.
        /// </summary>
        public HomeCareFlyoutPage(Page flyoutMenu, Page initialDetailPage) : base(flyoutMenu, initialDetailPage)
        {
            // Sets the shared theme colour before the bar is coloured from shared styles.
            SharedStyles.AppThemeColor = SharedStyles.RenritoBlue;
            Detail.BarBackgroundColor = SharedStyles.NavigationBarBackgroundColor;
        }
    }
}
