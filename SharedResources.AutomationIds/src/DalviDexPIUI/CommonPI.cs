/*
 * Groups the identifier strings for parts common to the DalviDexPI screens: a flyout menu that
 * inherits every shared flyout id and adds one button, and a holder for a single popup id.
 */
namespace SharedResources.AutomationIds.DalviDexPIUI
{
    public class CommonPI
    {
        public FlyoutMenuPage FlyoutMenuPage { get; } = new FlyoutMenuPage();
        public JarJar JarJar { get; } = new JarJar();
    }

    public class FlyoutMenuPage : SharedResources.AutomationIds.SharedUI.SharedFlyoutMenuPage
    {
        public string HelpAFriendButton => "com.renrito.Id.HelpAFriendButton";
    }

    public class JarJar
    {
        public string OngoingProcessPopup => "com.renrito.Id.OngoingProcessPopup";
    }
}
