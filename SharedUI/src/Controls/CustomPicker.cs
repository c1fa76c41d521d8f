/*
 * A picker with the shared gray background and primary text colour that asks layout to re-measure
 * it whenever the selected item changes.
 */
using Xamarin.Forms;

using SharedResources.Styles;

namespace SharedUI.Controls
{
	public class CustomPicker : Picker
	{
		public CustomPicker()
		{
			BackgroundColor = SharedStyles.BackgroundGrayColor;
			TextColor = SharedStyles.PrimaryTextColor;
		}

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			if (propertyName == SelectedIndexProperty.PropertyName)
			{
				InvalidateMeasure();
			}
		}
	}
}
