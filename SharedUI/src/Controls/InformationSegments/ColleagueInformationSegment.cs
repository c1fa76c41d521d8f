/*
 * A two-row colleague row. The left column stacks a small green dot and the name above the id. The
 * right column holds a round call button spanning both rows. Both constructors end in
 * CreateSegment, which overrides the base padding and spacing and builds the layout. The
 * parameterless constructor leaves the label texts empty for the caller to fill.
 */
using SharedResources.Styles;
using SharedUI.Controls.Buttons;
using Xamarin.Forms;

namespace SharedUI.Controls.InformationSegments
{
	public class ColleagueInformationSegment : AbstractSegment
	{
		/// <summary>
		/// The controls are created at field initialization, so the named constructor can set their
		/// text before CreateSegment styles and places them.
		/// </summary>
		public Label ResourceName { get; private set; } = new Label();
		public Label ResourceId { get; private set; } = new Label();
		public BoxView OnlineIcon { get; private set; } = new BoxView();
		public RoundIconButtonWithBorder CallButton { get; private set; } = new RoundIconButtonWithBorder(SharedResources.Styles.SharedStyles.BlueMonday12);


		public ColleagueInformationSegment(string name, string id)
		{
			ResourceName.Text = name;
			ResourceId.Text = id;
			CreateSegment();
		}

		public ColleagueInformationSegment()
		{
			CreateSegment();
		}

		void CreateSegment()
		{
			// Zero padding replaces the base 16. The 16-left and 13-top/bottom margins on the name
			// stack and id label provide the inset instead.
			Padding = new Thickness(0);

			RowSpacing = 4;
			RowDefinitions = new RowDefinitionCollection
			{
				new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
				new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
			};
			ColumnDefinitions = new ColumnDefinitionCollection()
			{
				new ColumnDefinition{Width =  new GridLength(1, GridUnitType.Star)},
				new ColumnDefinition{Width =  new GridLength(1, GridUnitType.Auto)},
			};

			ResourceName.FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label));
			ResourceName.TextColor = SharedStyles.PrimaryTextColor;
			ResourceName.VerticalOptions = LayoutOptions.CenterAndExpand;

			ResourceId.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
			ResourceId.TextColor = SharedStyles.PrimaryTextColor;
			ResourceId.Margin = new Thickness(16, 0, 0, 13);
			ResourceId.VerticalOptions = LayoutOptions.CenterAndExpand;

			OnlineIcon.HeightRequest = 8;
			OnlineIcon.WidthRequest = 8;
			OnlineIcon.CornerRadius = 4;
			OnlineIcon.BackgroundColor = SharedStyles.PayDayGreen;
			OnlineIcon.VerticalOptions = LayoutOptions.Center;

			var topStackLayout = new StackLayout
			{
				Children =
				{
					OnlineIcon,
					ResourceName
				},
				Margin = new Thickness(16, 13, 0, 0),
				Spacing = 4,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center
			};

			CallButton.IconFrame.Icon.Source = SharedControls.LoadIconAsSource("\U0000e93f", SharedStyles.BlueMonday, 20);
			CallButton.HeightRequest = 48;
			CallButton.WidthRequest = 48;
			CallButton.Margin = 8;
			CallButton.VerticalOptions = LayoutOptions.Center;
			CallButton.HorizontalOptions = LayoutOptions.Center;
			CallButton.OnCommandColor = CallButton.BackgroundColor;

			// The arguments are left, right, top, bottom. The name stack goes in column 0 row 0,
			// the id in column 0 row 1, and the call button in column 1 across rows 0 to 1.
			Children.Add(topStackLayout, 0, 1, 0, 1);
			Children.Add(ResourceId, 0, 1, 1, 2);
			Children.Add(CallButton, 1, 2, 0, 2);
		}
	}
}
