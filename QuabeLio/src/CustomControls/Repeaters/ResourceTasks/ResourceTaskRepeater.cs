/*
 * Generic repeater over ResourceTaskItem values that renders each item with a cell of type T. It
 * turns a cell's selection into an ItemSelected event carrying the item and its position in
 * ItemsSource.
 */
using SharedUI.Controls;
using SharedUI.Controls.Repeaters;
using SharedUI.Helpers;
using SharedUI.Interfaces;
using System;
using System.Linq;
using Xamarin.Forms;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using QuabeLio.Helpers;
using SharedCore.Helpers;
using SharedResources.Resources;
using SharedUI;
using SharedResources.Styles;
using SharedCore.Logging;
using SharedCore.Model;


namespace QuabeLio.CustomControls.Repeaters.ResourceTasks
{
    class ResourceTaskRepeater<T> : RenritoRepeater<T, ResourceTaskItem> where T : new()
    {
        public ResourceTaskRepeater() : base(0)
        {
            BackgroundColor = SharedStyles.BackgroundColor;
        }

        internal bool MultipleItems
        {
            get
            {
                // True only when ItemsSource is set and holds at least two items; a null source,
                // an empty source or one item gives false.
                if (ItemsSource != null && ItemsSource.Count() > 1)
                    return true;
                else return false;
            }
        }

        public event EventHandler<ItemTappedEventArgs> ItemSelected;

        internal void OnItemSelectedEvent(object sender, object item)
        {
            if (ItemSelected != null)
            {
                // Items that are not ResourceTaskItem raise nothing, and nothing is raised when no
                // handler is attached.
                if (item is ResourceTaskItem resourceTaskItems)
                {
                    // The index comes from a fresh list copy of ItemsSource and is -1 if the item
                    // is not found there; the view argument is null.
                    ItemSelected(sender, new ItemTappedEventArgs(null, resourceTaskItems, ItemsSource.ToList().IndexOf(resourceTaskItems)));
                }
            }
        }
    }
}
