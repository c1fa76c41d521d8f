/*
 * Base class for ordinary pages. The constructor stores the view model and navigation service,
 * hooks the service's push and pop events, sets up the navigation bar and an optional NFC toolbar
 * item, and makes TopLayout the page content. Each push or pop handler ignores other pages and
 * unsubscribes after its first match, so the PagePushed and PagePopped hooks run at most once per
 * instance. Back navigation stays blocked until the page first appears. Disposal detaches the NFC
 * item's binding and then calls CleanUpPage, which disposes the view model.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using SharedCore;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedUI.Controls;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.ViewModels;
using SharedResources;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace SharedUI.Pages
{
    public abstract class AbstractRenritoPage : CustomPage, IPageLifetime, IDisposable
    {
        private const string DEBUG_TAG = "AbstractRenritoPage";

        private readonly bool allowBackButton;
        private readonly IRenritoViewModel<ISharedCore> viewModel;

        /// <summary>
        /// OnAppearing sets this each time it runs; a waiter is released once and the event resets.
        /// </summary>
        public AutoResetEvent OnPageAppearing { get; private set; } = new AutoResetEvent(false);
        /// <summary>
        /// The constructor assigns this as Content, so subclasses add their views here.
        /// </summary>
        public StackLayout TopLayout { get; } = SharedControls.GetMainLayout();

        public bool AllowNavigationBar { get; protected set; }

        private string pageTitle = string.Empty;
        /// <summary>
        /// The setter keeps Title equal to PageTitle; assigning Title directly leaves pageTitle
        /// unchanged.
        /// </summary>
        public string PageTitle
        {
            get => pageTitle;
            set
            {
                pageTitle = value;
                Title = value;
            }
        }

        private BindableToolbarItem nfcScanToolbarItem;

        protected readonly INavigationService navigation;

        // Build the page ...
        protected AbstractRenritoPage(INavigationService navigation,
                                   IRenritoViewModel<ISharedCore> viewModel,
                                   bool enableBackButton = true,
                                   bool enableNavigationBar = true)
        {
            this.viewModel = viewModel;

            this.navigation = navigation;

            // Keeps the content inside the iOS safe-area insets.
            On<iOS>().SetUseSafeArea(true);

            // The handlers compare e.Page with this and unsubscribe after the first match, so
            // until this page is pushed and popped the service holds a reference to it.
            navigation.PagePopped += AbstractRenritoPage_Popped;
            navigation.PagePushed += AbstractRenritoPage_Pushed;

            AllowNavigationBar = enableNavigationBar;
            allowBackButton = enableBackButton;

            // Hidden while the page is built; OnAppearing applies allowBackButton.
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, AllowNavigationBar);
            NavigationPage.SetBackButtonTitle(this, SharedResource.TextNavigationBack);
            BackgroundColor = SharedStyles.BackgroundGrayColor;

            // This has to run after SetHasNavigationBar, because SetNfcIcon reads that flag.
            SetNfcIcon();

            TopLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            Content = TopLayout;
        }

        public abstract Task InitializePage();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The item only exists when the bar was shown and ShowNfc was true. Clearing its
            // context and binding removes its reference to NfcManager.
            if (nfcScanToolbarItem != null)
            {
                nfcScanToolbarItem.BindingContext = null;
                nfcScanToolbarItem.RemoveBinding(BindableToolbarItem.IsVisibleProperty);
                nfcScanToolbarItem = null;
            }

            // Subclasses that override CleanUpPage should call the base version, or the view model
            // is never disposed.
            CleanUpPage();
        }

        public virtual void ForceAppearing()
        {
        }

        public virtual void ForceDisappearing()
        {
            // A non-virtual call to CustomPage's OnDisappearing, so any OnDisappearing override in
            // a subclass is skipped.
            base.OnDisappearing();
        }

        public virtual void CleanUpPage()
        {
            Logger.Info(DEBUG_TAG, $"Cleaning up {GetType().Name}");
            viewModel.Dispose();
        }

        protected virtual Task PagePushed()
        {
            return Task.CompletedTask;
        }

        protected virtual void PagePopped()
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            OnPageAppearing.Set();

            // backButtonEnabled starts false, so hardware back is swallowed until the page has
            // appeared at least once.
            backButtonEnabled = allowBackButton;

            NavigationPage.SetHasBackButton(this, allowBackButton);
        }

        /// <summary>
        /// Returns the direct parent if it is a tabbed page. Otherwise it returns the first tabbed
        /// page in NavigationStack order, or null if there is none.
        /// </summary>
        protected RenritoCustomTabbedPage ParentTabbedPage
        {
            get
            {
                if (Parent is RenritoCustomTabbedPage)
                {
                    return Parent as RenritoCustomTabbedPage;
                }

                foreach (var page in navigation.NavigationStack)
                {
                    if (page is RenritoCustomTabbedPage)
                    {
                        return page as RenritoCustomTabbedPage;
                    }
                }

                return null;
            }
        }

        private bool backButtonEnabled;
        protected override bool OnBackButtonPressed()
        {
            if (backButtonEnabled)
            {
                Logger.Info(DEBUG_TAG, $"User moving back from {GetType().Name}");
                // Returning false lets the default back navigation go ahead; returning true
                // consumes the press.
                return false;
            }

            Logger.Info(DEBUG_TAG, $"User tried to move back from {GetType().Name} while back navigation is disabled, aborting...");
            return true;
        }

        private void SetNfcIcon()
        {
            // The item is created only when the bar is shown and the view model asks for NFC.
            if (NavigationPage.GetHasNavigationBar(this) && viewModel.ShowNfc)
            {
                nfcScanToolbarItem = new BindableToolbarItem
                {
                    Text = AutomationIds.Shared.AbstractRenritoPage.NFCScanIcon,
                    Order = ToolbarItemOrder.Primary,
                    IsVisible = false
                };
                nfcScanToolbarItem.SetAutomationId(AutomationIds.Shared.AbstractRenritoPage.NFCScanIcon);
                nfcScanToolbarItem.Parent = this;
                // If SharedAppUI.Current is null, a tap does nothing.
                nfcScanToolbarItem.Command = new Command(() => { SharedAppUI.Current?.NfcIconTapped().ForgetOrThrow(nameof(SetNfcIcon)); });
                nfcScanToolbarItem.BindingContext = viewModel.NfcManager;
                // Starts hidden; from then on its visibility follows IsBackgroundNFCScanActivated
                // on NfcManager.
                nfcScanToolbarItem.SetBinding(BindableToolbarItem.IsVisibleProperty, "IsBackgroundNFCScanActivated");
                nfcScanToolbarItem.IconImageSource = SharedControls.LoadIconAsSource("\uE904", SharedStyles.NavigationBarContentColor, 24);
            }
        }

        private void AbstractRenritoPage_Pushed(object sender, NavigationEventArgs e)
        {
            if (e.Page == this)
            {
                // Unsubscribing here makes the hook fire only once. The Task that PagePushed
                // returns is not awaited.
                navigation.PagePushed -= AbstractRenritoPage_Pushed;
                Logger.Debug(DEBUG_TAG, $"Page {e.Page} as been pushed!");
                this.PagePushed();
            }
        }

        private void AbstractRenritoPage_Popped(object sender, NavigationEventArgs e)
        {
            if (e.Page == this)
            {
                navigation.PagePopped -= AbstractRenritoPage_Popped;
                Logger.Debug(DEBUG_TAG, $"Page {e.Page} as been popped!");
                this.PagePopped();
            }
        }
    }
}
