/*
 * Edits a TimeInterval shown in a popup. The constructor copies the interval's start and end into
 * separate date, time-of-day and hour/minute properties, and Init fills zero-padded hour and
 * minute lists for pickers. On save the hour and minute values are read on platforms other than
 * iOS, and the TimeSpan values on iOS. Save builds a new interval with the original ObjectId and
 * awaits ReportNewValue with the new and old values. The popup is popped only when the handler
 * returns true, while Cancel pops it without reporting.
 */
using SharedUI.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using TellaRen;

namespace QuabeLio.Viewmodels.Common
{
    public class EditTimeAndDateViewModel : HomeCareViewModel
    {
        public AsyncCommand SaveCommand { get;  }
        public AsyncCommand CancelCommand { get; }
        /// <summary>
        /// The handler returns whether the popup should close. If several handlers are attached,
        /// only the last one's result is seen.
        /// </summary>
        public delegate Task<bool> ReportNewValueDelegate(TimeInterval newValue, TimeInterval oldValue);
        public event ReportNewValueDelegate ReportNewValue;

        public List<string> Hours { get; }
        public List<string> Minutes { get; }
        public TimeInterval TimeInterval { get; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public int StartHour { get; set; }
        public int StartMinute { get; set; }
        public int EndHour { get; set; }
        public int EndMinute { get; set; }
        /// <summary>
        /// True on every platform except iOS, and it decides which fields Save reads.
        /// </summary>
        public bool UseCustomControl => Device.RuntimePlatform != "iOS";
        public bool TimeOnly { get; set; }
        /// <summary>
        /// 0 when TimeOnly is set, otherwise 50.
        /// </summary>
        public int RowHeight => TimeOnly ? 0 : 50;

        public EditTimeAndDateViewModel(TimeInterval timeInterval, INavigationService navigation, RenritoPhoneCoreApi core, string coreToken = "") : base(navigation, core, coreToken)
        {
            TimeInterval = timeInterval;

            // Created empty and filled only in Init, so they hold no entries before Init runs.
            Hours = new List<string>();
            Minutes = new List<string>();

            StartDate = TimeInterval.StartTime;
            EndDate = TimeInterval.EndTime;
            StartTime = TimeInterval.StartTime.TimeOfDay;
            EndTime = TimeInterval.EndTime.TimeOfDay;
            StartHour = TimeInterval.StartTime.Hour;
            StartMinute = TimeInterval.StartTime.Minute;
            EndHour = TimeInterval.EndTime.Hour;
            EndMinute = TimeInterval.EndTime.Minute;

            SaveCommand = new AsyncCommand(Save,  () => !this.IsBusy);
            CancelCommand = new AsyncCommand(Cancel, () => !IsBusy);
        }

        public override async Task Init()
        {
            await base.Init();

            // Produces 24 entries from "00" to "23"; for example, 7 becomes "07" and 15 stays
            // "15".
            for (int i = 0; i < 24; i++)
            {
                if (i < 10)
                {
                    string hour = $"0{i}";
                    this.Hours.Add(hour);
                }
                else
                {
                    this.Hours.Add(i.ToString());
                }
            }

            // Produces 60 entries from "00" to "59", padded the same way as the hours.
            for (int i = 0; i < 60; i++)
            {
                if (i < 10)
                {
                    string minute = $"0{i}";
                    this.Minutes.Add(minute);
                }
                else
                {
                    this.Minutes.Add(i.ToString());
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            
            if (disposing)
            {
                // Handlers are released only when disposing, not when called from a finalizer
                // path.
                ReportNewValue = null;
            }
        }

        private async Task Save()
        {
            DateTime startTime;
            DateTime endTime;

            // The date part comes from the date pickers and seconds are always 0. For example,
            // StartHour 9 and StartMinute 5 give 09:05:00 on StartDate's day.
            if (UseCustomControl)
            {
                startTime = new DateTime(StartDate.Date.Year, StartDate.Date.Month, StartDate.Date.Day, StartHour, StartMinute, 0);
                endTime = new DateTime(EndDate.Date.Year, EndDate.Date.Month, EndDate.Date.Day, EndHour, EndMinute, 0);
            }
            else
            {
                startTime = new DateTime(StartDate.Date.Year, StartDate.Date.Month, StartDate.Date.Day, StartTime.Hours, StartTime.Minutes, 0);
                endTime = new DateTime(EndDate.Date.Year, EndDate.Date.Month, EndDate.Date.Day, EndTime.Hours, EndTime.Minutes, 0);
            }

            // ObjectId is carried over so the new value keeps the identity of the interval being
            // edited.
            TimeInterval timeInterval = new TimeInterval()
            {
                StartTime = startTime,
                EndTime = endTime,
                ObjectId = TimeInterval.ObjectId
            };

            // With no handler attached, Save does nothing and the popup stays open.
            if (ReportNewValue != null)
            {
                var result = await ReportNewValue.Invoke(timeInterval, TimeInterval);
                if (result)
                {
                    await navigation.PopPopupAsync();
                }
            }
        }

        /// <summary>
        /// Closes the popup without calling ReportNewValue, so the original interval is left as it
        /// was.
        /// </summary>
        private Task Cancel()
        {
            return navigation.PopPopupAsync();
        }
    }
}
