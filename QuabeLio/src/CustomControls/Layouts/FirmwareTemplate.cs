/*
 * Lays out one firmware entry as a grid of four rows and two columns. The star-width left column
 * stacks the versions grid, a small spacer, the name and the description. A fixed 48-unit right
 * column holds both action buttons, which share one cell spanning every row and start hidden.
 * Callers choose which button to show through IsVisible; if both are shown, they overlap. The
 * labels and buttons are exposed as read-only properties for the caller to fill and wire up.
 */
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls;
using VelriVex.CustomControls;
using QuabeLio.CustomControls.Grids;
using Xamarin.Forms;

namespace QuabeLio.CustomControls.Layouts
{
    class FirmwareTemplate : CommandGridLayout
    {
        public FirmwareTemplate()
        {
            BackgroundColor = SharedStyles.BackgroundColor;

            RowSpacing = 0.0;
            Padding = new Thickness(16, 16, 16, 16);

            RowDefinitionCollection rows = new RowDefinitionCollection();

            // Row 0, which holds the versions grid, is star-sized, so it gets whatever height the
            // auto rows leave over.
            rows.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Star) });
            // Rows 1 to 3 size to their content while row 0 takes the rest, so the spacer, Name
            // and Description each get the height they need.
            rows.Add(new RowDefinition() { Height = GridLength.Auto });
            rows.Add(new RowDefinition() { Height = GridLength.Auto });
            rows.Add(new RowDefinition() { Height = GridLength.Auto });

            RowDefinitions = rows;

            ColumnDefinitionCollection cols = new ColumnDefinitionCollection();

            cols.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });
            // A fixed width of 48 keeps the button column the same size whatever the text in the
            // left column.
            cols.Add(new ColumnDefinition() { Width = new GridLength(48, GridUnitType.Absolute) });

            ColumnDefinitions = cols;
            Versions = new SoftwareBootloaderVersionsGrid();
            
            // Name does not wrap, and Description is cut off at its end, so each stays on a single
            // line.
            Name = new Label() { TextColor = SharedStyles.SecondaryTextColor, FontSize = SharedStyles.GetFontSize(NamedSize.Small, typeof(Label) ), LineBreakMode = LineBreakMode.NoWrap };
            Description = new Label() { TextColor = SharedStyles.SecondaryTextColor, FontSize = SharedStyles.GetFontSize(NamedSize.Small, typeof(Label) ), LineBreakMode = LineBreakMode.TailTruncation };
                        
            RemoveButton = new RenritoImageButton(string.Empty, string.Empty, icon:SharedControls.LoadIconAsSource("\ue94b"), iconHeight: 24) { IsVisible = false, VerticalOptions = LayoutOptions.Center};
            DownloadButton = new RenritoImageButton(string.Empty, string.Empty, icon: SharedControls.LoadIconAsSource("\ue97d"), iconHeight: 24) { IsVisible = false, VerticalOptions = LayoutOptions.Center };

            // The arguments are left, right, top, bottom, with right and bottom exclusive, so (0,
            // 1, 0, 1) means column 0, row 0.
            Children.Add(Versions, 0, 1, 0, 1);
            Children.Add(SharedControls.GetSpacerSmall(), 0, 1, 1, 2);
            Children.Add(Name, 0, 1, 2, 3);
            Children.Add(Description, 0, 1, 3, 4);

            // Top 0 and bottom 4 span all four rows, so each button is centered vertically against
            // the whole entry.
            Children.Add(RemoveButton, 1, 2, 0, 4);
            Children.Add(DownloadButton, 1, 2, 0, 4);
        }

        public SoftwareBootloaderVersionsGrid Versions { get; }
        public Label Name { get; }
        public Label Description { get; }
        public RenritoImageButton RemoveButton { get; }
        public RenritoImageButton DownloadButton { get; }
    }
}
