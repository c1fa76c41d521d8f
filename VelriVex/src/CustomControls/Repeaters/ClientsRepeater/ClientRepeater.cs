using System;
using System.Linq;
using Xamarin.Forms;
using SharedResources.Styles;
using SharedUI.Controls.Repeaters;

namespace VelriVex.CustomControls.Repeaters.ClientsRepeater
{
    /// <summary>
    /// The actual client list view that has the whole client list
    /// </summary>
    public class ClientRepeater<T> : RenritoRepeater<T, ClientItem> where T : new()
    {
        /// <summary>
        /// Raised only for a non-null item and only while a handler is attached; the index is the
        /// item's position in ItemsSource.
        /// </summary>
        public event EventHandler<ItemTappedEventArgs> ItemSelected;

        /// <summary>
        /// Simple constructor
        /// </summary>
        public ClientRepeater() : base()
        {
            BackgroundColor = SharedStyles.BackgroundColor;
        }

        /// <summary>
        /// If the repeater has multiple items to display
        /// </summary>
        internal bool MultipleItems
        {
            get
            {
                // Null or empty source and a single client both give false; only two or more
                // entries count as multiple.
                if (ItemsSource != null && ItemsSource.Count() > 1)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// When an item has been selected
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="item">Selected item</param>
        internal void OnItemSelectedEvent(object sender, ClientItem item)
        {
            if (ItemSelected != null && item != null)
            {
                // IndexOf gives -1 if the item is not in the current ItemsSource; the group
                // argument is always null.
                ItemTappedEventArgs args = new ItemTappedEventArgs(null, item, ItemsSource.ToList().IndexOf(item));

                ItemSelected.Invoke(sender, args);
            }
        }
    }
}
