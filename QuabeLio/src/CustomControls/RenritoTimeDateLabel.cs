using System;
using SharedResources.Styles;
using SharedUI.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace QuabeLio.CustomControls
{
    /// <summary>
    /// A label that looks like a link. It throws a Clicked event that we can  catch in the constructor.
    /// Not to confuse with Settings/Controls/TimeDateLabel which has a UI and this is strictly logical
    /// </summary>
    internal class RenritoTimeDateLabel : Label, ITappable
    {
        /// <summary>
        /// Stores the date and time in a bindable property so that we can easily track when it changes
        /// </summary>
        public static readonly BindableProperty DateTimeProperty = BindableProperty.Create(
            propertyName: "DateTime",
            returnType: typeof(DateTime),
            declaringType: typeof(RenritoTimeDateLabel),
            defaultValue: DateTime.MinValue,
            propertyChanged: OnDateTimePropertyChanged,
            defaultBindingMode: BindingMode.OneWay);

        public RenritoTimeDateLabel(string labelText, Color? textColor = null)
        {
            textColor = textColor ?? SharedStyles.PrimaryTextColor;

            TapGestureRecognizer instructionTapGesture = new TapGestureRecognizer();
            instructionTapGesture.Tapped += (s, e) => { Control_Clicked(s, e); };

            GestureRecognizers.Add(instructionTapGesture);

            TextColor = textColor.Value;
            Text = labelText;
            VerticalTextAlignment = TextAlignment.Center;
            FontSize = SharedStyles.GetFontSize(NamedSize.Medium, typeof(Label));
        }

        public RenritoTimeDateLabel(DateTime dateTime, Color? textColor = null)
        {
            textColor = textColor ?? SharedStyles.PrimaryTextColor;

            TapGestureRecognizer instructionTapGesture = new TapGestureRecognizer();
            instructionTapGesture.Tapped += (s, e) => { Control_Clicked(s, e); };

            GestureRecognizers.Add(instructionTapGesture);
            // Setting DateTime runs OnDateTimePropertyChanged, which writes Text using the format
            // current at that moment; DateTimeDisplayFormat is still its default "HH:mm" here.
            DateTime = dateTime;
            TextColor = textColor.Value;
            FontSize = SharedStyles.GetFontSize(NamedSize.Medium, typeof(Label));
        }

        /// <summary>
        /// Changing this later does not reformat Text until DateTime is assigned a different value.
        /// </summary>
        public string DateTimeDisplayFormat { get; set; } = "HH:mm";

        public DateTime DateTime
        {
            get => (DateTime)GetValue(DateTimeProperty);
            set => SetValue(DateTimeProperty, value);
        }

        public delegate void ItemTappedHandler(object sender, object data);

        public event ItemTappedHandler Clicked;

        private void Control_Clicked(object sender, object data)
        {
            Clicked?.Invoke(sender, data);
        }

        /// <summary>
        /// Everytime the DateTime property is assigned, we apply the display format. Only if it's different
        /// </summary>
        /// <param name="bindable">The object that the property belongs to</param>
        /// <param name="oldValue">The old timedate value</param>
        /// <param name="newValue">The new timedate value</param>
        private static void OnDateTimePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Reference comparison of boxed values, so this rarely returns early; the bindable
            // property system already skips equal assignments.
            if (newValue == oldValue) return;

            if (bindable is RenritoTimeDateLabel control && newValue is DateTime time)
            {
                // DateTime.MinValue means "no time" and clears the text; it is also the property
                // default.
                if (time == DateTime.MinValue)
                {
                    control.Text = string.Empty;
                }
                else
                {
                    control.Text = time.ToString(control.DateTimeDisplayFormat);
                }
            }
        }

        public void TapObject()
        {
            // Raises Clicked with this label as sender, as a real tap would, for callers that
            // trigger taps in code.
            Control_Clicked(this, new EventArgs());
        }

        bool ITappable.IsEnabled => base.IsEnabled;
    }
}
