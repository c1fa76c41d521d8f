/*
 * A tabbed page whose title follows the selected tab's PageTitle, with swiping between tabs turned
 * off on Android. Its appearing and disappearing hooks pass lifecycle calls on to
 * AbstractRenritoPage tabs, and each appearance signals OnPageAppearing for any thread waiting on
 * it. ExchangePage replaces a tab at the same position, disposes the old page and selects the new
 * one.
 */
using System;
using System.Threading;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace SharedUI.Pages
{
    public class RenritoCustomTabbedPage : CustomTabbedPage
    {
        /// <summary>
        /// An AutoResetEvent lets one waiting thread through per Set and then resets, so each
        /// appearance releases one waiter rather than leaving a flag raised.
        /// </summary>
        public AutoResetEvent OnPageAppearing { get; private set; } = new AutoResetEvent(false);

        public RenritoCustomTabbedPage()
        {
            NavigationPage.SetHasNavigationBar(this, true);
            NavigationPage.SetBackButtonTitle(this, SharedResource.TextNavigationBack);

            // Tabs that are not AbstractRenritoPage leave the previous title in place.
            this.CurrentPageChanged += this.RenritoCustomTabbedPage_CurrentPageChanged;
            // With swipe paging off on Android, tabs change only by tapping the tab bar.
            this.On<Android>()?.SetIsSwipePagingEnabled(false);
            this.SetAutomationId(AutomationIds.Shared.RenritoCustomTabbedPage.Page);
            this.BarBackgroundColor = SharedStyles.TabbarBackgroundColor;
            this.SelectedTabColor = SharedStyles.RenritoBlue;
            this.UnselectedTabColor = SharedStyles.PidgeonGray;
        }

        void RenritoCustomTabbedPage_CurrentPageChanged(object sender, EventArgs e)
        {
            var pageTabbed = (Xamarin.Forms.TabbedPage)sender;
            if (pageTabbed.CurrentPage is AbstractRenritoPage currentPage)
            {
                pageTabbed.Title = currentPage.PageTitle;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // On Android the current tab is told to appear by this page's OnAppearing.
            if (Device.RuntimePlatform == Device.Android)
            {
                this.AndroidForceAppearing();
            }

            // Signalled last, so a waiter resumes only after the Android forcing has run.
            this.OnPageAppearing.Set();
        }

        private void AndroidForceAppearing()
        {
            if (this.CurrentPage is AbstractRenritoPage page)
            {
                page.ForceAppearing();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Every AbstractRenritoPage child is told to disappear, not just the selected one.
            foreach (Page child in this.Children)
            {
                if (child is AbstractRenritoPage page)
                {
                    page.ForceDisappearing();
                }
            }
        }

        public void ExchangePage(AbstractRenritoPage oldPage, AbstractRenritoPage newPage)
        {
            // Runs on the main thread and returns to the caller before the swap is done. If
            // oldPage is not a child, the tabs stay unchanged, although nothing is disposed
            // either.
            Device.BeginInvokeOnMainThread(() =>
            {
                bool tabContainsOldPage = this.Children.Contains(oldPage);

                if (tabContainsOldPage)
                {
                    int oldPageIndex = this.Children.IndexOf(oldPage);
                    oldPage.Dispose();
                    // Inserting first shifts the old page one place right. With the old page at
                    // index 2, the new page goes to 2, the old one moves to 3, and RemoveAt(3)
                    // removes it.
                    this.Children.Insert(oldPageIndex, newPage);
                    this.Children.RemoveAt(oldPageIndex + 1);
                    this.SelectedItem = this.Children[oldPageIndex];
                }
            });
        }

        /// <summary>
        /// Runs on the caller's thread, unlike the overload above. An index outside the children
        /// throws, and a child that is not an AbstractRenritoPage leaves the tabs unchanged.
        /// </summary>
        public void ExchangePage(int oldPageIndex, AbstractRenritoPage newPage)
        {
            if (this.Children[oldPageIndex] is AbstractRenritoPage oldPage)
            {
                oldPage.Dispose();
                // Removing before inserting leaves the new page at the same index the old page
                // had.
                this.Children.RemoveAt(oldPageIndex);
                this.Children.Insert(oldPageIndex, newPage);
                this.SelectedItem = this.Children[oldPageIndex];
            }
        }
    }
}
