/*
 * A horizontal row that pairs a slider with a label showing the slider's value out of its maximum,
 * both as whole numbers. When the slider moves, the label is refreshed first and then ValueChanged
 * is raised again from this control. The range constructor also fixes the label's width to the
 * measured size of the widest text the range can produce. The properties read and write the inner
 * slider and label directly.
 */
using System;
using SharedResources.Styles;
using SharedUI.Helpers;
using Xamarin.Forms;

namespace SharedUI.Controls
{
    public class SliderWithText : StackLayout
    {
        private readonly Slider slider;
        private readonly Label label;

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        public SliderWithText()
        {
            Orientation = StackOrientation.Horizontal;
            Padding = SharedStyles.GetThickness08();
            BackgroundColor = SharedStyles.BackgroundColor;
            HorizontalOptions = LayoutOptions.FillAndExpand;

            label = new Label
            {
                TextColor = SharedStyles.PrimaryTextColor
            };

            slider = new Slider
            {
                MinimumTrackColor = SharedStyles.RenritoBlue,
                MaximumTrackColor = SharedStyles.PidgeonGray,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            slider.ValueChanged += (sender, e) =>
            {
                // Casting truncates: a value of 7.8 with a maximum of 10 shows "7/10".
                label.Text = $"{(int)e.NewValue}/{(int)slider.Maximum}";
                // The sender passed on is the inner slider, not this control.
                ValueChanged?.Invoke(sender, e);
            };

            this.Children.Add(slider);
            this.Children.Add(label);

        }
        public SliderWithText(double min, double max, double current) : this()
        {
            // Maximum is set before Minimum, so a minimum above the slider's starting maximum of 1
            // is not applied while the old maximum is still in place.
            slider.Maximum = max;
            slider.Minimum = min;
            slider.Value = current;

            // These count the characters of each bound's integer part, including any minus sign.
            // With min -100 and max 50, min has 4 and wins.
            int minLength = ((int)min).ToString().Length;
            int maxLength = ((int)max).ToString().Length;

            string labelWithDigits;
            if (minLength > maxLength)
            {
                labelWithDigits = $"{min}/{max}";
            }
            else
            {
                labelWithDigits = $"{max}/{max}";
            }

            // The measured width is kept as the label's fixed width, so the label does not resize
            // as the digit count changes.
            var size = DependencyService.Get<ITextMeasurment>().MeasureTextSize(labelWithDigits, 400, label.FontSize, label.FontFamily);

            label.WidthRequest = size.Width;
            // This is set here because assigning Value raises no ValueChanged when current equals
            // the slider's existing value.
            label.Text = $"{(int)current}/{(int)max}";
        }

        /// <summary>
        /// A value set here lasts only until the slider next changes.
        /// </summary>
        public string Text
        {
            get
            {
                return label.Text;
            }
            set
            {
                label.Text = value;
            }
        }
        public double Value
        {
            get
            {
                return slider.Value;
            }
            set
            {
                slider.Value = value;
            }
        }
        public double Maximum
        {
            get
            {
                return slider.Maximum;
            }
            set
            {
                slider.Maximum = value;
            }
        }
        public double Minimum
        {
            get
            {
                return slider.Minimum;
            }
            set
            {
                slider.Minimum = value;
            }
        }
        /// <summary>
        /// Changes made through this slider still update the label and raise ValueChanged.
        /// </summary>
        public Slider Slider
        {
            get
            {
                return slider;
            }
        }
    }
}
