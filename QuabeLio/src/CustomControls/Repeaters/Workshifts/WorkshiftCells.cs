/*
 * Supplies the pieces that show upcoming workshifts in a repeater: a converter that tidies the
 * start-date text, a cell that binds a WorkshiftTemplate to a workshift item, and a repeater typed
 * to WorkshiftItem. The cell binds the template's labels and icon by property name, then hands
 * each new binding context down to the template so those bindings resolve against the item, with
 * the icon going through WorkshiftStateToIconConverter.
 */
using System;
using System.Globalization;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls.Repeaters;
using SharedUI.Helpers;
using SharedUI.Interfaces;
using Xamarin.Forms;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace QuabeLio.CustomControls.Repeaters.Workshifts
{
    internal class WorkshiftDateFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects a non-empty string: the first character is upper-cased with the current
            // culture and every period is removed, so "tue. 5 oct." becomes "Tue 5 oct".
            var text = (string)value;
            var firstLetterUpper = char.ToUpper(text[0]) + text.Substring(1);
            return firstLetterUpper.Replace(".", "");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal class WorkshiftFutureCell : ViewCell, ITappable
    {
        public WorkshiftFutureCell()
        {
            var template = new WorkshiftTemplate();
            template.MiddleColumnUpperLabel.SetBinding(Label.TextProperty, "FormattedStartDate",
                converter: new WorkshiftDateFormatConverter());
            template.UpperRightLabel.SetBinding(Label.TextProperty, "Time");
            template.UpperRightLabel.TextColor = SharedStyles.JackBlack60;
            // Future shifts show only the date and time, so the lower middle label is hidden
            // rather than bound.
            template.MiddleColumnLowerLabel.IsVisible = false;

            template.Icon.SetBinding(Image.SourceProperty,
                new Binding("State", converter: new WorkshiftStateToIconConverter()));
            View = template;
            View.SetAutomationBinding("TestAutomationId");
        }

        protected override void OnBindingContextChanged()
        {
            // Copies the context onto the template before the base call so its path bindings
            // resolve against the same item.
            View.BindingContext = BindingContext;
            base.OnBindingContextChanged();
        }

        public void TapObject()
        {
            var gestureList = View.GestureRecognizers;

            foreach (var gesture in gestureList)
            {
                if (gesture is TapGestureRecognizer recognizer)
                {
                    // Runs the command of every tap recognizer on the view, passing the cell's
                    // binding context as the command parameter.
                    recognizer.Command.Execute(BindingContext);
                }
            }
        }

        bool ITappable.IsEnabled => base.IsEnabled;
    }

    internal class WorkshiftRepeater<TCell> : RenritoRepeater<TCell, WorkshiftItem> where TCell : new()
    {
        /// <summary>
        /// The 0 is passed to RenritoRepeater's constructor; its meaning is not shown.
        /// </summary>
        public WorkshiftRepeater() : base(0)
        {
            BackgroundColor = Color.Transparent;
        }
    }
}
