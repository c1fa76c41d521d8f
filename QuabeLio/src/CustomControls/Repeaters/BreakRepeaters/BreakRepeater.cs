/*
 * Wraps each Break in a display item whose start and end times are fixed month-day hour:minute
 * strings, and hosts those items in a repeater of BreakCell rows. Items can only be built through
 * CreateBreakViewItem, which also sets whether deleting is allowed. OnEditDateTime and
 * OnDeleteDateTime re-raise as events carrying the item's position in ItemsSource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using SharedResources.AutomationIds;
using SharedResources.Styles;

using SharedUI.Controls.Repeaters;

using Xamarin.Forms;

using DalviDex.AssistedLiving.PersonalAssistance.Model;

namespace QuabeLio.CustomControls.Repeaters.BreakRepeaters {
    /// <summary>
    /// Compares the formatted StartTime strings, not the underlying DateTime, so the order follows
    /// the month-day hour:minute text and ignores the year.
    /// </summary>
    class BreakComparer : IComparer<BreakItem> {
        public int Compare(BreakItem x, BreakItem y) {
            return x.StartTime.CompareTo(y.StartTime);
        }
    }

    public class BreakItem {

        #region constructors

        /// <summary>
        /// The constructor is private, so CreateBreakViewItem is the only way to build an item;
        /// both strings are computed once here.
        /// </summary>
        BreakItem(Break itemArg) {
            Item = itemArg;

            StartTime = FormatDateTime(Item.StartTime);
            EndTime = FormatDateTime(Item.EndTime);
        }

        #endregion

        #region construction methods

        internal static BreakItem CreateBreakViewItem(Break workBreak, bool deleteAllowed = true) {
            BreakItem viewItem = new BreakItem(workBreak) {
                DeleteAllowed = deleteAllowed
            };


            return viewItem;
        }

        /// <summary>
        /// Both ids are filled from the Break's raw times converted to UTC, not from the displayed
        /// strings.
        /// </summary>
        public string TestAutomationId => string.Format(AutomationIds.HomeCare.PersonalAssistance.ActiveWorkShiftPage.BreakItem, Item.StartTime.ToUniversalTime(), Item.EndTime.ToUniversalTime());
        public string DeleteBreakTestAutomationId => string.Format(AutomationIds.HomeCare.PersonalAssistance.ActiveWorkShiftPage.DeleteBreakItemButton, Item.StartTime.ToUniversalTime(), Item.EndTime.ToUniversalTime());


        #endregion

        #region properties

        internal Break Item { get; private set; }

        public string StartTime { get; private set; }
        public string EndTime { get; private set; }
        public bool DeleteAllowed { get; set; }

        #endregion

        /// <summary>
        /// Builds a zero-padded 24-hour month-day hour:minute string, dropping year and seconds; 3
        /// June 09:05 gives "06-03 09:05".
        /// </summary>
        private static string FormatDateTime(DateTime dt) {
            StringBuilder builder = new StringBuilder();
            if (dt.Month < 10) {
                builder.Append("0");
            }
            builder.Append(dt.Month);
            builder.Append("-");
            if (dt.Day < 10) {
                builder.Append("0");
            }
            builder.Append(dt.Day);
            builder.Append(" ");
            if (dt.Hour < 10) {
                builder.Append("0");
            }
            builder.Append(dt.Hour);
            builder.Append(":");
            if (dt.Minute < 10) {
                builder.Append("0");
            }
            builder.Append(dt.Minute);

            return builder.ToString();
        }
    }

    class BreakRepeater : RenritoRepeater<BreakCell, BreakItem> {

        #region events

        public event EventHandler<ItemTappedEventArgs> EditDateTime;
        public event EventHandler<ItemTappedEventArgs> DeleteDateTime;

        #endregion

        #region constructors

        public BreakRepeater(int spacing = 0) : base(spacing) {
            BackgroundColor = SharedStyles.BackgroundGrayColor;
        }

        #endregion

        #region handlers

        internal void OnEditDateTime(object sender, BreakItem item) {
            // IndexOf matches by reference because BreakItem does not override Equals; the index
            // is -1 when the item is not in ItemsSource.
            EditDateTime?.Invoke(sender, new ItemTappedEventArgs(sender, item, ItemsSource.ToList().IndexOf(item)));
        }
        /// <summary>
        /// Raises the delete event with the same index rule as editing.
        /// </summary>
        internal void OnDeleteDateTime(object sender, BreakItem item) {
            DeleteDateTime?.Invoke(sender, new ItemTappedEventArgs(sender, item, ItemsSource.ToList().IndexOf(item)));
        }
        #endregion
    }

}
