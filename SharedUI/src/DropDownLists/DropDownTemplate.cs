/*
 * Plain drop-down header: a title label in a star-sized first column, followed by the inherited
 * status icons. The label is added before AddStatusIcon so that the icons take column 1, and a tap
 * needs no extra handling beyond the base class.
 */
using SharedResources.Styles;
using Xamarin.Forms;

namespace SharedUI.DropDownLists
{
    public class DropDownTemplate : AbstractDropDownTemplate
    {
        internal Label TextLabel { get; private set; }

        public DropDownTemplate(string title)
        {
            ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(5, GridUnitType.Star)
            });
            
            TextLabel = SharedControls.GetLabel(title);
            TextLabel.Margin = SharedStyles.GetThickness16(false, true, false, true);
            TextLabel.TextColor = SharedStyles.PrimaryTextColor;
            TextLabel.HorizontalTextAlignment = TextAlignment.Start;
            TextLabel.HorizontalOptions = LayoutOptions.Start;

            Children.Add(TextLabel, 0, 0);

            AddStatusIcon();
        }

        protected override void OnTapped()
        {
        }
    }
}
