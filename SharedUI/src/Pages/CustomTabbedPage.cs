/*
 * Tabbed page that places its tabs at the bottom on Android and swaps tab icons between unfocused
 * and focused images as the selected tab changes.
 */
using SharedResources.Styles;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace SharedUI.Pages
{
    public class CustomTabbedPage : Xamarin.Forms.TabbedPage
    {
        public Color TabFocusedTextColor { get; set; } = SharedStyles.RenritoBlue;
        public Color TabUnfocusedTextColor { get; set; } = SharedStyles.PidgeonGray;

        public CustomTabbedPage()
        {
            CurrentPageChanged += CustomTabbedPage_CurrentPageChanged;
            On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
        }

        /// <summary>
        /// Resets every CustomPage child that has an unfocused image to that image, then gives the
        /// current page its focused image. Pages without those images keep their existing icon.
        /// </summary>
        private void CustomTabbedPage_CurrentPageChanged(object sender, System.EventArgs e)
        {
            foreach (Page page in Children)
            {
                if (page is CustomPage customPage
                    && customPage.UnfocusedIconImageSource != null)
                {
                    page.IconImageSource = customPage.UnfocusedIconImageSource;
                }
            }

            if (CurrentPage is CustomPage focusedCustomPage
                && focusedCustomPage.FocusedIconImageSource != null)
            {
                CurrentPage.IconImageSource = focusedCustomPage.FocusedIconImageSource;
            }
        }
    }
}
