/*
 * Puts a single image button, showing the ClocksAndLeaves image and the shared times caption,
 * inside a rounded frame and gives it its automation id. The button is exposed through a get-only
 * property so the hosting page can add its own click handling.
 */
using SharedResources.AutomationIds;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Controls.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SharedUI.Helpers;
using static QuabeLio.Appearance.DalviDexImages;

namespace QuabeLio.CustomControls.Layouts
{
    public class SpecifiedTimesLayout : RoundFrame
    {
        public SpecifiedTimesLayout()
        {
            SpecifiedTimesButton = new ImageButtonWithInformation(
                        new Image
                        {
                            Source = SharedControls.LoadImageSource(ClocksAndLeaves)
                        },
                        SharedResources.Resources.SharedResource.ButtonTimes,
                        false);

            AutomationExtension.SetAutomationId(SpecifiedTimesButton, AutomationIds.HomeCare.TimeAndAttendance.BaseClientActivityPage.SpecifiedTimesButton);

            Content = SpecifiedTimesButton;
        }

        public ImageButtonWithInformation SpecifiedTimesButton { get; }
    }
}
