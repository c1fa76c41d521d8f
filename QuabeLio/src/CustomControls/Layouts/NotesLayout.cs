/*
 * Wraps a single ImageButtonWithInformation, built from the client-notes image and the notes
 * button text, in a RoundFrame. The button is exposed as NotesButton so callers can attach their
 * own tap handling; the frame adds none of its own.
 */
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Controls.Buttons;
using SharedUI.Helpers;
using Xamarin.Forms;

namespace QuabeLio.CustomControls.Layouts
{
    public class NotesLayout : RoundFrame
    {
        public NotesLayout()
        {
            NotesButton = new ImageButtonWithInformation(image: new Image() { Source = SharedUI.SharedControls.LoadImageSource(QuabeLio.Appearance.DalviDexImages.ClientNotes) }, information: SharedResources.Resources.SharedResource.ButtonNotes, true);
            // The automation id goes on the button, not on the enclosing frame.
            NotesButton.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.TimeAndAttendance.BaseClientActivityPage.OpenNotesButton);
            
            Content = NotesButton;
        }

        public ImageButtonWithInformation NotesButton { get; }
    }
}
