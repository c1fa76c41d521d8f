/*
 * A horizontal row with a switch followed by a label. Tapping anywhere on the row or calling
 * TapObject flips the switch. Each flip comes back through the switch's Toggled event, which this
 * control raises again with itself as sender. The text and initial state constructors chain onto
 * the parameterless one, so the child views are built before they are used.
 */
using System;
using SharedResources.Styles;
using SharedUI.Interfaces;
using Xamarin.Forms;

namespace SharedUI.Controls
{
    public class SwitchWithText : StackLayout, ITappable
    {
        private readonly Switch toggleSwitch;
        private readonly Label switchLabel;
        public event EventHandler<ToggledEventArgs> Toggled;
        public SwitchWithText()
        {
            Orientation = StackOrientation.Horizontal;
            Padding = SharedStyles.GetThickness08();
            BackgroundColor = SharedStyles.BackgroundColor;

            toggleSwitch = new Switch();
            // The sender is replaced with this control, so handlers never see the inner switch.
            toggleSwitch.Toggled += (sender, e) => Toggled?.Invoke(this, e);

            switchLabel = new Label();
            switchLabel.TextColor = SharedStyles.PrimaryTextColor;
            switchLabel.VerticalTextAlignment = TextAlignment.Center;

            TapGestureRecognizer gesture = new TapGestureRecognizer();
            // A tap changes IsToggled on the switch, and the switch then raises Toggled through
            // the handler above.
            gesture.Tapped += (sender, e) => toggleSwitch.IsToggled = !toggleSwitch.IsToggled;
            this.GestureRecognizers.Add(gesture);

            this.Children.Add(toggleSwitch);
            this.Children.Add(switchLabel);
        }

        public SwitchWithText(string text) : this()
        {
            switchLabel.Text = text;
        }

        public SwitchWithText(string text, bool switchInitialState) : this(text)
        {
            // Setting true here raises Toggled before any outside handler can be attached.
            toggleSwitch.IsToggled = switchInitialState;
        }

        public string Text
        {
            get
            {
                return switchLabel.Text;
            }
            set
            {
                switchLabel.Text = value;
            }
        }

        public bool IsToggled
        {
            get
            {
                return toggleSwitch.IsToggled;
            }
            set
            {
                toggleSwitch.IsToggled = value;
            }
        }

        public Switch Switch
        {
            get { return toggleSwitch; }
        }

        public void TapObject()
        {
            // This goes through IsToggled, so the switch raises Toggled the same way a tap does.
            IsToggled = !IsToggled;
        }

        /// <summary>
        /// Explicit implementation that reports the layout's own IsEnabled; TapObject does not
        /// check it.
        /// </summary>
        bool ITappable.IsEnabled
        {
            get
            {
                return IsEnabled;
            }
        }
    }
}
