/*
 * A repeater that fills the available vertical space on the grey background and shows ActivityItem
 * entries, creating a new ActivityCell for each item through its ItemTemplate.
 */
using SharedUI.Controls.Repeaters;
using Xamarin.Forms;
using static SharedResources.Styles.SharedStyles;

namespace QuabeLio.CustomControls.Repeaters.Activities
{
    class ActivityRepeater : RenritoRepeater<ActivityCell, ActivityItem>
    {
        #region Constructors

        public ActivityRepeater() : base(1)
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = BackgroundGrayColor;

            ItemTemplate = new DataTemplate(() => new ActivityCell());
        }

        #endregion
    }
}
