/*
 * Wraps a planned-comment repeater in a transparent rounded frame with margins of 16 at the sides
 * and 8 at top and bottom. The list passed in becomes the repeater's ItemsSource directly.
 */
using SharedCore.Model;
using SharedUI.Controls;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using QuabeLio.CustomControls.Repeaters.PlannedComments;
using Xamarin.Forms;

namespace QuabeLio.CustomControls.Layouts
{
    public class PlannedClientActivityCommentsLayout : RoundFrame
    {
        public PlannedClientActivityCommentsLayout(ConcurrentObservableList<PlannedClientActivityComment> itemSource)
        {
            var comments = new PlannedCommentRepeater
            {
                ItemsSource = itemSource
            };
            Content = comments;
            BackgroundColor = Color.Transparent;
            Margin = new Thickness(16, 8, 16, 8);
        }
    }
}
