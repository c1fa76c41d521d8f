/*
 * Wraps FlyoutPage so that Detail is always a CustomNavigationPage and changes to the flyout or
 * the detail raise events. Assigning a new flyout page gives it a hamburger icon, an automation id
 * and a fixed title, then raises MasterPageChanged. Assigning Detail raises the internal
 * DetailNavigationPageChanged event with the old and new navigation pages. The constructor wraps
 * the first detail page in a CustomNavigationPage. Each OnAppearing signals an AutoResetEvent that
 * other threads can wait on.
 */
using SharedResources.AutomationIds;
using SharedUI.Navigation;
using SharedUI.Helpers;
using System;
using Xamarin.Forms;
using System.Threading;

namespace SharedUI.Pages
{
    /// <summary>
    /// Carries the detail navigation pages from before and after a Detail assignment; the old one
    /// is null when the previous Detail was not a CustomNavigationPage.
    /// </summary>
    public class DetailNavigationPageChangedEventArgs : EventArgs{

        public CustomNavigationPage OldCustomNavigationPage { get; }
        public CustomNavigationPage NewCustomNavigationPage { get; }

        internal DetailNavigationPageChangedEventArgs(CustomNavigationPage oldNavigationPage, CustomNavigationPage newNavigationPage)
        {
            OldCustomNavigationPage = oldNavigationPage;
            NewCustomNavigationPage = newNavigationPage;
        }
    }

    public class SharedFlyoutPage : FlyoutPage, IFlyoutControls
    {
        public event EventHandler<Page> MasterPageChanged;
        internal event EventHandler<DetailNavigationPageChangedEventArgs> DetailNavigationPageChanged;

        /// <summary>
        /// Declared with new, so only references typed as SharedFlyoutPage use this setter;
        /// assigning through a FlyoutPage reference skips the icon, title and event.
        /// </summary>
        public new Page Flyout
        {
            get => base.Flyout;
            set
            {
                // Assigning the page that is already set does nothing and raises no event.
                if(base.Flyout != value)
                {
                    base.Flyout = value;
                    base.Flyout.IconImageSource = SharedControls.LoadIconAsSource("\uE998", SharedResources.Styles.SharedStyles.NavigationBarContentColor, 24d);
                    base.Flyout.IconImageSource.SetAutomationId(AutomationIds.Shared.SharedFlyoutMenuPage.HamburgerButton);
                    // Overwrites any title the page already had, including the "Menu" default set
                    // in the constructor.
                    base.Flyout.Title = "Master";
                    MasterPageChanged?.Invoke(this, value);
                }
            }
        }

        public new CustomNavigationPage Detail
        {
            get
            {
                // Throws when the base Detail holds some other page type, for example one assigned
                // through a FlyoutPage reference.
                if (!(base.Detail is CustomNavigationPage customNavigationPage))
                {
                    throw new Exception($"{nameof(Detail)} must be of type {nameof(CustomNavigationPage)}");
                }
                return customNavigationPage;
            }
            set
            {
                // The arguments are built before the assignment so they capture the outgoing page;
                // the as-cast gives null instead of throwing.
                var eventArgs = new DetailNavigationPageChangedEventArgs(base.Detail as CustomNavigationPage, value);
                base.Detail = value;
                DetailNavigationPageChanged?.Invoke(this, eventArgs);

            }
        }

        /// <summary>
        /// Starts unsignalled. Each Set releases one waiting thread and then resets; if nobody is
        /// waiting, the signal stays until the next WaitOne.
        /// </summary>
        public AutoResetEvent OnPageAppearing { get; private set; } = new AutoResetEvent(false);

        protected SharedFlyoutPage(Page flyoutMenu, Page initialDetailPage) : base()
        {
            if (string.IsNullOrEmpty(flyoutMenu.Title))
            {
                flyoutMenu.Title = "Menu";
            }
            Flyout = flyoutMenu;
            Detail = new CustomNavigationPage(initialDetailPage);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            OnPageAppearing.Set();
        }

        /// <summary>
        /// These explicit implementations forward to FlyoutPage's own IsPresented and
        /// IsGestureEnabled.
        /// </summary>
        bool IFlyoutControls.IsPresented { get => IsPresented; set => IsPresented = value; }
        bool IFlyoutControls.IsGestureEnabled { get => IsGestureEnabled; set => IsGestureEnabled = value; }
    }
}
