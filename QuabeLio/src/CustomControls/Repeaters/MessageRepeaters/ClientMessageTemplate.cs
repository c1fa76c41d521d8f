/*
 * Draws one message row, with the message text on the left and its time on the right, both colored
 * by the item's read state, and a thin gray spacer below. Two nested converters turn the IsRead
 * binding into a text color. The cell copies its binding context onto its view so that the label
 * bindings resolve. Through the ITappable interface, TapObject lets code trigger the row's tap
 * command as if the user had tapped it.
 */
using SharedResources.Styles;
using SharedUI.Helpers;
using SharedUI.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using static SharedUI.SharedControls;

namespace QuabeLio.CustomControls.Repeaters.MessageRepeaters
{
    public class ClientMessageTemplate : ViewCell, ITappable
    {
        /// <summary>
        /// Maps IsRead to the message text color: true gives PrimaryTextColor, while false or null
        /// gives BlueMonday, so unread messages show in BlueMonday.
        /// </summary>
        public class MessageIsReadColorConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null)
                {
                    return SharedStyles.BlueMonday;
                }
                var isRead = (bool)value;
                if (value is bool)
                {
                    var b = (bool)value;
                    if (b == true)
                    {
                        return SharedStyles.PrimaryTextColor;
                    }
                }
                return SharedStyles.BlueMonday;
            }

            /// <summary>
            /// The bindings that use these converters are one-way under BindingMode.Default for a
            /// label's TextColor, so ConvertBack is not reached.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Uses the same mapping for the time label, except that a read message gets
        /// SecondaryTextColor, which matches the date label's default TextColor set below.
        /// </summary>
        public class TimeIsReadColorConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null)
                {
                    return SharedStyles.BlueMonday;
                }
                var isRead = (bool)value;
                if (value is bool)
                {
                    var b = (bool)value;
                    if (b == true)
                    {
                        return SharedStyles.SecondaryTextColor;
                    }
                }
                return SharedStyles.BlueMonday;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        public ClientMessageTemplate()
        {
            var content = GetStackLayout();
            content.Orientation = StackOrientation.Vertical;
            content.HorizontalOptions = LayoutOptions.FillAndExpand;

            var mainGrid = GetGrid();
            mainGrid.ColumnSpacing = 16;
            mainGrid.Margin = new Thickness(16, 12);
            
            // There is a single star row and two columns. The message takes the star column and is
            // cut off with tail truncation, while the date in the auto column does not wrap and
            // keeps its full width.
            mainGrid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
            };

            mainGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                new ColumnDefinition {Width = new GridLength(1, GridUnitType.Auto)}
            };

            var messageText = new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = SharedStyles.PrimaryTextColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = SharedStyles.GetFontSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            messageText.SetBinding(Label.TextProperty, "DefaultMessageText");
            messageText.SetBinding(Label.TextColorProperty, "IsRead", BindingMode.Default, new MessageIsReadColorConverter());
            mainGrid.Children.Add(messageText, 0, 0);

            var date = new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = SharedStyles.SecondaryTextColor,
                HorizontalOptions = LayoutOptions.End,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap
            };
            date.SetBinding(Label.TextProperty, "WrittenAt");
            date.SetBinding(Label.TextColorProperty, "IsRead", BindingMode.Default, new TimeIsReadColorConverter());
            mainGrid.Children.Add(date, 1, 0);

            content.Children.Add(mainGrid);

            // The spacer is a sibling of the grid in the vertical stack, so it runs under the
            // whole row as a divider.
            content.Children.Add(GetSpacerMicro(SharedStyles.SpacingGrayColor));

            View = content;
            View.SetAutomationBinding("TestAutomationId");
        }

        /// <summary>
        /// Runs the Command of each TapGestureRecognizer attached to the view and passes the bound
        /// item as the parameter. When there are no tap recognizers, the call does nothing.
        /// </summary>
        public void TapObject()
        {
            IList<IGestureRecognizer> recognizers = View.GestureRecognizers;

            foreach (var recognizer in recognizers)
            {
                if (recognizer is TapGestureRecognizer tapGesture)
                {
                    tapGesture.Command.Execute(BindingContext);
                }
            }
        }

        /// <summary>
        /// Copies the new context to the view before the base call, so the label bindings resolve
        /// against the new item.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            View.BindingContext = BindingContext;
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Explicit interface member that reports the cell's own IsEnabled.
        /// </summary>
        bool ITappable.IsEnabled { get => IsEnabled; }
    }
}
