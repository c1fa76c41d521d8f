/*
 * Builds a cell for one planned comment. A header label bound to Subject sits above a body label
 * bound to Body. The two are stacked with no spacing on the shared background color.
 */
using SharedUI;
using Xamarin.Forms;

namespace QuabeLio.CustomControls.Repeaters.PlannedComments
{
    public class PlannedCommentCell : StackLayout
    {
        public PlannedCommentCell()
        {
            Spacing = 0;
            BackgroundColor = SharedResources.Styles.SharedStyles.BackgroundColor;

            var lblSubject = SharedControls.GetHeaderLabel();
            // The top padding is zero, so the subject sits directly above the body's 16-unit
            // margin instead of doubling the gap.
            lblSubject.Padding = new Thickness(16, 16, 16, 0);
            lblSubject.SetBinding(Label.TextProperty, "Subject");
            Children.Add(lblSubject);

            var lblBody = SharedControls.GetLabel();
            lblBody.Margin = new Thickness(16);
            lblBody.SetBinding(Label.TextProperty, "Body");
            Children.Add(lblBody);
        }
    }
}
