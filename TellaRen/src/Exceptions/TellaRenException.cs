/*
 * Defines the exception type for TellaRen errors, which carries a major code from the
 * TellaRenErrorCode enum and an integer minor code. Every public constructor chains into the
 * four-argument one, which casts the enum to int for the base class. ResolveErrorMessage turns the
 * code into display text, using a shared resource string for mapped codes and a formatted fallback
 * for the rest. Serialization is handed to the base class.
 */
using SharedCore.Exceptions;
using SharedResources.Resources;
using System;
using System.Collections.Generic;

namespace TellaRen.Exceptions
{
    [Serializable]
    public sealed class TellaRenException : AbstractEnumErrorCodeException<TellaRenErrorCode>
    {
        #region inner properties
        /// <summary>
        /// Marked non-serialized, so it is never written out. Its initializer runs in every
        /// constructor that chains to base, including the deserialization constructor, so the map
        /// is rebuilt each time.
        /// </summary>
        [NonSerialized]
        private readonly Dictionary<TellaRenErrorCode, string> TellaRenExceptionErrorCodeMappings = new Dictionary<TellaRenErrorCode, string>
          {
            { TellaRenErrorCode.LoginFailed, SharedResource.ExceptionLoginFailed },
            { TellaRenErrorCode.FunctionNotSupported, SharedResource.ExceptionFunctionNotSupported },
            { TellaRenErrorCode.LinkIsBroken, SharedResource.ExceptionLinkBroken },
            { TellaRenErrorCode.LocationNotFound, SharedResource.TextLocationNotFound },
            { TellaRenErrorCode.GeoCodingLocationFailed, SharedResource.TextGeoCodingLocationFailed },
          };
        #endregion inner properties
        #region constructors and destructors
        /// <summary>
        /// A message with no code is recorded as Unknown with minor code 0.
        /// </summary>
        public TellaRenException(string message)
          : this(TellaRenErrorCode.Unknown, 0, message, null)
        {
        }
        /// <summary>
        /// The message defaults to the enum member's name, for example "LinkIsBroken".
        /// </summary>
        public TellaRenException(TellaRenErrorCode errorCode)
          : this(errorCode, 0, errorCode.ToString(), null)
        {
        }
        public TellaRenException(TellaRenErrorCode errorCode, int minorErrorCode)
          : this(errorCode, minorErrorCode, errorCode.ToString(), null)
        {
        }
        public TellaRenException(TellaRenErrorCode errorCode, string message)
          : this(errorCode, 0, message, null)
        {
        }
        public TellaRenException(TellaRenErrorCode errorCode, string message, Exception innerException)
          : this(errorCode, 0, message, innerException)
        {
        }
        public TellaRenException(TellaRenErrorCode errorCode, int minorErrorCode, string message)
          : this(errorCode, minorErrorCode, message, null)
        {
        }
        public TellaRenException(TellaRenErrorCode errorCode, int minorErrorCode, Exception innerException)
          : this(errorCode, minorErrorCode, errorCode.ToString(), innerException)
        {
        }
        public TellaRenException(TellaRenErrorCode errorCode, Exception innerException)
          : this(errorCode, 0, errorCode.ToString(), innerException)
        {
        }
        /// <summary>
        /// All other public overloads end here; the base class stores the enum as its int value in
        /// ErrorCode.
        /// </summary>
        public TellaRenException(TellaRenErrorCode errorCode, int minorErrorCode, string message,
          Exception innerException)
          : base((int)errorCode, minorErrorCode, message, innerException)
        {
        }
        #endregion constructors and destructors
        #region methods
        /// <summary>
        /// Called by the runtime during deserialization; the codes and message are restored by the
        /// base class.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand,
          SerializationFormatter = true)]
        private TellaRenException(System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
          : base(info, context)
        {
        }
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand,
          SerializationFormatter = true)]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
        {
            // Call the base class
            base.GetObjectData(info, context);
        }
        public override TellaRenErrorCode GetEnumErrorCode()
        {
            // Reverses the int cast made in the constructor.
            return (TellaRenErrorCode)ErrorCode;
        }
        public override string ResolveErrorMessage()
        {
            // The lookup is by enum value, so any code missing from the map falls through to the
            // else branch.
            if (TellaRenExceptionErrorCodeMappings.ContainsKey(GetEnumErrorCode()))
            {
                // A mapped code returns only the resource text, and the exception's own Message is
                // not shown.
                return TellaRenExceptionErrorCodeMappings[GetEnumErrorCode()];
            }
            else
            {
                // Both codes print as numbers; for example, message "boom" with minor code 3 gives
                // "boom (<numeric code>.3)".
                return $"{Message} ({ErrorCode}.{MinorErrorCode})";
            }
        }
        #endregion methods
    }
}
