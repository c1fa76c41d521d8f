/*
 * Lays out one timesheet row as a grid. Column 0 holds a status icon or a warning icon, column 1
 * the client name and column 2 the month, with a separator line in the bottom row. The children
 * bind to Status, UnapprovedClientActivities, ClientFullName and Month on whatever binding context
 * the grid receives. The controls are exposed as properties, so TimesheetViewCell can bind them
 * again.
 */
using Xamarin.Forms;

using SharedResources.Styles;

using SharedUI;
using SharedUI.ValueConveters;
using SharedUI.Helpers;

using DalviDex.AssistedLiving.PersonalAssistance.Model;

namespace QuabeLio.CustomControls.Repeaters.TimeSheets
{
	internal class TimesheetTemplate : Grid
	{
        internal Label LeftLabel { get; private set; }
		internal Label RightLabel { get; private set; }
		internal Image Icon { get; private set; }
        internal Image WarningIcon { get; private set; }

        public TimesheetTemplate()
		{
			double fontSizeMedium = SharedControls.GetFontsizeMedium();
			// Both icons use this 48-unit size and 16-unit margins, and they occupy the same cell,
			// so switching from one to the other does not change the row's layout.
			double imageSize = 48;

			this.Padding = SharedStyles.GetThicknessNone();
			this.BackgroundColor = SharedStyles.BackgroundColor;

			this.ColumnSpacing = 0;
			this.RowSpacing = 0;

			// Row 0 takes the remaining height for the content; row 1 gets no child here, so its
			// Auto height stays zero; row 2 holds the separator.
			RowDefinitionCollection rowdefinitions = new RowDefinitionCollection
			{
				new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
				new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
				new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
			};
			this.RowDefinitions = rowdefinitions;

			// The outer Auto columns fit the icon and the month, and the Star column between them
			// takes all remaining width for the client name.
			ColumnDefinitionCollection columndefinition = new ColumnDefinitionCollection
			{
				new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) },
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) }
			};
			this.ColumnDefinitions = columndefinition;


			Icon = SharedControls.LoadIconAsImage("\ue900", SharedStyles.RoadConeOrange, imageSize);
			Icon.Margin = new Thickness(16, 16, 16, 16);
			// This binding converts Status with TimesheetStateToIconConverter, so the icon changes
			// whenever the status changes.
			Icon.SetBinding(Image.SourceProperty, "Status", BindingMode.Default, new TimesheetStateToIconConverter());
            // The status icon is visible only when UnapprovedClientActivities is false, so
            // it is never shown together with the warning icon in the same cell.
            Icon.SetBinding(IsVisibleProperty, $"{nameof(Timesheet.UnapprovedClientActivities)}", BindingMode.Default, new NotValueConverter());
			this.Children.Add(Icon, 0, 0);


            // The warning icon shares cell (0,0) with Icon, and its visibility binds directly to
            // the flag that Icon's visibility negates.
            WarningIcon = SharedControls.LoadIconAsImage("\ue950", SharedStyles.RoadConeOrange, imageSize);
            WarningIcon.Margin = new Thickness(16, 16, 16, 16);
            WarningIcon.SetBinding(IsVisibleProperty, $"{nameof(Timesheet.UnapprovedClientActivities)}");
            this.Children.Add(WarningIcon, 0, 0);


            LeftLabel = new Label
			{
				FontSize = fontSizeMedium,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
			};

			// TimesheetViewCell later binds this label and RightLabel again with the same paths.
			LeftLabel.SetBinding(Label.TextProperty, "ClientFullName");
			this.Children.Add(LeftLabel, 1, 0);


			RightLabel = new Label
			{
				FontSize = fontSizeMedium,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.EndAndExpand
			};

			// The 16-unit right margin keeps the month off the edge and matches the icon's margin
			// on the left.
			RightLabel.Margin = new Thickness(0, 0, 16, 0);
			RightLabel.SetBinding(Label.TextProperty, "Month");
			this.Children.Add(RightLabel, 2, 0);

			// Placed in row 2 at column 0, spanning one row and three columns.
			this.AddChild(SharedControls.GetLineHorizontal(), 2, 0, 1, 3);
		}
	}
}
