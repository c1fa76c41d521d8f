using System;
using System.Runtime.Serialization;

namespace SharedCore.Exceptions
{
    /// <summary>
    /// The exception of the shared core. Without a message the enum name becomes the message.
    /// </summary>
    [Serializable]
    public sealed class SharedCoreException : AbstractEnumErrorCodeException<SharedCoreErrorCode>
    {
        /// <summary>
        /// The message exactly as given to the constructor (null when none was given).
        /// </summary>
        public string ExceptionMessage { get; }

        public SharedCoreException(SharedCoreErrorCode errorCode)
            : this(errorCode, 0, null, null)
        {
        }

        public SharedCoreException(SharedCoreErrorCode errorCode, string message)
            : this(errorCode, 0, message, null)
        {
        }

        public SharedCoreException(SharedCoreErrorCode errorCode, int minorErrorCode)
            : this(errorCode, minorErrorCode, null, null)
        {
        }

        public SharedCoreException(SharedCoreErrorCode errorCode, int minorErrorCode, string message)
            : this(errorCode, minorErrorCode, message, null)
        {
        }

        public SharedCoreException(SharedCoreErrorCode errorCode, Exception innerException)
            : this(errorCode, 0, null, innerException)
        {
        }

        public SharedCoreException(SharedCoreErrorCode errorCode, string message, Exception innerException)
            : this(errorCode, 0, message, innerException)
        {
        }

        public SharedCoreException(SharedCoreErrorCode errorCode, int minorErrorCode, string message, Exception innerException)
            : base((int)errorCode, minorErrorCode, message ?? errorCode.ToString(), innerException)
        {
            this.ExceptionMessage = message;
        }

        private SharedCoreException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override SharedCoreErrorCode GetEnumErrorCode()
        {
            return (SharedCoreErrorCode)ErrorCode;
        }
    }

    public static class SharedCoreErrorCodeExtensions
    {
        /// <summary>
        /// Builds the exception for this code, for example
        /// <c>throw SharedCoreErrorCode.ResourceChanged.GetSharedCoreException();</c>.
        /// </summary>
        public static SharedCoreException GetSharedCoreException(this SharedCoreErrorCode errorCode, Exception innerException = null)
        {
            return new SharedCoreException(errorCode, innerException);
        }
    }
}
