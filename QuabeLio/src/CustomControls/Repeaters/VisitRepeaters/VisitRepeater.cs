using System;
using SharedResources.Styles;
using SharedUI.Controls.Repeaters;
using System.Linq;
using Xamarin.Forms;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace QuabeLio.CustomControls.Repeaters.VisitRepeaters
{
    /// <summary>
    /// A <see cref="Xamarin.Forms.ContentView"/> that can hold and present a list of <see cref="VisitItem"/>
    /// </summary>
    internal class VisitRepeater : RenritoRepeater<VisitCell, VisitItem>
    {
        /// <summary>
        /// Event raised when the date or time of an item is to be edited
        /// </summary>
        public event EventHandler<ItemTappedEventArgs> EditDateTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="VisitRepeater"/> class.
        /// </summary>
        /// <param name="spacing">The spacing.</param>
        public VisitRepeater(int spacing = 0) : base(spacing)
        {
            BackgroundColor = SharedStyles.BackgroundColor;
        }

        /// <summary>
        /// Raises the <see cref="E:EditDateTime" /> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="item">The item.</param>
        internal void OnEditDateTime(object sender, VisitItem item)
        {
            // The index is found by equality in a fresh list copy; if the item is not in the
            // source the index is -1, and a null source throws.
            EditDateTime?.Invoke(sender, new ItemTappedEventArgs(sender, item, ItemsSource.ToList().IndexOf(item)));
        }

    }
}
