/*
 * Turns a TimesheetStatus into an icon image source for the timesheet list's status image. Each
 * status tested below maps to a glyph loaded through SharedControls.LoadIconAsSource. A null value
 * and any status not tested get the same default glyph. The conversion works in one direction
 * only.
 */
using System;
using System.Globalization;

using DalviDex.AssistedLiving.PersonalAssistance.Model;

using SharedUI;

using Xamarin.Forms;
using SharedUI.Helpers;

namespace QuabeLio.CustomControls.Repeaters.TimeSheets
{
    internal class TimesheetStateToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return SharedControls.LoadIconAsSource("\ue900");
            }

            // A non-null value that cannot be unboxed to TimesheetStatus makes this cast throw
            // instead of falling back to the default icon.
            TimesheetStatus state = (TimesheetStatus)value;

            // Confirm Late
            if(state == TimesheetStatus.Awaiting)
            {
                // This status and Pending share one icon.
                return SharedControls.LoadIconAsSource("\ue941");
            }

            // Start/End Shift Late
            if(state == TimesheetStatus.Pending)
            {
                return SharedControls.LoadIconAsSource("\ue941");
            }

            // Modified
            if(state == TimesheetStatus.Rejected)
            {
                // Rejected is the only status tested here that gets this glyph.
                return SharedControls.LoadIconAsSource("\ue983");
            }

            // Ready to Upload
            if(state == TimesheetStatus.Unsigned)
            {
                return SharedControls.LoadIconAsSource("\ue964");
            }

            // Waiting for Confirmation
            if(state == TimesheetStatus.Signed)
            {
                // Signed, Locked and Cosigned share one icon, so those three
                // statuses look alike in the list.
                return SharedControls.LoadIconAsSource("\ue936");
            }

            // Waiting for Approval
            if(state == TimesheetStatus.Locked)
            {
                return SharedControls.LoadIconAsSource("\ue936");
            }

            // Approved
            if(state == TimesheetStatus.Cosigned)
            {
                return SharedControls.LoadIconAsSource("\ue936");
            }

            // Any status not matched above gets the same icon as a null value.
            return SharedControls.LoadIconAsSource("\ue900");
        }

        /// <summary>
        /// Bindings using this converter must stay one-way; any write back from target to source
        /// throws NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
