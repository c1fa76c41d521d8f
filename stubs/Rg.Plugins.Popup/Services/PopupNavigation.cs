// Stands in for Rg.Plugins.Popup.Services.PopupNavigation (Rg.Plugins.Popup 2.x): the one popup navigation of the app.
using System;
using Rg.Plugins.Popup.Contracts;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        private static readonly Lazy<PopupNavigationImpl> instance = new Lazy<PopupNavigationImpl>(() => new PopupNavigationImpl());

        public static IPopupNavigation Instance => instance.Value;

        internal static PopupNavigationImpl Implementation => instance.Value;
    }
}
