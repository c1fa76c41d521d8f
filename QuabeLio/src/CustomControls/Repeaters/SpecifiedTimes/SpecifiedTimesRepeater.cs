/*
 * Raises list-level events for the specified-times rows: the cells call its internal methods, and
 * each method wraps the item into event arguments for subscribers, adding the picker index for
 * time changes.
 */
using System;
using System.Linq;
using SharedUI.Controls.Repeaters;
using Xamarin.Forms;

namespace QuabeLio.CustomControls.Repeaters.SpecifiedTimes
{
    /// <summary>
    /// Value holds the picker's SelectedIndex, which for this template equals the hour or minute
    /// itself.
    /// </summary>
    internal class ItemValueChangedEventArgs : EventArgs
    {
        internal SpecifiedTimesItem Item { get; set; }
        internal int Value { get; set; }

        internal ItemValueChangedEventArgs(SpecifiedTimesItem item, int value)
        {
            Item = item;
            Value = value;
        }
    }

    internal class SpecifiedTimesRepeater : RenritoRepeater<SpecifiedTimesCell, SpecifiedTimesItem>
    {
        #region Events

        public event EventHandler<ItemTappedEventArgs> ItemChecked;
        public event EventHandler<ItemValueChangedEventArgs> HourChanged;
        public event EventHandler<ItemValueChangedEventArgs> MinutesChanged;
        #endregion

        #region Constructors
        /// <summary>
        /// Base constructor argument 0 is passed unchanged to RenritoRepeater.
        /// </summary>
        public SpecifiedTimesRepeater() : base(0)
        {
            BackgroundColor = SharedResources.Styles.SharedStyles.BackgroundColor;
        }
        #endregion

        #region Internal Methods
        internal void OnHourChanged(object sender, SpecifiedTimesItem item, int value)
        {
            HourChanged?.Invoke(sender, new ItemValueChangedEventArgs(item, value));
        }

        internal void OnMinutesChanged(object sender, SpecifiedTimesItem item, int value)
        {
            MinutesChanged?.Invoke(sender, new ItemValueChangedEventArgs(item, value));
        }

        internal void OnItemChecked(object sender, SpecifiedTimesItem item)
        {
            // The index is found by copying ItemsSource to a list and searching it, so each call
            // makes a full pass. An item not in the source gives -1, duplicates give the first
            // position that compares equal, and a null source makes ToList throw.
            ItemChecked?.Invoke(sender, new ItemTappedEventArgs(sender, item, ItemsSource.ToList().IndexOf(item)));
        }
        #endregion
    }
}
