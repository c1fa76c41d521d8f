/*
 * Builds a transparent, horizontal header row holding one label. The label has small, single-line,
 * primary-coloured text that is optionally bold.
 */
using SharedResources.Styles;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SharedUI.Controls
{
	public class HeaderSegment : StackLayout
	{
		public Label TextLabel { get; private set; }

		/// <summary>
		/// Reads and writes the label directly; the constructor creates TextLabel before it can be
		/// used.
		/// </summary>
		public string Text
		{
			get
			{
				return TextLabel.Text;
			}
			set
			{
				TextLabel.Text = value;
			}
		}

		public HeaderSegment(string text, bool isBold = false)
		{
			BackgroundColor = Xamarin.Forms.Color.Transparent;
			Orientation = StackOrientation.Horizontal;
			// The padding is 16 on the left, top and right and 8 below, leaving the header tighter
			// against the content that follows.
			Padding = new Thickness(16, 16, 16, 8);
			VerticalOptions = LayoutOptions.Fill;
			HorizontalOptions = LayoutOptions.FillAndExpand;
			Spacing = 0;

			TextLabel = new Label
			{
				Text = text,
				TextColor = SharedStyles.PrimaryTextColor,
				BackgroundColor = Xamarin.Forms.Color.Transparent,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				VerticalOptions = LayoutOptions.CenterAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				LineBreakMode = LineBreakMode.NoWrap,
				Margin = SharedStyles.GetThicknessNone(),
				FontAttributes = isBold ? FontAttributes.Bold : FontAttributes.None
			};
			Children.Add(TextLabel);
		}
	}
}
