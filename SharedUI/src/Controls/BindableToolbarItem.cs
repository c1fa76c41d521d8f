/*
 * Adds a bindable IsVisible to a toolbar item. Setting it inserts the item into, or removes it
 * from, the parent page's ToolbarItems. The change to that list is posted to the main thread.
 */
using System;
using Xamarin.Forms;

namespace SharedUI.Controls
{
	public class BindableToolbarItem : ToolbarItem
	{
		public static readonly BindableProperty IsVisibleProperty =
			BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(BindableToolbarItem), false, BindingMode.OneWay, null, OnIsVisibleChanged);

		public bool IsVisible
		{
			get => (bool)GetValue(IsVisibleProperty);

			set => SetValue(IsVisibleProperty, value);
		}

		private static void OnIsVisibleChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			var control = bindable as BindableToolbarItem;
			// Changes made while the item has no parent are dropped. So IsVisible set before the
			// item joins a page has no effect, and the parent must be a ContentPage.
			if (control?.Parent == null)
			{
				return;
			}

			var toolbarItems = ((ContentPage)control.Parent).ToolbarItems;

			SharedCore.Device.SharedEssentials.GetMainThread.BeginInvokeOnMainThread(() =>
			{
				if ((bool)newvalue == true && !toolbarItems.Contains(control))
				{
					// Index 0 puts a re-shown item first in the toolbar.
					toolbarItems.Insert(0, control);
				}
				else if ((bool)newvalue == false && toolbarItems.Contains(control))
				{
					toolbarItems.Remove(control);
				}
				else
				{
					// Reached when the list already matches the new value.
					SharedCore.Logging.Logger.Debug(nameof(BindableToolbarItem), "No Icon found");
				}
			});
		}
	}
}
