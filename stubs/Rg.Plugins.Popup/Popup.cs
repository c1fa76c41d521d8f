// Stands in for Rg.Plugins.Popup.Popup (Rg.Plugins.Popup 2.x, Android part): starts popups in the activity and gives them the back button first.
using System;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    /// <summary>
    /// The Android entry points of the library. The context is typed loosely (object) so that this library
    /// needs no Android assembly; callers pass the activity.
    /// </summary>
    public static class Popup
    {
        internal static object Context { get; private set; }

        public static void Init(object context)
        {
            Context = context;
            PopupNavigation.Implementation.OnInitialized();
        }

        /// <summary>
        /// The back button goes to the top popup first: unless the popup keeps it (OnBackButtonPressed returns
        /// true) the popup is closed. With no popup open the handler runs. Returns whether a popup took it.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            PopupPage lastPage = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (lastPage != null)
            {
                bool isPreventClose = lastPage.SendBackButtonPressed();
                if (!isPreventClose)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await PopupNavigation.Instance.RemovePageAsync(lastPage);
                    });
                }
                return true;
            }

            backPressedHandler?.Invoke();
            return false;
        }
    }
}
