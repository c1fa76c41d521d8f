/*
 * Request that checks a time interval against a workshift and against other intervals. It throws a
 * TimeAndAttendanceException carrying the code of the first check that fails and returns an empty
 * response when all checks pass. Each check has its own flag, all true by default. The checks run
 * in a fixed order: minimum length, start before end, against the workshift start, against the
 * workshift end, and last overlap with other intervals.
 */
using System;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using System.Threading.Tasks;
using SharedCore.Time;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Request
{
    public class VerifyTimeAndDateRequest : AbstractLoggedInRequest<VerifyTimeAndDateResponse, ITimeAndAttendanceSupportedCore>
    {
        protected override async Task<VerifyTimeAndDateResponse> ProcessRequest()
        {
            // Set when the workshift has an actual end, so the end-bound errors can tell a closed
            // shift from one still running.
            bool workshiftHasRealEnd = false;
            var workshift = await Core.TimeAndAttendance.Model.GetWorkshiftById(WorkshiftId);
            if (workshift == null)
            {
                throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.MissingWorkshift);
            }
            // Seconds and fractions are dropped from the workshift start, so an interval starting
            // at 08:15:00 passes against a shift that started at 08:15:42.
            DateTime workshiftStart = new DateTime(workshift.StartTime.Year, workshift.StartTime.Month, workshift.StartTime.Day, workshift.StartTime.Hour, workshift.StartTime.Minute, 0);
            // An open shift is bounded by the current UTC time, so for such a shift an interval
            // reaching into the future fails the after-workshift checks.
            DateTime workshiftEnd = TimeManager.GetTimeUTC();
            if (workshift.EndTime.HasValue)
            {
                workshiftHasRealEnd = true;
                workshiftEnd = workshift.EndTime.Value;
            }
            
            if (VerifyIntervalLength)
            {
                // Intervals shorter than one minute fail. Because this check runs before the
                // start/end check, a reversed interval gives a negative span and fails here with
                // InvalidActivityLength when both checks are on.
                if ((TimeToCheck.EndTime.ToUniversalTime() - TimeToCheck.StartTime.ToUniversalTime()) < TimeSpan.FromMinutes(1))
                {
                    throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.InvalidActivityLength);
                }
            }
            if (VerifyIntevalStartAndEnd)
            {
                // A start equal to the end passes this check.
                if (TimeToCheck.StartTime.ToUniversalTime() > TimeToCheck.EndTime.ToUniversalTime())
                {
                    throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.ActivityStartTimeAfterEndTime);
                }
            }
            if (VerifyIntervalStartAgainstBeforeWorkshift)
            {
                if (TimeToCheck.StartTime.ToUniversalTime() < workshiftStart)
                {
                    throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.StartTimeBeforeWorkshiftStartTime);
                }
            }
            if (VerifyIntervalEndAgainstBeforeWorkshift)
            {
                if (TimeToCheck.EndTime.ToUniversalTime() < workshiftStart)
                {
                    throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.EndTimeBeforeWorkshiftStartTime);
                }
            }
            if (VerifyIntervalStartAgainstAfterWorkshift)
            {
                // For an open shift, a start later than the workshift end is a start later than
                // now, and it gets its own code ending in 2.
                if (TimeToCheck.StartTime.ToUniversalTime() > workshiftEnd)
                {
                    if (workshiftHasRealEnd)
                    {
                        throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.StartTimeAfterWorkshiftEndTime);
                    }
                    else
                    {
                        throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.StartTimeAfterWorkshiftEndTime2);
                    }
                }
            }
            if (VerifyIntervalEndAgainstAfterWorkshift)
            {
                // The same split between a closed and an open shift applies to the interval's end.
                if (TimeToCheck.EndTime.ToUniversalTime() > workshiftEnd)
                {
                    if (workshiftHasRealEnd)
                    {
                        throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.EndTimeAfterWorkshiftEndTime);
                    }
                    else
                    {
                        throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.EndTimeAfterWorkshiftEndTime2);
                    }
                }
            }

            if (VerifyIntervalOverlaps)
            {
                // Each entry in TimeCollection is tested with Overlaps, except an entry with the
                // same ObjectId as TimeToCheck, so the interval is not compared with its own copy
                // in the collection.
                foreach (TimeInterval timeInterval in TimeCollection)
                {
                    if (timeInterval.ObjectId != TimeToCheck.ObjectId)
                    {
                        if (timeInterval.Overlaps(TimeToCheck))
                        {
                            throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.TimesOverlap);
                        }
                    }
                }
            }

            return new VerifyTimeAndDateResponse();
        }

        public string WorkshiftId {get; set;} = string.Empty;
        public TimeInterval TimeToCheck { get; set; } = new TimeInterval();
        public TimeIntervalCollection TimeCollection { get; set; } = new TimeIntervalCollection();
        /// <summary>
        /// Every check is enabled by default, so a caller turns a check off by setting its flag to
        /// false.
        /// </summary>
        public bool VerifyIntevalStartAndEnd { get; set; } = true;
        public bool VerifyIntervalStartAgainstBeforeWorkshift { get; set; } = true;
        public bool VerifyIntervalEndAgainstBeforeWorkshift { get; set; } = true;
        public bool VerifyIntervalStartAgainstAfterWorkshift { get; set; } = true;
        public bool VerifyIntervalEndAgainstAfterWorkshift { get; set; } = true;
        public bool VerifyIntervalOverlaps { get; set; } = true;
        public bool VerifyIntervalLength { get; set; } = true;
    }
}
