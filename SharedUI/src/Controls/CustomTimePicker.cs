/*
 * Subclasses TimePicker with an empty constructor and adds no behaviour.
 */
using Xamarin.Forms;

using SharedResources.Styles;

namespace SharedUI.Controls
{
	public class CustomTimePicker : TimePicker
	{
		public CustomTimePicker()
		{
		}
	}
}
