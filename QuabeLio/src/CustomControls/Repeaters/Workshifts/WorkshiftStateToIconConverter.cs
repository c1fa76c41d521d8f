/*
 * Maps a workshift state to an icon image source for binding. Each state picks one glyph, and the
 * reported variants reuse the glyph of their base state drawn in green, so color alone separates
 * Ongoing from OngoingReported, Ended from EndedReported and Approved from ApprovedReported. A
 * null value and any state not tested below fall back to the same default glyph.
 */
using System;
using System.Globalization;
using SharedCore.Logging;
using SharedResources.Styles;
using SharedUI;
using Xamarin.Forms;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;

namespace QuabeLio.CustomControls.Repeaters.Workshifts
{
    /// <summary>
    /// Converts a state to an icon when setting the image source
    /// </summary>
    internal class WorkshiftStateToIconConverter : IValueConverter
    {
        private readonly string DEBUG_TAG = nameof(WorkshiftStateToIconConverter);
        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                Logger.Debug(DEBUG_TAG, "No value to convert to icon, no icon will be visible");
                return SharedControls.LoadIconAsSource("\uE900");
            }

            // Unboxes directly, so a value that is not a WorkshiftState throws here rather than
            // falling back to the default glyph.
            var state = (WorkshiftState)value;

            if (state == WorkshiftState.Planned)
            {
                return SharedControls.LoadIconAsSource("\uE997");
            }

            if (state == WorkshiftState.Ongoing)
            {
                return SharedControls.LoadIconAsSource("\uE976");
            }

            if (state == WorkshiftState.OngoingReported)
            {
                return SharedControls.LoadIconAsSource("\uE976", SharedStyles.PayDayGreen);
            }

            if (state == WorkshiftState.Ended)
            {
                return SharedControls.LoadIconAsSource("\uE913");
            }

            if (state == WorkshiftState.EndedReported)
            {
                return SharedControls.LoadIconAsSource("\uE913", SharedStyles.PayDayGreen);
            }

            if (state == WorkshiftState.Approved)
            {
                // Approved shares the Ended glyph and default color, so the two states look the
                // same.
                return SharedControls.LoadIconAsSource("\uE913");
            }

            if (state == WorkshiftState.ApprovedReported)
            {
                return SharedControls.LoadIconAsSource("\uE913", SharedStyles.PayDayGreen);
            }

            if (state == WorkshiftState.Conflict)
            {
                // Conflict and ValidationFailure share a glyph and differ only by orange versus
                // red.
                return SharedControls.LoadIconAsSource("\uE950", SharedStyles.RoadConeOrange);
            }

            if (state == WorkshiftState.ValidationFailure)
            {
                return SharedControls.LoadIconAsSource("\uE950", SharedStyles.TomatoRed);
            }

            return SharedControls.LoadIconAsSource("\uE900");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting an image back to a state is not supported and throws.
            throw new NotSupportedException();
        }
    }
}
