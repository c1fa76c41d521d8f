// Stands in for Rg.Plugins.Popup.Events.PopupNavigationEventArgs (Rg.Plugins.Popup 2.x): the popup pushed or popped.
using System;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page, bool isAnimated)
        {
            this.Page = page;
            this.IsAnimated = isAnimated;
        }

        public PopupPage Page { get; }

        public bool IsAnimated { get; }
    }
}
