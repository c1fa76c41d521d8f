using System;
using System.Runtime.Serialization;

namespace SharedCore.Exceptions
{
    /// <summary>
    /// An <see cref="AbstractException"/> whose major error code is a value of the enum TEnum.
    /// </summary>
    [Serializable]
    public abstract class AbstractEnumErrorCodeException<TEnum> : AbstractException where TEnum : struct, Enum
    {
        protected AbstractEnumErrorCodeException(int errorCode, int minorErrorCode, string message, Exception innerException)
            : base(errorCode, minorErrorCode, message, innerException)
        {
        }

        protected AbstractEnumErrorCodeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public abstract TEnum GetEnumErrorCode();

        public bool IsErrorCode(TEnum errorCode)
        {
            return GetEnumErrorCode().Equals(errorCode);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        public override string ToString()
        {
            return $"{GetType().Name} {GetEnumErrorCode()} ({ErrorCode}.{MinorErrorCode}): {Message}{(InnerException != null ? " ---> " + InnerException : string.Empty)}";
        }
    }
}
