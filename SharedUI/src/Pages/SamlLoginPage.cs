/*
 * Shows a login web page inside a modal page and steers what the WebView may navigate to. The
 * constructor clears cookies through the platform's IClearCookies service, builds a grid holding
 * the WebView and hooks its Navigating event. The URL itself is loaded only when the page is first
 * pushed, and a flag stops later pushes from reloading it. In the handler, URLs starting with the
 * app's scheme are sent to the core as a parse request and are not awaited. Other URLs that don't
 * start with "http" are cancelled, rewritten by CallbackHelper and passed to the system launcher;
 * if the launch fails, the WebView steps back and an alert is shown.
 */
using SharedCore.Device;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Response;
using System;
using System.Threading.Tasks;
using SharedResources.AutomationIds;
using SharedUI.Navigation;
using SharedUI.Helpers;
using SharedUI.ViewModels;
using Xamarin.Forms;

namespace SharedUI.Pages
{
    public class SamlLoginPage : AbstractRenritoModalPage
    {
        private const string DEBUG_TAG = nameof(SamlLoginPage);

        private readonly WebView ServiceProviderWebView;
        private readonly string ServiceProviderUrl;
        private readonly string scheme;

        /// <summary>
        /// Set on the first PagePushed, so a later PagePushed does not assign Source again and
        /// restart the page the user is on.
        /// </summary>
        private bool serviceProviderUrlHasBeenSet = false;

        public SamlLoginPage(INavigationService navigation, SamlLoginViewModel viewModel, string serviceProviderUrl, string scheme) : 
            base(navigation, viewModel, true, true)
        {
            PageTitle = SharedResources.Resources.SharedResource.TextLoginPageTitle;
            this.SetAutomationId(AutomationIds.Shared.SamlLoginPage.Page);
            // Runs before the WebView exists or has a source, so the first load happens after the
            // cookie clear has been requested.
            DependencyService.Get<IClearCookies>().Clear();
            ServiceProviderUrl = serviceProviderUrl;
            this.scheme = scheme;
            var grid = SharedControls.GetGrid();
            grid.BackgroundColor = SharedResources.Styles.SharedStyles.BackgroundGrayColor;
            ServiceProviderWebView = new WebView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Hooked before any Source is set, so the very first navigation also passes through
            // the handler.
            ServiceProviderWebView.Navigating += ServiceProviderWebView_Navigating;
            grid.Children.Add(ServiceProviderWebView, 0, 0);
            Content = grid;
        }

        private async void ServiceProviderWebView_Navigating(object sender, WebNavigatingEventArgs navigatingEvent)
        {
            string urlToNavigate = navigatingEvent.Url;
            Logger.Info(DEBUG_TAG, $@"Try to navigate to Url: {urlToNavigate}", nameof(ServiceProviderWebView_Navigating));

            if(!string.IsNullOrEmpty(urlToNavigate) && urlToNavigate.StartsWith(scheme))
            {
                ParseInterAppCommUrlRequest parseInterAppCommUrlRequest = new ParseInterAppCommUrlRequest()
                {
                    InterAppUrl = urlToNavigate
                };
                // The parse request's task is handed to ForgetOrThrow instead of being awaited, so
                // the handler returns at once.
                SharedAppUI.Core.ProcessRequest<ParseInterAppCommUrlRequest, ParseInterAppCommUrlResponse>(parseInterAppCommUrlRequest).ForgetOrThrow(nameof(ServiceProviderWebView_Navigating));
            }

            else if (!string.IsNullOrEmpty(urlToNavigate) && !urlToNavigate.StartsWith("http"))
            {
                // Cancel must be set before the first await, while the event is still being
                // raised; setting it afterwards would come too late.
                navigatingEvent.Cancel = true;
                var navigationUri = new Uri(CallbackHelper.HandleSupportedAppLinkCallbacks(urlToNavigate, scheme + "://"));
                Logger.Info(DEBUG_TAG, $@"Try to navigate to custom Url: {navigationUri}", nameof(ServiceProviderWebView_Navigating));
                try
                {
                    await SharedEssentials.GetLauncher.OpenAsync(navigationUri);
                }
                catch (Exception ex)
                {
                    Logger.Debug(DEBUG_TAG, $@"Exception {ex}", nameof(ServiceProviderWebView_Navigating));
                    Logger.Info(DEBUG_TAG, $@"Failed to open Uri: {navigationUri}", nameof(ServiceProviderWebView_Navigating));
                    // GoBack is only called when the WebView has history to return to.
                    if (ServiceProviderWebView.CanGoBack)
                    {
                        ServiceProviderWebView.GoBack();
                    }
                    // navigation is the navigation service held by the base page.
                    await navigation.ShowAlert(SharedResources.Resources.SharedResource.TextUnableToOpenDeepLink);
                }
                
            }   
        }

        /// <summary>
        /// Nothing is loaded here; the URL is assigned in PagePushed.
        /// </summary>
        public override Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing", "InitializePage");

            return Task.CompletedTask;
        }

        protected override Task PagePushed()
        {
            if (!serviceProviderUrlHasBeenSet)
            {
                ServiceProviderWebView.Source = ServiceProviderUrl;
                serviceProviderUrlHasBeenSet = true;
            }
            return base.PagePushed();
        }
    }
}
