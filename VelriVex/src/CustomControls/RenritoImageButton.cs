/*
 * Builds a vertical stack whose children always come in the same order: icon, top label, bottom
 * label, then progress bar. Each child is added only when its argument is given. A single tap
 * recognizer feeds both the Clicked event and the stored command. IsEnabled is checked at tap time
 * and reflected in the opacity whenever it changes, so no separate disabled flag has to be kept in
 * step.
 */
using System;
using System.Windows.Input;
using SharedResources.Styles;
using Xamarin.Forms;

namespace VelriVex.CustomControls
{
    /// <summary>
    /// Tappable button made of an optional icon above a top and a bottom text. A tap raises Clicked
    /// with the button's binding context and runs the optional command; while IsEnabled is false a
    /// tap does nothing and the button is dimmed. A progress above 0 shows a bar with that percent.
    /// </summary>
    public class RenritoImageButton : StackLayout
    {
        /// <summary>
        /// Fixed at construction. CanExecute is asked on each tap, but CanExecuteChanged is not
        /// followed, so the dimmed look comes only from IsEnabled.
        /// </summary>
        private readonly ICommand command;

        public RenritoImageButton(string textTop, string textBottom = "", Color? textColor = null, ImageSource icon = null, int iconHeight = 0, int progress = 0, ICommand command = null)
        {
            this.command = command;

            Orientation = StackOrientation.Vertical;
            Spacing = 0;
            Padding = SharedStyles.GetThickness08();

            if (icon != null)
            {
                // A HeightRequest of -1 keeps the image at its natural height when iconHeight is 0
                // or negative.
                Children.Add(new Image
                {
                    Source = icon,
                    HeightRequest = iconHeight > 0 ? iconHeight : -1,
                    HorizontalOptions = LayoutOptions.Center,
                });
            }

            if (!string.IsNullOrEmpty(textTop))
            {
                // A given textColor overrides both labels; otherwise the top label uses the
                // primary text color and the bottom label the secondary one.
                Children.Add(new Label
                {
                    Text = textTop,
                    TextColor = textColor ?? SharedStyles.PrimaryTextColor,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                });
            }

            // An empty text adds no label, so the stack shrinks instead of keeping a blank row.
            if (!string.IsNullOrEmpty(textBottom))
            {
                Children.Add(new Label
                {
                    Text = textBottom,
                    TextColor = textColor ?? SharedStyles.SecondaryTextColor,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Center,
                });
            }

            if (progress > 0)
            {
                // ProgressBar works on 0 to 1, so the percent is divided by 100; for example, 45
                // becomes 0.45.
                Children.Add(new ProgressBar { Progress = progress / 100.0 });
            }

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OnTapped;
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        public event EventHandler<object> Clicked;

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Opacity is updated only when IsEnabled changes, so a button disabled after creation
            // drops to 0.5.
            if (propertyName == IsEnabledProperty.PropertyName)
            {
                Opacity = IsEnabled ? 1.0 : 0.5;
            }
        }

        private void OnTapped(object sender, EventArgs e)
        {
            if (!IsEnabled)
            {
                return;
            }

            // Handlers receive the BindingContext, such as the bound row item, instead of event
            // args. The event is raised before the command runs, and the command gets the same
            // context as its parameter.
            Clicked?.Invoke(this, BindingContext);

            if (command != null && command.CanExecute(BindingContext))
            {
                command.Execute(BindingContext);
            }
        }
    }
}
