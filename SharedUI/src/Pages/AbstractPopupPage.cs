/*
 * Base class for popup pages that the user cannot dismiss by tapping the background or pressing
 * back. Disposing one wakes a thread waiting on WaitForPageToPop and then runs the subclass's
 * CleanUpPage.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using SharedCore.Logging;
using SharedUI.Helpers;
using SharedResources.AutomationIds;

namespace SharedUI.Pages
{
    public abstract class AbstractPopupPage : PopupPage, IPageLifetime, IDisposable
    {
        private const string DEBUG_TAG = "AbstractPopupPage";

        /// <summary>
        /// An AutoResetEvent releases one waiting thread per Set and then resets itself, so each
        /// disposal wakes at most one waiter.
        /// </summary>
        public readonly AutoResetEvent WaitForPageToPop = new AutoResetEvent(false);

        protected AbstractPopupPage(string customAutomationId)
        {
            CloseWhenBackgroundIsClicked = false;

            // A null, empty or whitespace-only id falls back to the shared popup id.
            if (string.IsNullOrWhiteSpace(customAutomationId))
            {
                this.SetAutomationId(AutomationIds.Shared.AbstractPopupPage.PopupPage);
            }
            else
            {
                this.SetAutomationId(customAutomationId);
            }
        }

        public abstract Task InitializePage();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Logger.Info(DEBUG_TAG, $"Disposing...");
            // Dispose(false) only logs; it neither signals the event nor runs cleanup.
            if (disposing)
            {
                WaitForPageToPop.Set();
                CleanUpPage();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            Logger.Info(DEBUG_TAG, $"User tried to move back from {GetType().Name}, not allowed, aborting...");
            // Returning true marks the press as handled, so the popup stays open.
            return true;
        }

        public abstract void CleanUpPage();
    }
}
