/*
 * Builds a device-control card in Xamarin.Forms, entirely in the constructor, as a vertical stack
 * with no spacing. The top part is an inner stack holding a header, a description, four
 * icon-and-text status rows (battery, wake-up, lift handle, sluggish door) and a separator line.
 * Below it come a two-column grid with unlock and lock buttons, a separator, a two-column grid
 * with arrival and departure buttons, and a final line. Most pieces are exposed as public
 * properties with private setters, so code holding an instance can set text, change visibility or
 * attach handlers after construction. The constructor wires no events and leaves the header,
 * description and wake-up texts empty.
 */
using SharedUI;
using SharedResources.Resources;
using SharedResources.Styles;
using Xamarin.Forms;

namespace VelriVex.CustomControls.Repeaters.DeviceControlRepeater
{
	public class DeviceControlTemplate : StackLayout
	{
		#region Privates
		/// <summary>
		/// Only the enclosing LiftHandleBeforeLockingLayout and SluggishDoorLayout are public, so
		/// the text and icon of these two rows stay fixed at the resource strings and glyphs set in
		/// the constructor.
		/// </summary>
		private Label LiftHandleBeforeLockingLabel { get; set; }
		private Image LiftHandleBeforeLockingImage { get; set; }
		private Label SluggishDoorLabel { get; set; }
		private Image SluggishDoorImage { get; set; }
		#endregion

		#region Publics

		/// <summary>
		/// UnlockButton goes in column 0 and LockButton in column 1 of LayoutClientLockButtons.
		/// </summary>
		public RenritoImageButton UnlockButton { get; private set; }

		public RenritoImageButton LockButton { get; private set; }

		public RenritoImageButton ArrivalButton { get; private set; }
		public RenritoImageButton DepartureButton { get; private set; }

		public Label HeaderLabel { get; private set; }

		public Label DescriptionLabel { get; private set; }

		// Specific
		public StackLayout BatteryStatusLayout { get; private set; }
		/// <summary>
		/// Starts with fixed critical-battery resource text in white on a TomatoRed row.
		/// </summary>
		public Label BatteryStatusLabel { get; private set; }
		public Image BatteryStatusImage { get; private set; }

		// Specific
		public StackLayout WakeUpLayout { get; private set; }
		/// <summary>
		/// Created with empty text, so this row shows only its icon until text is assigned.
		/// </summary>
		public Label WakeUpLabel { get; private set; }
		public Image WakeUpImage { get; private set; }

		/// <summary>
		/// HeaderLine closes the inner stack, while RegistrationButtonsLine is the last child of
		/// the whole template.
		/// </summary>
		public BoxView HeaderLine { get; private set; }
		public BoxView RegistrationButtonsLine { get; private set; }

		public StackLayout LiftHandleBeforeLockingLayout { get; private set; }

		public StackLayout SluggishDoorLayout { get; private set; }

		/// <summary>
		/// Unlike the other members, the setter is public, but the grid is added to Children during
		/// construction, so assigning a new grid later changes only the property, not what is
		/// displayed.
		/// </summary>
		public Grid RegisterButtonsLayout { get; set; }

		// Lock Buttons Grid
		public Grid LayoutClientLockButtons { get; private set; }
		#endregion

		public DeviceControlTemplate()
		{
			// Padding and spacing are zero, so children sit edge to edge, and the separators come
			// only from the line views added below.
			VerticalOptions = LayoutOptions.FillAndExpand;
			HorizontalOptions = LayoutOptions.FillAndExpand;
			BackgroundColor = SharedStyles.BackgroundColor;
			Padding = SharedStyles.GetThicknessNone();
			Spacing = 0;

			StackLayout layoutMain = new StackLayout
			{
				BackgroundColor = SharedStyles.BackgroundColor,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				Margin = 0,
			};

			// Header and description start empty. The header truncates at the tail, while the
			// description word-wraps onto more lines.
			HeaderLabel = SharedControls.GetLabel(string.Empty, NamedSize.Medium, 0, null, null);
			HeaderLabel.LineBreakMode = LineBreakMode.TailTruncation;
			HeaderLabel.Margin = SharedStyles.GetThickness08(true, true, true, true);

			DescriptionLabel = SharedControls.GetLabel(string.Empty, NamedSize.Medium, 0, SharedStyles.SecondaryTextColor);
			DescriptionLabel.LineBreakMode = LineBreakMode.WordWrap;
			DescriptionLabel.Margin = SharedStyles.GetThickness08(true, true, true, true);

			// Battery Layout
			BatteryStatusLayout = new StackLayout
			{
				BackgroundColor = SharedStyles.TomatoRed,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = SharedStyles.GetThickness08(true, true, true, true)
			};

			BatteryStatusLabel = SharedControls.GetLabel(SharedResource.TextLockBatteryStatusCritical, NamedSize.Medium, 0, SharedStyles.SnowWhite);
			BatteryStatusLabel.LineBreakMode = LineBreakMode.TailTruncation;
			// Every status-row icon is loaded at size 24 with 8-unit left and right margins, so
			// the four rows line up the same way.
			BatteryStatusImage = SharedControls.LoadIconAsImage("\uE90C", SharedStyles.SnowWhite, 24);
			BatteryStatusImage.VerticalOptions = LayoutOptions.Center;
			BatteryStatusImage.Margin = new Thickness(left: 8, top: 0, right: 8, bottom: 0);

			BatteryStatusLayout.Children.Add(BatteryStatusImage);
			BatteryStatusLayout.Children.Add(BatteryStatusLabel);

			// Enter From Outside
			WakeUpLayout = new StackLayout
			{
				BackgroundColor = SharedStyles.BackgroundColor,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = SharedStyles.GetThickness08(true, true, true, true)
			};

			WakeUpLabel = SharedControls.GetLabel(string.Empty, NamedSize.Medium, 0);
			WakeUpLabel.LineBreakMode = LineBreakMode.TailTruncation;
			// Passes null as the icon color where the battery row passes SnowWhite, and the row
			// keeps the normal background instead of TomatoRed.
			WakeUpImage = SharedControls.LoadIconAsImage("\uE900", null, 24);
			WakeUpImage.VerticalOptions = LayoutOptions.Center;
			WakeUpImage.Margin = new Thickness(left: 8, top: 0, right: 8, bottom: 0);

			WakeUpLayout.Children.Add(WakeUpImage);
			WakeUpLayout.Children.Add(WakeUpLabel);

			// Lift Handle Before Locking
			LiftHandleBeforeLockingLayout = new StackLayout
			{
				BackgroundColor = SharedStyles.BackgroundColor,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = SharedStyles.GetThickness08(true, true, true, true)
			};

			LiftHandleBeforeLockingImage = SharedControls.LoadIconAsImage("\uE97E", null, 24);
			LiftHandleBeforeLockingImage.VerticalOptions = LayoutOptions.Center;
			LiftHandleBeforeLockingImage.Margin = new Thickness(8, 0, 8, 0);
			LiftHandleBeforeLockingLabel = SharedControls.GetLabel(SharedResource.TextLiftDoorHandleBeforeLocking, NamedSize.Medium, 0);
			LiftHandleBeforeLockingLabel.LineBreakMode = LineBreakMode.TailTruncation;

			LiftHandleBeforeLockingLayout.Children.Add(LiftHandleBeforeLockingImage);
			LiftHandleBeforeLockingLayout.Children.Add(LiftHandleBeforeLockingLabel);

			SluggishDoorLayout = new StackLayout
			{
				BackgroundColor = SharedStyles.BackgroundColor,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = SharedStyles.GetThickness08(true, true, true, true)
			};
			SluggishDoorImage = SharedControls.LoadIconAsImage("\uE99B", null, 24);
			SluggishDoorImage.VerticalOptions = LayoutOptions.Center;
			SluggishDoorImage.Margin = new Thickness(8, 0, 8, 0);
			SluggishDoorLabel = SharedControls.GetLabel(SharedResource.TextSluggishDoor, NamedSize.Medium, 0);
			SluggishDoorLabel.LineBreakMode = LineBreakMode.TailTruncation;

			SluggishDoorLayout.Children.Add(SluggishDoorImage);
			SluggishDoorLayout.Children.Add(SluggishDoorLabel);

			// Adding to main Layout
			HeaderLine = SharedControls.GetLineHorizontal();
			layoutMain.Children.Add(HeaderLabel);
			layoutMain.Children.Add(DescriptionLabel);
			// The order of these adds fixes the vertical order on screen: header, description,
			// battery, wake-up, lift handle, sluggish door, then the line.
			layoutMain.Children.Add(BatteryStatusLayout);
			layoutMain.Children.Add(WakeUpLayout);
			layoutMain.Children.Add(LiftHandleBeforeLockingLayout);
			layoutMain.Children.Add(SluggishDoorLayout);
			layoutMain.Children.Add(HeaderLine);
			// Lock Buttons Grid
			LayoutClientLockButtons = SharedControls.GetGrid();
			// A single auto-height row holds both buttons side by side, with the height taken from
			// the button content.
			LayoutClientLockButtons.RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Auto } };
			LayoutClientLockButtons.VerticalOptions = LayoutOptions.CenterAndExpand;
			LayoutClientLockButtons.HorizontalOptions = LayoutOptions.FillAndExpand;

			// The unlock icon source and the button's colour argument are both PayDayGreen, and
			// the lock button below uses TomatoRed for both.
			UnlockButton = new RenritoImageButton(SharedResource.TextClientUnlockOp, string.Empty, SharedStyles.PayDayGreen, SharedControls.LoadIconAsSource("\uE937", SharedStyles.PayDayGreen, 64), 64, 0, null);
			UnlockButton.BackgroundColor = SharedStyles.BackgroundColor;
			UnlockButton.HorizontalOptions = LayoutOptions.FillAndExpand;

			LockButton = new RenritoImageButton(SharedResource.TextClientLockOp, string.Empty, SharedStyles.TomatoRed, SharedControls.LoadIconAsSource("\uE905", SharedStyles.TomatoRed, 64), 64, 0, null);
			LockButton.BackgroundColor = SharedStyles.BackgroundColor;
			LockButton.HorizontalOptions = LayoutOptions.FillAndExpand;

			// With 1-unit column spacing, a gray grid background and buttons painted in
			// BackgroundColor, the gap between the two buttons shows as a 1-unit gray divider.
			LayoutClientLockButtons.ColumnSpacing = 1;
			LayoutClientLockButtons.BackgroundColor = SharedStyles.BackgroundGrayColor;
			LayoutClientLockButtons.Children.Add(UnlockButton, 0, 0);
			LayoutClientLockButtons.Children.Add(LockButton, 1, 0);

			// Registration Buttons Grid
			RegisterButtonsLayout = SharedControls.GetGrid();
			RegisterButtonsLayout.RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Auto } };
			RegisterButtonsLayout.ColumnSpacing = 1;
			RegisterButtonsLayout.BackgroundColor = SharedStyles.BackgroundGrayColor;
			RegisterButtonsLayout.HorizontalOptions = LayoutOptions.FillAndExpand;

			// The arrival and departure buttons pass null for the image source and 0 where the
			// lock buttons pass a 64-size icon source and 64.
			ArrivalButton = new RenritoImageButton(SharedResource.TextClientArriveOp, string.Empty, SharedStyles.PayDayGreen, null, 0, 0, null)
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SharedStyles.BackgroundColor
			};

			DepartureButton = new RenritoImageButton(SharedResource.TextClientLeaveOp, string.Empty, SharedStyles.TomatoRed, null, 0, 0, null)
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SharedStyles.BackgroundColor
			};

			// Stored so it can be reached after construction, unlike the separator added directly
			// to Children.
			RegistrationButtonsLine = SharedControls.GetLineHorizontal();

			RegisterButtonsLayout.Children.Add(ArrivalButton, 0, 0);
			RegisterButtonsLayout.Children.Add(DepartureButton, 1, 0);

			// Grid in this StackLayout
			Children.Add(layoutMain);
			Children.Add(LayoutClientLockButtons);
			// This separator is not kept in a property, so it cannot be reached or hidden
			// separately through this class.
			Children.Add(SharedControls.GetLineHorizontal());
			Children.Add(RegisterButtonsLayout);
			Children.Add(RegistrationButtonsLine);
		}
	}
}
