/*
 * Subclasses Entry with an empty constructor and adds no behaviour.
 */
using Xamarin.Forms;

using SharedResources.Styles;

namespace SharedUI.Controls
{
	public class CustomUsernameEntry : Entry
	{
		public CustomUsernameEntry()
		{
		}
	}
}
