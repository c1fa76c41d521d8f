/*
 * Shows two texts on one line, one pinned left and one pinned right, with the same font size and
 * font attributes.
 */
using SharedResources.Styles;
using Xamarin.Forms;

namespace QuabeLio.CustomControls.Layouts
{
	internal class TwoLeftRightLabelsLayout : Grid
	{
		internal Label RightLabel { get; private set; }
		internal Label LeftLabel { get; private set; }

		public TwoLeftRightLabelsLayout(string txtLeft, string txtRight, FontAttributes font = FontAttributes.None)
		{
			// Padding is 16 at top and sides and 0 at the bottom.
			Padding = new Thickness(16, 16, 16, 0);
			BackgroundColor = SharedStyles.BackgroundColor;
			ColumnSpacing = 5;
			RowSpacing = 1;

			// One star row and one star column make the whole grid a single cell that holds the
			// horizontal stack.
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
					Width = new GridLength(1, GridUnitType.Star)
				}
			};

			LeftLabel = new Label
			{
				Text = txtLeft,
				FontSize = SharedStyles.GetFontSize(),
				FontAttributes = font,
				HorizontalTextAlignment = TextAlignment.Start,
				HorizontalOptions = LayoutOptions.Start,
				TextColor = SharedStyles.PrimaryTextColor
			};

			// EndAndExpand gives the right label the width left after the left label, and End
			// alignment pushes its text to the right edge. It keeps the default text color, unlike
			// the left label.
			RightLabel = new Label
			{
				Text = txtRight,
				FontSize = SharedStyles.GetFontSize(),
				FontAttributes = font,
				HorizontalTextAlignment = TextAlignment.End,
				HorizontalOptions = LayoutOptions.EndAndExpand
			};

			var label = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			label.Children.Add(LeftLabel);
			label.Children.Add(RightLabel);
			Children.Add(label, 0, 0);
		}
	}
}
