/*
 * Navigation page with the app's bar colours that logs navigation and disposes pages as they
 * leave. It disposes IDisposable pages that are popped or removed by a pop-to-root, and
 * IDisposable modals reported by SharedAppUI.Current. The constructor subscribes to
 * SharedAppUI.Current's modal events, so Current must be set before construction. Dispose
 * unsubscribes from the same object.
 */
using System;
using SharedCore;
using SharedCore.Logging;
using Xamarin.Forms;

namespace SharedUI.Pages
{
    public class CustomNavigationPage : NavigationPage, IDisposable
    {
        const string DEBUG_TAG = "CustomNavigationPage";


        public CustomNavigationPage(Page content) : base(content)
        {
            BarBackgroundColor = SharedResources.Styles.SharedStyles.NavigationBarBackgroundColor;
            BarTextColor = SharedResources.Styles.SharedStyles.NavigationBarTextColor;

            Popped += OnPopped;
            Pushed += OnPushed;
            PoppedToRoot += OnPoppedToRoot;

            // Throws NullReferenceException if SharedAppUI.Current is null at this point.
            SharedAppUI.Current.ModalPopped += CustomNavigationPage_ModalPopped;
            SharedAppUI.Current.ModalPushed += CustomNavigationPage_ModalPushed;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Popped -= OnPopped;
                Pushed -= OnPushed;
                PoppedToRoot -= OnPoppedToRoot;

                // This must be the same SharedAppUI.Current instance as at construction, or the
                // handlers stay attached to the old one.
                SharedAppUI.Current.ModalPopped -= CustomNavigationPage_ModalPopped;
                SharedAppUI.Current.ModalPushed -= CustomNavigationPage_ModalPushed;
            }
        }

        void OnPopped(object sender, NavigationEventArgs e)
        {
            Logger.Info(DEBUG_TAG, $"Popped Page: {e.Page}");
            // Disposing a popped AbstractRenritoPage also disposes its view model, so that page
            // instance must not be pushed again.
            if (e.Page is IDisposable page)
            {
                page.Dispose();
            }
        }

        void OnPushed(object sender, NavigationEventArgs e)
        {
            Logger.Info(DEBUG_TAG, $"Pushed Page: {e.Page}");
        }

        void OnPoppedToRoot(object sender, NavigationEventArgs e)
        {
            Logger.Info(DEBUG_TAG, $"Popped to Root page: {e.Page}");
            // Only PoppedToRootEventArgs lists the removed pages. e.Page is the root, which stays
            // on the stack and is not disposed.
            if (e is PoppedToRootEventArgs args)
            {
                foreach (var item in args.PoppedPages)
                {
                    Logger.Info(DEBUG_TAG, $"Popped Page: {item}");
                    if (item is IDisposable page)
                    {
                        page.Dispose();
                    }
                }
            }
        }

        private void CustomNavigationPage_ModalPushed(object sender, ModalPushedEventArgs e)
        {
            Logger.Info(DEBUG_TAG, $"Pushed ModalPage: {e.Modal}");
        }

        private void CustomNavigationPage_ModalPopped(object sender, ModalPoppedEventArgs e)
        {
            Logger.Info(DEBUG_TAG, $"Popped ModalPage: {e.Modal}");
            // The handler sits on the app, so any IDisposable modal popped anywhere is disposed
            // here, including ones not pushed through this page.
            if (e.Modal is IDisposable modal)
            {
                modal.Dispose();
            }
        }
    }
}
