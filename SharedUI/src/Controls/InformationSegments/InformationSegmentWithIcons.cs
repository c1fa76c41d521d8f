/*
 * Builds a one-row grid with a leading icon, wrapping text and a trailing icon, on top of the
 * multi-line segment. Both constructors start Icon and OptionalIcon as empty images. CreateSegment
 * then defines the columns as Auto, Star and Auto, swaps in images loaded from any sources it is
 * given, and places the three views in columns 0, 1 and 2. The second constructor takes a
 * ready-made Image for the leading icon instead of a source.
 */
using Xamarin.Forms;

namespace SharedUI.Controls.InformationSegments
{
    public class InformationSegmentWithIcons : InformationSegmentWithMultipleLines
    {
        #region Public Properties

        public Image Icon { get; set; }

        public Image OptionalIcon { get; set; }

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// An icon that is not given is an empty image, so its column stays in the grid.
        /// </summary>
        public InformationSegmentWithIcons(string information, ImageSource icon = null, ImageSource optionalIcon = null) : base(information)
        {
            Icon = new Image();
            OptionalIcon = new Image();
            CreateSegment(icon, optionalIcon);
        }

        public InformationSegmentWithIcons(string information, Image icon, ImageSource optionalIcon = null) : base(information)
        {
            // A null image falls back to an empty one, so Children.Add always gets a view.
            Icon = icon ?? new Image();
            OptionalIcon = new Image();
            // Passes null for the icon so that CreateSegment keeps the given Image instead of
            // replacing it.
            CreateSegment(null, optionalIcon);
        }

        #endregion Public Constructors

        #region Private Methods

        private void CreateSegment(ImageSource icon, ImageSource optionalIcon)
        {
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Star)
                }
            };

            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition
                {
                    // The Auto side columns shrink to the width of their icons, and the Star
                    // column gives the text whatever width is left.
                    Width = new GridLength(1, GridUnitType.Auto)
                },
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                },
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Auto)
                }
            };

            // Loading happens before the Children.Add calls, so the views placed in the grid are
            // the loaded images, not the empty ones.
            if (icon != null)
            {
                Icon = SharedControls.LoadIconAsImage(icon);
            }
            if (optionalIcon != null)
            {
                OptionalIcon = SharedControls.LoadIconAsImage(optionalIcon);
            }

            Children.Add(Icon, 0, 0);
            Children.Add(Information, 1, 0);
            Children.Add(OptionalIcon, 2, 0);
        }

        #endregion Private Methods
    }
}
