/*
 * Flyout layout controls: the flyout page, the detail navigation page, and the flags for whether
 * the flyout is shown and whether its gestures are enabled.
 */
using SharedUI.Pages;
using Xamarin.Forms;

namespace SharedUI.Navigation
{
    public interface IFlyoutControls
    {
        Page Flyout { get; set; }
        CustomNavigationPage Detail { get; set; }

        bool IsPresented { get; set; }
        bool IsGestureEnabled { get; set; }
    }
}
