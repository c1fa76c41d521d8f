/*
 * Subclasses DatePicker with an empty constructor and adds no behaviour.
 */
using Xamarin.Forms;

using SharedResources.Styles;

namespace SharedUI.Controls
{
	public class CustomDatePicker : DatePicker
	{
		public CustomDatePicker()
		{
		}
	}
}
