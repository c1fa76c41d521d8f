/*
 * Lays out a message row as a grid of three columns and two rows: a fixed 24-unit icon column, a
 * star column for the sender and the message, and an auto-width column for the time. Both icons
 * share the top-left cell, and IsRead's change handler switches which one is visible and sets the
 * sender's weight. The labels are exposed so that callers can fill them.
 */
using SharedUI.Controls;
using Xamarin.Forms;
using static SharedUI.SharedControls;
using static SharedResources.Styles.SharedStyles;

namespace QuabeLio.CustomControls.Layouts
{
    /// <summary>
    /// One row of the administration message list: the read state icon, the sender and time on the
    /// first line and the start of the message below. The unread icon shows while IsRead is false.
    /// </summary>
    public class AdministrationMessagePreviewLayout : CommandGridLayout
    {
        /// <summary>
        /// The default false matches the constructor's setup of unread icon shown, read icon hidden
        /// and bold sender. A bindable property's change handler runs only when the value actually
        /// changes, so setting false on a new row calls no handler and relies on that matching
        /// setup.
        /// </summary>
        public static readonly BindableProperty IsReadProperty =
            BindableProperty.Create(nameof(IsRead), typeof(bool), typeof(AdministrationMessagePreviewLayout), false, propertyChanged: OnIsReadChanged);

        public AdministrationMessagePreviewLayout()
        {
            Padding = new Thickness(16, 8);
            ColumnSpacing = 16;
            BackgroundColor = SharedResources.Styles.SharedStyles.BackgroundColor;
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(24, GridUnitType.Absolute) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = GridLength.Auto },
            };
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
            };

            UnreadIcon = LoadIconAsImage("\uE946", BlueMonday, 24);
            ReadIcon = LoadIconAsImage("\uE947", PidgeonGray, 24);
            // Both icons occupy the same cell, so exactly one may be visible at a time.
            ReadIcon.IsVisible = false;

            Sender = GetLabel(string.Empty, NamedSize.Medium, 0, PrimaryTextColor);
            Sender.FontAttributes = FontAttributes.Bold;
            Sender.LineBreakMode = LineBreakMode.TailTruncation;

            Time = GetLabel(string.Empty, NamedSize.Small, 0, SecondaryTextColor);

            Message = GetLabel(string.Empty, NamedSize.Small, 0, SecondaryTextColor);
            Message.MaxLines = 2;
            Message.LineBreakMode = LineBreakMode.TailTruncation;

            Children.Add(UnreadIcon, 0, 0);
            Children.Add(ReadIcon, 0, 0);
            Children.Add(Sender, 1, 0);
            Children.Add(Time, 2, 0);
            // Spans columns 1 to 2 of the second row, so the message runs under both the sender
            // and the time, leaving the icon column empty there.
            Children.Add(Message, 1, 3, 1, 2);
        }

        public Image UnreadIcon { get; }

        public Image ReadIcon { get; }

        public Label Sender { get; }

        public Label Time { get; }

        public Label Message { get; }

        public bool IsRead
        {
            get => (bool)GetValue(IsReadProperty);
            set => SetValue(IsReadProperty, value);
        }

        private static void OnIsReadChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The pattern checks skip any other bindable type or a value that isn't a bool.
            if (bindable is AdministrationMessagePreviewLayout layout && newValue is bool isRead)
            {
                layout.UnreadIcon.IsVisible = !isRead;
                layout.ReadIcon.IsVisible = isRead;
                // Unread messages are shown in bold, like an unread mail.
                layout.Sender.FontAttributes = isRead ? FontAttributes.None : FontAttributes.Bold;
            }
        }
    }
}
