/*
 * Lists planned activities on a gray background and expands or collapses an activity's details
 * each time its row is tapped.
 */
using SharedResources.Styles;
using SharedUI.Helpers;
using SharedUI.Controls.Repeaters.SimpleTextRepeater;
using Xamarin.Forms;
using static SharedUI.SharedControls;
using static SharedResources.Styles.SharedStyles;
using SharedUI.Controls.Repeaters;

namespace QuabeLio.CustomControls.Repeaters.PlannedActivities
{
    /// <summary>
    /// The base constructor value is passed straight to RenritoRepeater; its meaning lies there.
    /// </summary>
    internal class PlannedActivityRepeater : RenritoRepeater<PlannedActivityCell, PlannedActivityItem>
    {
        public PlannedActivityRepeater() : base(8)
        {
            BackgroundColor = SharedStyles.BackgroundGrayColor;
            ItemTapped += PlannedActivityRepeater_ItemTapped;
        }

        private void PlannedActivityRepeater_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps on items that are not a PlannedActivityItem are ignored. For the others
            // ShowDetails flips, and the cell's binding then shows or hides its details section.
            var item = e.Item as PlannedActivityItem;
            if (item != null) item.ShowDetails = !item.ShowDetails;
        }
    }
}
