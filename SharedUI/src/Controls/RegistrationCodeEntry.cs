/*
 * Builds a bordered input for a registration code made of four numeric entries of up to four
 * characters each, placed after an icon column. Text handlers clip each entry to four characters.
 * They move focus forward when an entry fills and back when one is emptied, so the user can type
 * the code as one run of digits. A shared focus handler swaps the plain icon for the highlighted
 * one and recolors the border. RegistrationCode joins the four entries with hyphens on read and
 * splits a hyphenated string into them on write.
 */
using SharedCore.Logging;
using SharedResources.Styles;
using System;
using Xamarin.Forms;

namespace SharedUI.Controls
{
    public class RegistrationCodeEntry : Frame
    {
        private const string DEBUG_TAG = nameof(RegistrationCodeEntry);

        public RegistrationCodeEntry(ImageSource iconResource, ImageSource focusedIconResource, Color focusedColor)
        {
            // Kept for Entry_FocusedChanged, which paints the border with it whenever any of the
            // four entries gains focus.
            this.focusedColor = focusedColor;
            HeightRequest = 48;
            BackgroundColor = SharedStyles.SnowWhite;
            Margin = new Thickness(16, 8, 16, 8);
            Padding = SharedStyles.GetThicknessNone();
            BorderColor = SharedStyles.SilverTsunami;
            HasShadow = false;
            // This later assignment is the padding in effect; it replaces the value set a few
            // lines above.
            Padding = new Thickness(8, 4, 8, 4);

            // Column 0 is a fixed 24-unit icon slot; the four star columns split the remaining
            // width equally, one per code group.
            Grid grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 4,
                RowDefinitions =
                {
                    new RowDefinition{Height = new GridLength(1, GridUnitType.Star)},
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = new GridLength(24, GridUnitType.Absolute)},
                    new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)}
                }
            };

            icon = SharedControls.LoadIconAsImage(iconResource);
            icon.HorizontalOptions = LayoutOptions.Center;
            grid.Children.Add(icon, 0, 0);

            // Placed in the same cell as the plain icon and hidden at first; the focus handler
            // shows exactly one of the two at a time.
            focusedIcon = SharedControls.LoadIconAsImage(focusedIconResource);
            focusedIcon.HorizontalOptions = LayoutOptions.Center;
            focusedIcon.IsVisible = false;
            grid.Children.Add(focusedIcon, 0, 0);

            // MaxLength caps typing at four, and the text handlers also truncate any longer text
            // that arrives.
            RegistrationCodeEntry1 = new CustomEntry()
            {
                Text = string.Empty,
                BackgroundColor = Color.Transparent,
                TextColor = SharedStyles.PrimaryTextColor,
                Placeholder = "xxxx",
                Keyboard = Keyboard.Numeric,
                MaxLength = 4,
            };

            RegistrationCodeEntry2 = new CustomEntry()
            {
                Text = string.Empty,
                BackgroundColor = Color.Transparent,
                TextColor = SharedStyles.PrimaryTextColor,
                Placeholder = "xxxx",
                Keyboard = Keyboard.Numeric,
                MaxLength = 4,
            };

            RegistrationCodeEntry3 = new CustomEntry()
            {
                Text = string.Empty,
                BackgroundColor = Color.Transparent,
                TextColor = SharedStyles.PrimaryTextColor,
                Placeholder = "xxxx",
                Keyboard = Keyboard.Numeric,
                MaxLength = 4,
            };

            RegistrationCodeEntry4 = new CustomEntry()
            {
                Text = string.Empty,
                BackgroundColor = Color.Transparent,
                TextColor = SharedStyles.PrimaryTextColor,
                Placeholder = "xxxx",
                Keyboard = Keyboard.Numeric,
                MaxLength = 4,
            };

            // Each entry has its own TextChanged handler because the forward and backward focus
            // targets differ by position, while all four share one focus handler so the highlight
            // follows whichever entry is active.
            RegistrationCodeEntry1.TextChanged += RegCodeEdit1_TextChanged;
            RegistrationCodeEntry1.Focused += Entry_FocusedChanged;
            RegistrationCodeEntry1.Unfocused += Entry_FocusedChanged;

            RegistrationCodeEntry2.TextChanged += RegCodeEdit2_TextChanged;
            RegistrationCodeEntry2.Focused += Entry_FocusedChanged;
            RegistrationCodeEntry2.Unfocused += Entry_FocusedChanged;

            RegistrationCodeEntry3.TextChanged += RegCodeEdit3_TextChanged;
            RegistrationCodeEntry3.Focused += Entry_FocusedChanged;
            RegistrationCodeEntry3.Unfocused += Entry_FocusedChanged;

            RegistrationCodeEntry4.TextChanged += RegCodeEdit4_TextChanged;
            RegistrationCodeEntry4.Focused += Entry_FocusedChanged;
            RegistrationCodeEntry4.Unfocused += Entry_FocusedChanged;

            grid.Children.Add(RegistrationCodeEntry1, 1, 0);
            grid.Children.Add(RegistrationCodeEntry2, 2, 0);
            grid.Children.Add(RegistrationCodeEntry3, 3, 0);
            grid.Children.Add(RegistrationCodeEntry4, 4, 0);

            Content = grid;
        }

        public string RegistrationCode
        {
            get
            {
                // Empty entries still produce the separators, so a blank control reads as "---",
                // and groups 1234, 5678, 9012, 3456 read as "1234-5678-9012-3456".
                return $"{RegistrationCodeEntry1.Text}-{RegistrationCodeEntry2.Text}-{RegistrationCodeEntry3.Text}-{RegistrationCodeEntry4.Text}";
            }
            set
            {
                try
                {
                    // Splitting "1234-5678-9012-3456" yields four parts, and any parts after the
                    // fourth are ignored. Fewer than four parts, or a null value, throws; the
                    // catch logs it, and entries assigned before the throw keep their new text.
                    var parts = value.Split('-');
                    RegistrationCodeEntry1.Text = parts[0];
                    RegistrationCodeEntry2.Text = parts[1];
                    RegistrationCodeEntry3.Text = parts[2];
                    RegistrationCodeEntry4.Text = parts[3];
                }
                catch (Exception ex)
                {
                    Logger.Error(DEBUG_TAG, $"Invalid registration code format: {value}", ex);
                }
            }
        }

        /// <summary>
        /// The constructor creates and wires these, and RegistrationCode reads and writes them in
        /// order 1 to 4.
        /// </summary>
        public CustomEntry RegistrationCodeEntry1 { get; }
        public CustomEntry RegistrationCodeEntry2 { get; }
        public CustomEntry RegistrationCodeEntry3 { get; }
        public CustomEntry RegistrationCodeEntry4 { get; }
        private readonly Image icon;
        private readonly Image focusedIcon;
        private readonly Color focusedColor;

        /// <summary>
        /// Last group: only moves backward. Clearing it sends focus to group 3 and sets the
        /// selection length to that entry's full text length.
        /// </summary>
        private void RegCodeEdit4_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as Entry;
            // Assigning the truncated text changes Text, which raises TextChanged again; that
            // second pass sees four characters.
            if (entry.Text.Length > 4)
            {
                entry.Text = entry.Text.Remove(4);
            }

            if (entry.Text.Length == 0)
            {
                RegistrationCodeEntry3.Focus();
                RegistrationCodeEntry3.SelectionLength = RegistrationCodeEntry3.Text.Length;
            }
        }

        /// <summary>
        /// Middle group: a full group of four characters moves focus to group 4, and an emptied one
        /// moves it back to group 2; both checks see the text after truncation.
        /// </summary>
        private void RegCodeEdit3_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as Entry;
            if (entry.Text.Length > 4)
            {
                entry.Text = entry.Text.Remove(4);
            }

            if (entry.Text.Length >= 4)
            {
                RegistrationCodeEntry4.Focus();
                RegistrationCodeEntry4.SelectionLength = RegistrationCodeEntry4.Text.Length;
            }

            if (entry.Text.Length == 0)
            {
                RegistrationCodeEntry2.Focus();
                RegistrationCodeEntry2.SelectionLength = RegistrationCodeEntry2.Text.Length;
            }
        }

        /// <summary>
        /// Same pattern as group 3, one step earlier: a full group goes to group 3, and an empty
        /// one goes back to group 1.
        /// </summary>
        private void RegCodeEdit2_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as Entry;
            if (entry.Text.Length > 4)
            {
                entry.Text = entry.Text.Remove(4);
            }

            if (entry.Text.Length >= 4)
            {
                RegistrationCodeEntry3.Focus();
                RegistrationCodeEntry3.SelectionLength = RegistrationCodeEntry3.Text.Length;
            }

            if (entry.Text.Length == 0)
            {
                RegistrationCodeEntry1.Focus();
                RegistrationCodeEntry1.SelectionLength = RegistrationCodeEntry1.Text.Length;
            }
        }

        /// <summary>
        /// First group: only moves forward, since there is no earlier group to return to when it is
        /// emptied.
        /// </summary>
        private void RegCodeEdit1_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as Entry;
            if (entry.Text.Length > 4)
            {
                entry.Text = entry.Text.Remove(4);
            }

            if (entry.Text.Length >= 4)
            {
                RegistrationCodeEntry2.Focus();
                RegistrationCodeEntry2.SelectionLength = RegistrationCodeEntry2.Text.Length;
            }
        }

        /// <summary>
        /// Raised by both Focused and Unfocused of all four entries; e.IsFocused tells them apart,
        /// so leaving an entry restores the plain icon and the default border color.
        /// </summary>
        private void Entry_FocusedChanged(object sender, FocusEventArgs e)
        {
            if (e.IsFocused)
            {
                icon.IsVisible = false;
                focusedIcon.IsVisible = true;
                BorderColor = focusedColor;
            }
            else
            {
                icon.IsVisible = true;
                focusedIcon.IsVisible = false;
                BorderColor = SharedStyles.SilverTsunami;

            }
        }
    }
}
