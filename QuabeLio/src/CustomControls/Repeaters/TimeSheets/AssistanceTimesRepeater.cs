using System;
using SharedResources.Styles;
using SharedUI.Controls.Repeaters;
using System.Linq;
using Xamarin.Forms;
using DalviDex.AssistedLiving.PersonalAssistance.Model;

namespace QuabeLio.CustomControls.Repeaters.TimeSheets
{
    /// <summary>
    /// Event data holding an <see cref="AssistanceTime"/> and a changed time value
    /// </summary>
    internal class TimeChangedEventArgs : EventArgs
    {
        internal AssistanceTime Item { get; set; }
        internal TimeSpan Value { get; set; }
        internal TimeChangedEventArgs(AssistanceTime item, TimeSpan value)
        {
            Item = item;
            Value = value;
        }
    }

    /// <summary>
    /// A <see cref="Xamarin.Forms.ContentView"/> that will be used to present a list of <see cref="AssistanceTimeViewCell"/>
    /// </summary>
    internal class AssistanceTimesRepeater : RenritoRepeater<AssistanceTimeViewCell, AssistanceTime>
    {
        /// <summary>
		/// Whether the repeater is allowing edits
		/// </summary>
		public bool IsAllowingEdit { get; set; }

        /// <summary>
        /// Event raised when anything is triggered in the repeaters datatemplates.
        /// </summary>
        public event EventHandler<ItemTappedEventArgs> EditDateTime;
        public event EventHandler<ItemTappedEventArgs> ItemDeleted;
        public event EventHandler<ValueChangedEventArgs> TimeTypeChanged;
        public event EventHandler<ValueChangedEventArgs> DayChanged;

        /// <summary>
        /// Initializes the instance of the <see cref="AssistanceTimesRepeater"/> class.
        /// </summary>
        /// <param name="isAllowingEdit"></param>
        public AssistanceTimesRepeater(bool isAllowingEdit) : base()
        {
            IsAllowingEdit = isAllowingEdit;
            this.BackgroundColor = SharedStyles.BackgroundColor;
            
            // The template reads the edit flag when each cell is created, so changing it
            // afterwards only affects cells built later.
            ItemTemplate = new DataTemplate(() =>
            {
                return new AssistanceTimeViewCell(IsAllowingEdit);
            });
        }

        /// <summary>
        /// Raises the <see cref="E:ItemDeleted" /> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="item">The item.</param>
        internal void OnItemDeleted(object sender, AssistanceTime item)
        {
            // Unlike the other events, the args carry no view, only the item and its index, which
            // is -1 when the item is not in the source.
            ItemDeleted?.Invoke(sender, new ItemTappedEventArgs(null, item, ItemsSource.ToList().IndexOf(item)));
        }

        /// <summary>
        /// Raises the <see cref="E:TimeTypeChanged" /> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="item">The item.</param>
        internal void OnTimeTypeChanged(object sender, AssistanceTime item, int value)
        {
            // The old value is the item's current type and the new value is the picker selection,
            // both passed as doubles.
            TimeTypeChanged?.Invoke(sender, new ValueChangedEventArgs((double)item.Type,(double)value));
        }

        /// <summary>
        /// Raises the <see cref="E:DayChanged" /> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="item">The item.</param>
        internal void OnDayChanged(object sender, AssistanceTime item, int value)
        {
            // Raised before the item changes, so the item's day is the old value; the new value is
            // whatever the caller passes, which may be a zero-based picker index.
            DayChanged?.Invoke(sender, new ValueChangedEventArgs((double)item.Day, (double)value));
        }

        /// <summary>
        /// Raises the <see cref="E:EditDateTime" /> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="item">The item.</param>
        internal void OnEditDateTime(object sender, AssistanceTime item)
        {
            EditDateTime?.Invoke(sender, new ItemTappedEventArgs(sender, item, ItemsSource.ToList().IndexOf(item)));
        }
    }
}
