/*
 * Lists TimesheetItem rows using cell type TCell, passes 0 to the base repeater, and applies the
 * shared background color.
 */
using Xamarin.Forms;

using SharedUI.Controls.Repeaters;

using SharedResources.Styles;

namespace QuabeLio.CustomControls.Repeaters.TimeSheets
{
    // The repeater for TimeSheet
    internal class TimesheetsRepeater<TCell> : RenritoRepeater<TCell, TimesheetItem>
        where TCell : new()
    {
        public TimesheetsRepeater() : base(0)
        {
            this.BackgroundColor = SharedStyles.BackgroundColor;
        }
    }
}
