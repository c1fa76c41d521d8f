using System;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.Logging;
using SharedUI.Navigation;
using SharedUI.Pages;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// The app's Forms Application. It owns the navigation service (the page stack, the modals and
    /// the popups), the flyout shell the service navigates in, the app state and the token the UI
    /// passes with each core request.
    /// </summary>
    public abstract class SharedAppUI : BaseAppUI, IDisposable
    {
        private const string DEBUG_TAG = nameof(SharedAppUI);

        /// <summary>
        /// The core token, kept in memory once loaded or set; AppStorage holds it across starts.
        /// </summary>
        private static string appToken;

        private readonly NavigationService navigationService;

        private SharedFlyoutPage flyoutPage;

        private AppState appState = AppState.Init;

        protected SharedAppUI(ISharedCore core) : base(core)
        {
            this.navigationService = new NavigationService();
        }

        /// <summary>
        /// The running application, or null when none is running or it is not a SharedAppUI.
        /// </summary>
        public static new SharedAppUI Current => Application.Current as SharedAppUI;

        public INavigationService NavigationService => this.navigationService;

        /// <summary>
        /// The flyout shell. Setting it hands it to the navigation service, whose page stack is the
        /// stack of the shell's detail page.
        /// </summary>
        public SharedFlyoutPage FlyoutPage
        {
            get => this.flyoutPage;
            set
            {
                if (this.flyoutPage != null)
                {
                    this.flyoutPage.DetailNavigationPageChanged -= this.FlyoutPage_DetailNavigationPageChanged;
                }

                this.flyoutPage = value;
                this.navigationService.FlyoutControls = value;

                if (this.flyoutPage != null)
                {
                    this.flyoutPage.DetailNavigationPageChanged += this.FlyoutPage_DetailNavigationPageChanged;
                }
            }
        }

        /// <summary>
        /// True between OnSleep and OnResume, while the app is in the background.
        /// </summary>
        public bool IsSleeping { get; private set; }

        /// <summary>
        /// Raised with the new state each time AppState changes.
        /// </summary>
        public event EventHandler<AppState> AppStateChangedEvent;

        public AppState AppState
        {
            get => this.appState;
            set
            {
                if (this.appState == value)
                {
                    return;
                }

                Logger.Info(DEBUG_TAG, $"AppState changed from {this.appState} to {value}");
                this.appState = value;
                this.AppStateChangedEvent?.Invoke(this, value);
            }
        }

        /// <summary>
        /// The token to pass with core requests. The one kept in memory is used unless
        /// useCachedToken is false or none is kept yet; then it is read from AppStorage.
        /// </summary>
        public static async Task<string> AppToken(bool useCachedToken = true)
        {
            if (!useCachedToken || string.IsNullOrEmpty(appToken))
            {
                appToken = await AppStorage.LoadToken();
            }

            return appToken;
        }

        /// <summary>
        /// Keeps a new token in memory, for example right after registration stored it.
        /// </summary>
        public static void SetAppToken(string token)
        {
            appToken = token;
        }

        /// <summary>
        /// Checkpoint before the UI switches pages: returns once the main thread has run the work
        /// queued before it, so the switch (and a UI test driving it) starts from a settled screen.
        /// </summary>
        public static Task TestGurka()
        {
            return Device.InvokeOnMainThreadAsync(() => { });
        }

        /// <summary>
        /// The user tapped the NFC icon of a page's navigation bar.
        /// </summary>
        public abstract Task NfcIconTapped();

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && this.flyoutPage != null)
            {
                this.flyoutPage.DetailNavigationPageChanged -= this.FlyoutPage_DetailNavigationPageChanged;
            }
        }

        protected override void OnSleep()
        {
            this.IsSleeping = true;
            base.OnSleep();
        }

        protected override void OnResume()
        {
            this.IsSleeping = false;
            base.OnResume();
        }

        /// <summary>
        /// A replaced detail navigation page is disposed, so it stops handling the app's modal
        /// events beside the page that took its place.
        /// </summary>
        private void FlyoutPage_DetailNavigationPageChanged(object sender, DetailNavigationPageChangedEventArgs e)
        {
            if (e.OldCustomNavigationPage != null && e.OldCustomNavigationPage != e.NewCustomNavigationPage)
            {
                e.OldCustomNavigationPage.Dispose();
            }
        }
    }
}
