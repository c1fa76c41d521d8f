/*
 * Wraps an Entry in a bordered Frame with a 24-unit icon column beside it. Focus on the entry
 * swaps a normal icon for a focused one and changes the border colour, and the focus events are
 * re-raised from the frame. Text and Keyboard are bindable on the frame and bound into the entry,
 * while Placeholder, IsPassword, MaxLength and the spell-check and prediction flags forward
 * straight to it. A tap on the grid, or TapObject, focuses the entry.
 */
using System;

using Xamarin.Forms;

using SharedResources.Styles;

using SharedUI.Interfaces;

namespace SharedUI.Controls
{
	public class EntryWithIcon
		: Frame, ITappable
	{
		private readonly Entry entry;
		private readonly Image icon;
		private readonly Image focusedIcon;
		/// <summary>
		/// This is the border colour used while focused; unfocused, the border returns to
		/// SilverTsunami.
		/// </summary>
		private readonly Color focusedColor;

		/// <summary>
		/// The TwoWay mode lets text typed into the inner entry flow out to a binding placed on
		/// this control.
		/// </summary>
		public static readonly BindableProperty TextProperty =
			BindableProperty.Create(nameof(Text),
			                        typeof(string),
			                        typeof(EntryWithIcon), string.Empty,
									BindingMode.TwoWay);

		public static readonly BindableProperty KeyboardProperty =
			BindableProperty.Create(nameof(Keyboard),
									typeof(Keyboard),
									typeof(EntryWithIcon), Keyboard.Plain,
									BindingMode.TwoWay);

		public Xamarin.Forms.Entry Entry
		{
			get
			{
				return entry;
			}
		}

		public Keyboard Keyboard
		{
			get
			{
				// Falls back to Keyboard.Plain whenever the stored value is null or not a
				// Keyboard.
				if (GetValue(KeyboardProperty) is Keyboard keyboard)
				{
					return keyboard;
				}
				return Keyboard.Plain;
			}
			set
			{
				SetValue(KeyboardProperty, value);
			}
		}

		/// <summary>
		/// Placeholder and the properties below it read and write the entry directly; unlike Text
		/// and Keyboard, they cannot be bound.
		/// </summary>
		public string Placeholder
		{
			get
			{
				return entry.Placeholder;
			}
			set
			{
				entry.Placeholder = value;
			}
		}

		public string Text
		{
			get
			{
				// A null stored text comes back as an empty string.
				if (GetValue(TextProperty) is string value)
				{
					return value;
				}

				return string.Empty;
			}

			set
			{
				SetValue(TextProperty, value);
			}
		}

		public bool IsPassword
		{
			get
			{
				return entry.IsPassword;
			}
			set
			{
				entry.IsPassword = value;
			}
		}

		public int MaxLength
		{
			get
			{
				return entry.MaxLength;
			}
			set
			{
				entry.MaxLength = value;
			}
		}

		public bool IsSpellCheckEnabled
		{
			get
			{
				return entry.IsSpellCheckEnabled;
			}
			set
			{
				entry.IsSpellCheckEnabled = value;
			}
		}

		public bool IsTextPredictionEnabled
		{
			get
			{
				return entry.IsTextPredictionEnabled;
			}
			set
			{
				entry.IsTextPredictionEnabled = value;
			}
		}

		/// <summary>
		/// Focused and Unfocused are raised with the inner entry, not this frame, as sender.
		/// </summary>
		public event EventHandler<FocusEventArgs> Focused;

		public event EventHandler<FocusEventArgs> Unfocused;

		public EntryWithIcon(ImageSource iconResource, ImageSource focusedIconResource, Color focusedColor, bool isUsernameInput = false)
		{
			this.focusedColor = focusedColor;

			// Margin and padding below are in device-independent units: 16 on the sides and 8
			// above and below.
			MinimumHeightRequest = 48;

			BackgroundColor = SharedStyles.BackgroundColor;
			Margin = new Thickness(16, 8, 16, 8);
			Padding = SharedStyles.GetThicknessNone();

			BorderColor = SharedStyles.SilverTsunami;

			HasShadow = false;

			var grid = new Grid
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness( 8, 4, 8, 4),
				ColumnSpacing = 4,
				RowDefinitions = new RowDefinitionCollection
				{
					new RowDefinition
					{
						Height = new GridLength(1, GridUnitType.Auto)
					}
				},
				ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition
					{
						// This is the fixed icon column; the star column gives the entry all
						// remaining width.
						Width = new GridLength(24, GridUnitType.Absolute)
					},
					new ColumnDefinition
					{
						Width = new GridLength(1, GridUnitType.Star),
					}
				}
			};

			icon = SharedControls.LoadIconAsImage(iconResource);
			icon.HorizontalOptions = LayoutOptions.Center;
			grid.Children.Add(icon, 0, 0);

			focusedIcon = SharedControls.LoadIconAsImage(focusedIconResource);
			focusedIcon.HorizontalOptions = LayoutOptions.Center;
			focusedIcon.IsVisible = false;
			// Both icons share cell (0,0), and focus changes keep exactly one of them visible.
			grid.Children.Add(focusedIcon, 0, 0);
			

			// isUsernameInput picks CustomUsernameEntry over CustomEntry; both are Entry
			// subclasses.
			if (isUsernameInput)
			{
				entry = new CustomUsernameEntry();
			}
			else
			{
				entry = new CustomEntry();
			}
			
			var tapGesture = new TapGestureRecognizer();
			tapGesture.Tapped += (sender, e) =>
			{
				entry.Focus();
			};
			// A tap anywhere in the grid, the icon included, moves focus into the entry.
			grid.GestureRecognizers.Add(tapGesture);

			entry.BackgroundColor = Color.Transparent;
			entry.TextColor = SharedStyles.PrimaryTextColor;
			entry.PlaceholderColor = SharedStyles.SecondaryTextColor;
			entry.Focused += Entry_FocusedChanged;
			entry.Unfocused += Entry_FocusedChanged;
			grid.Children.Add(entry, 1, 0);
			entry.SetBinding(Entry.TextProperty, nameof(Text));
			entry.SetBinding(InputView.KeyboardProperty, nameof(Keyboard));
			// The explicit context makes the two bindings above resolve against this control's
			// Text and Keyboard. It also keeps any BindingContext inherited from the page from
			// reaching the entry.
			entry.BindingContext = this;
			Content = grid;
		}

		/// <summary>
		/// Focus and unfocus both land here, and e.IsFocused picks the branch.
		/// </summary>
		private void Entry_FocusedChanged(object sender, FocusEventArgs e)
		{
			if (e.IsFocused)
			{
				icon.IsVisible = false;
				focusedIcon.IsVisible = true;
				BorderColor = focusedColor;
				Focused?.Invoke(sender, e);
			}
			else
			{
				icon.IsVisible = true;
				focusedIcon.IsVisible = false;
				BorderColor = SharedStyles.SilverTsunami;
				Unfocused?.Invoke(sender, e);
			}
		}

		public void TapObject()
		{
			entry.Focus();
		}
	}
}
