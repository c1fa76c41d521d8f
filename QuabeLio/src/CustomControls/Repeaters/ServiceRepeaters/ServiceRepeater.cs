/*
 * Repeater of ServiceCell rows over ServiceItem values that exposes per-row edits as events. Each
 * internal On method raises its own event only when a handler is attached. Value changes wrap the
 * item and the new integer in ItemValueChangedEventArgs. A checked item instead yields
 * ItemTappedEventArgs with its index in ItemsSource.
 */
using SharedUI.Controls;
using System;
using System.Linq;
using SharedUI.Controls.Repeaters;
using Xamarin.Forms;
using SharedResources.Styles;

namespace QuabeLio.CustomControls.Repeaters.ServiceRepeaters
{
    /// <summary>
    /// Pairs a changed ServiceItem with its new integer value; both properties stay settable after
    /// construction.
    /// </summary>
    public class ItemValueChangedEventArgs : EventArgs
    {
        public ServiceItem Item { get; set; }
        public int Value { get; set; }

        public ItemValueChangedEventArgs(ServiceItem item, int value)
        {
            Item = item;
            Value = value;
        }
    }

    class ServiceRepeater : RenritoRepeater<ServiceCell, ServiceItem>
    {
        /// <summary>
        /// Raised through OnItemChecked, which also supplies the item's position in ItemsSource.
        /// </summary>
        public event EventHandler<ItemTappedEventArgs> ItemChecked;

        public event EventHandler<ItemValueChangedEventArgs> HourChanged;
        public event EventHandler<ItemValueChangedEventArgs> MinutesChanged;
        public event EventHandler<ItemValueChangedEventArgs> QuantityChanged;
        public event EventHandler<ItemValueChangedEventArgs> ServiceStatusChanged;

        /// <summary>
        /// The argument to the base constructor is passed through unchanged; its meaning lives in
        /// RenritoRepeater.
        /// </summary>
        public ServiceRepeater() : base(1)
        {
            BackgroundColor = SharedStyles.BackgroundGrayColor;
        }

        internal void OnServiceStatusChanged(object sender, ServiceItem item, int value)
        {
            // The value is passed through unchanged, with no range check against the status list.
            ServiceStatusChanged?.Invoke(sender, new ItemValueChangedEventArgs(item, value));
        }

        internal void OnQuantityChanged(object sender, ServiceItem item, int value)
        {
            QuantityChanged?.Invoke(sender, new ItemValueChangedEventArgs(item, value));
        }

        internal void OnHourChanged(object sender, ServiceItem item, int value)
        {
            HourChanged?.Invoke(sender, new ItemValueChangedEventArgs(item, value));
        }

        internal void OnMinutesChanged(object sender, ServiceItem item, int value)
        {
            MinutesChanged?.Invoke(sender, new ItemValueChangedEventArgs(item, value));
        }

        internal void OnItemChecked(object sender, ServiceItem item)
        {
            // The sender is also passed as the view argument. The index comes from a list copy of
            // ItemsSource and is -1 when the item is not there.
            ItemChecked?.Invoke(sender, new ItemTappedEventArgs(sender, item, ItemsSource.ToList().IndexOf(item)));
        }
    }
}
