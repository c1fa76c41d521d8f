using System;
using System.Runtime.Serialization;

namespace SharedCore.Exceptions
{
    /// <summary>
    /// Base of every app exception that carries a numeric major and minor error code.
    /// </summary>
    [Serializable]
    public abstract class AbstractException : Exception
    {
        private const string ERROR_CODE_KEY = "ErrorCode";
        private const string MINOR_ERROR_CODE_KEY = "MinorErrorCode";

        public int ErrorCode { get; }

        public int MinorErrorCode { get; }

        protected AbstractException(int errorCode, int minorErrorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            this.ErrorCode = errorCode;
            this.MinorErrorCode = minorErrorCode;
        }

        protected AbstractException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.ErrorCode = info.GetInt32(ERROR_CODE_KEY);
            this.MinorErrorCode = info.GetInt32(MINOR_ERROR_CODE_KEY);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(ERROR_CODE_KEY, this.ErrorCode);
            info.AddValue(MINOR_ERROR_CODE_KEY, this.MinorErrorCode);
        }

        /// <summary>
        /// The text shown to the user for this error; by default the message with both codes.
        /// </summary>
        public virtual string ResolveErrorMessage()
        {
            return $"{this.Message} ({this.ErrorCode}.{this.MinorErrorCode})";
        }
    }
}
