/*
 * Base for the segment rows: it sets the shared background, padding, spacing and a 48 minimum
 * height. It also follows its own property changes so that IsEnabled is shown through opacity.
 */
using System.ComponentModel;
using SharedResources.Styles;
using Xamarin.Forms;

namespace SharedUI.Controls.InformationSegments
{
    public abstract class AbstractSegment : CommandGridLayout
    {
        protected AbstractSegment()
        {
            BackgroundColor = SharedStyles.BackgroundColor;
            Padding = SharedStyles.GetThickness16();
            ColumnSpacing = 16;
            RowSpacing = 0;
            MinimumHeightRequest = 48;
            PropertyChanged += AbstractSegment_PropertyChanged;

        }

        void AbstractSegment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsEnabled changes are handled. Re-enabling restores full opacity, so the state
            // toggles both ways.
            if (e.PropertyName == nameof(IsEnabled))
            {
                if (IsEnabled)
                {
                    Opacity = 1;
                }
                else
                {
                    Opacity = 0.5;
                }
            }
        }
    }
}
