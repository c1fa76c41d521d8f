/*
 * A label that raises a parameterless Clicked event when tapped through its gesture recognizer or
 * through TapObject. Its text colour defaults to PrimaryTextColor and its size is the medium named
 * size.
 */
using System;
using SharedResources.Styles;
using SharedUI.Interfaces;
using Xamarin.Forms;
using static System.Diagnostics.Debug;

namespace SharedUI.Controls
{
	/// <summary>
	/// With no access modifier, this class is internal to its assembly.
	/// </summary>
	class RenritoClickableLabel
		: Label, ITappable
	{
		public delegate void ItemTappedHandler();

		public event ItemTappedHandler Clicked;

		public RenritoClickableLabel(string labelText, Color? textColor = null)
		{
			if (textColor == null)
			{
				textColor = SharedStyles.PrimaryTextColor;
			}

			var _tapGestureRecogniser_tapped = new TapGestureRecognizer();
			_tapGestureRecogniser_tapped.Tapped += (object s, EventArgs e) =>
			{
				Control_Clicked();
			};

			GestureRecognizers.Add(_tapGestureRecogniser_tapped);

			// textColor always has a value here, because a null argument was replaced above.
			TextColor = textColor.Value;
			Text = labelText;
			FontSize = SharedStyles.GetFontSize(NamedSize.Medium, typeof(Label));
		}

		void Control_Clicked()
		{
			Clicked?.Invoke();
		}

		public void TapObject()
		{
			Clicked?.Invoke();
		}
	}
}
