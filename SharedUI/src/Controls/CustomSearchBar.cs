/*
 * Keeps a bindable IsFocused flag in step with the search bar's real focus in both directions.
 * Setting the flag focuses or unfocuses the control, and the Focused and Unfocused events write
 * the new state back into the flag. The constructor also applies shared text, placeholder and
 * background colours.
 */
using Xamarin.Forms;

using SharedResources.Styles;

namespace SharedUI.Controls
{
	public class CustomSearchBar : SearchBar
	{
		public static readonly BindableProperty IsFocusedProperty
			= BindableProperty.Create(nameof(IsFocused),
									  typeof(bool),
									  typeof(CustomSearchBar),
									  false,
									  propertyChanged: OnIsFocusedPropertyChanged
									 );

		/// <summary>
		/// Focuses or unfocuses the search bar when the bound focus value changes.
		/// </summary>
		/// <param name="bindable">Bindable.</param>
		/// <param name="oldValue">Old value.</param>
		/// <param name="newValue">New value.</param>
		private static void OnIsFocusedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (oldValue == newValue)
			{
				return;
			}
			if (bindable is SearchBar searchBar)
			{
				// Because searchBar is typed as SearchBar, IsFocused here reads the inherited
				// focus state, not the bindable flag. When the events write back a state that
				// already matches, neither branch runs, so no focus loop starts.
				if (!searchBar.IsFocused && (bool)newValue)
				{
					searchBar.Focus();
				}
				else if (searchBar.IsFocused && !(bool)newValue)
				{
					searchBar.Unfocus();
				}
			}
		}

		public bool IsFocused
		{
			get { return (bool)GetValue(IsFocusedProperty); }
			set { SetValue(IsFocusedProperty, value); }
		}

		/// <summary>
		/// These are plain properties, not bindable ones, so they can be set but not bound.
		/// </summary>
		public Color SearchIconColor { get; set; } = SharedStyles.PidgeonGray;

		public Color SearchIconFocusedColor { get; set; } = SharedStyles.PidgeonGray;

		public CustomSearchBar()
		{
			TextColor = SharedStyles.PrimaryTextColor;
			PlaceholderColor = SharedStyles.SecondaryTextColor;
			BackgroundColor = SharedStyles.BackgroundColor;

			Focused += CustomSearchBar_Focused;
			Unfocused += CustomSearchBar_Unfocused;
		}

		private void CustomSearchBar_Focused(object sender, FocusEventArgs e)
		{
			// This writes the state back into the flag, re-entering OnIsFocusedPropertyChanged
			// with no further effect.
			IsFocused = e.IsFocused;
		}

		private void CustomSearchBar_Unfocused(object sender, FocusEventArgs e)
		{
			IsFocused = e.IsFocused;
		}
	}
}
