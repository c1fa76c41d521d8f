/*
 * Defines the exception for time and attendance failures. It carries a major code from
 * TimeAndAttendanceErrorCode and an integer minor code, and passes both to the shared base with a
 * message and an inner exception. Every public constructor chains into the four-argument one,
 * filling gaps with minor code 0, the enum member name as message, or a null inner exception.
 * ResolveErrorMessage turns the code into display text: listed codes map to resource strings, and
 * all others get a formatted fallback. Serialization goes through the base type, and the lookup
 * table is left out of the serialized data.
 */
using SharedCore.Exceptions;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Exceptions
{
    [Serializable]
    public sealed class TimeAndAttendanceException : AbstractEnumErrorCodeException<TimeAndAttendanceErrorCode>
    {
        /// <summary>
        /// Only this constructor uses the Unknown code; it keeps the caller's message, and
        /// ResolveErrorMessage will use that message in its fallback text because Unknown has no
        /// mapping.
        /// </summary>
        public TimeAndAttendanceException(string message) : this(TimeAndAttendanceErrorCode.Unknown, 0, message, null) { }

        /// <summary>
        /// With no message given, the enum member name becomes Message, so TimesOverlap produces
        /// the text "TimesOverlap".
        /// </summary>
        public TimeAndAttendanceException(TimeAndAttendanceErrorCode errorCode) : this(errorCode, 0, errorCode.ToString(), null) { }

        public TimeAndAttendanceException(TimeAndAttendanceErrorCode errorCode, int minorErrorCode) : this(errorCode, minorErrorCode, errorCode.ToString(), null) { }

        public TimeAndAttendanceException(TimeAndAttendanceErrorCode errorCode, string message) : this(errorCode, 0, message, null) { }

        public TimeAndAttendanceException(TimeAndAttendanceErrorCode errorCode, string message, Exception innerException) : this(errorCode, 0, message, innerException) { }

        public TimeAndAttendanceException(TimeAndAttendanceErrorCode errorCode, int minorErrorCode, string message) : this(errorCode, minorErrorCode, message, null) { }

        public TimeAndAttendanceException(TimeAndAttendanceErrorCode errorCode, int minorErrorCode, Exception innerException) : this(errorCode, minorErrorCode, errorCode.ToString(), innerException) { }

        public TimeAndAttendanceException(TimeAndAttendanceErrorCode errorCode, Exception innerException) : this(errorCode, 0, errorCode.ToString(), innerException) { }

        /// <summary>
        /// NonSerialized keeps this table out of the stream. Its initializer runs in every
        /// constructor that calls base, including the private deserialization one, so a
        /// deserialized instance still has the table. The resource strings are read when each
        /// exception is created.
        /// </summary>
        [NonSerialized]
        private readonly Dictionary<TimeAndAttendanceErrorCode, string> AssistedLivingExceptionErrorCodeMappings = new Dictionary<TimeAndAttendanceErrorCode, string> {
            {
                TimeAndAttendanceErrorCode.MissingNoteType,
                SharedResources.Resources.SharedResource.ExceptionMissingNoteType
            },
            {
                TimeAndAttendanceErrorCode.BreakStartTimeOutsideWorkshift,
                SharedResources.Resources.SharedResource.ExceptionBreakStartTimeOutsideWorkshift
            },
            {
                TimeAndAttendanceErrorCode.BreakEndTimeOutsideWorkshift,
                SharedResources.Resources.SharedResource.ExceptionBreakEndTimeOutsideWorkshift
            },
            {
                TimeAndAttendanceErrorCode.BreakStartTimeAfterEndTime,
                SharedResources.Resources.SharedResource.ExceptionBreakStartTimeAfterEndTime
            },
            {
                TimeAndAttendanceErrorCode.TimesOverlap,
                SharedResources.Resources.SharedResource.ExceptionBreaksOverlap
            },
            {
                TimeAndAttendanceErrorCode.InvalidActivityLength,
                SharedResources.Resources.SharedResource.ExceptionBreakInvalidLength
            },
            {
                TimeAndAttendanceErrorCode.ActivityStartTimeOutsideWorkshift,
                SharedResources.Resources.SharedResource.ExceptionActivityStartTimeOutsideWorkshift
            },
            {
                TimeAndAttendanceErrorCode.ActivityEndTimeOutsideWorkshift,
                SharedResources.Resources.SharedResource.ExceptionActivityEndTimeOutsideWorkshift
            },
            {
                TimeAndAttendanceErrorCode.ActivityStartTimeAfterEndTime,
                SharedResources.Resources.SharedResource.ExceptionActivityStartTimeAfterEndTime
            },
            {
                TimeAndAttendanceErrorCode.ResourceActivityAlreadyStarted,
                SharedResources.Resources.SharedResource.TextResourceActivityAlreadyStarted
            },
            {
                TimeAndAttendanceErrorCode.StartTimeBeforeWorkshiftStartTime,
                SharedResources.Resources.SharedResource.ExceptionStartTimeBeforeWorkshiftStartTime
            },
            {
                TimeAndAttendanceErrorCode.EndTimeBeforeWorkshiftStartTime,
                SharedResources.Resources.SharedResource.ExceptionEndTimeBeforeWorkshiftStartTime
            },
            {
                TimeAndAttendanceErrorCode.StartTimeAfterWorkshiftEndTime,
                SharedResources.Resources.SharedResource.ExceptionStartTimeAfterWorkshiftEndTime
            },
            {
                TimeAndAttendanceErrorCode.EndTimeAfterWorkshiftEndTime,
                SharedResources.Resources.SharedResource.ExceptionEndTimeAfterWorkshiftEndTime
            },
            {
                TimeAndAttendanceErrorCode.StartTimeAfterWorkshiftEndTime2,
                SharedResources.Resources.SharedResource.ExceptionStartTimeAfterWorkshiftEndTime2
            },
            {
                TimeAndAttendanceErrorCode.EndTimeAfterWorkshiftEndTime2,
                SharedResources.Resources.SharedResource.ExceptionEndTimeAfterWorkshiftEndTime2
            },
            {
                TimeAndAttendanceErrorCode.ClientActivityAlreadyStarted,
                SharedResources.Resources.SharedResource.ExceptionClientActivityAlreadyStarted
            },
            {
                TimeAndAttendanceErrorCode.WorkshiftContainsOngoingClientActivites,
                SharedResources.Resources.SharedResource.ExceptionWorkshiftContainsOngoingClientActivites
            },
            {
                TimeAndAttendanceErrorCode.WorkshiftContainsOngoingResourceActivites,
                SharedResources.Resources.SharedResource.ExceptionWorkshiftContainsOngoingResourceActivites
            },
            {
                TimeAndAttendanceErrorCode.MissingSpecifiedTimeCategory,
                SharedResources.Resources.SharedResource.ExceptionMissingSpecifiedTimeCategory
            }
        };

        /// <summary>
        /// The enum is stored in the base as an int; GetEnumErrorCode casts it back, so both sides
        /// depend on the same underlying value.
        /// </summary>
        public TimeAndAttendanceException(TimeAndAttendanceErrorCode errorCode, int minorErrorCode, string message, Exception innerException) : base((int)errorCode, minorErrorCode, message, innerException) { }

        /// <summary>
        /// The formatter calls this when deserializing; the base restores the codes and message,
        /// and the field initializer rebuilds the lookup table.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        private TimeAndAttendanceException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            // Only base state is written, because the one field this class adds is marked
            // NonSerialized.
            base.GetObjectData(info, context);
        }

        public override TimeAndAttendanceErrorCode GetEnumErrorCode() {
            // Any int casts to the enum without error, so a value with no named member comes back
            // as a bare number and falls through to the fallback text.
            return (TimeAndAttendanceErrorCode)ErrorCode;
        }

        public override string ResolveErrorMessage() {
            // A mapped code returns only the resource text, so Message and MinorErrorCode do not
            // appear in the result.
            if (AssistedLivingExceptionErrorCodeMappings.ContainsKey(GetEnumErrorCode())) {
                return AssistedLivingExceptionErrorCodeMappings[GetEnumErrorCode()];
            }

            // Fallback puts the message first and then the codes: major code 5, minor code 2 and
            // message "Bad input" give "Bad input (5.2)".
            return string.Format("{2} ({0}.{1})", ErrorCode, MinorErrorCode, this.Message);

        }
    }
}
