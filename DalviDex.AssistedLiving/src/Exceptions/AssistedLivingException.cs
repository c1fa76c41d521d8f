using SharedCore.Exceptions;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace DalviDex.AssistedLiving.Exceptions
{
    /// <summary>
    /// Serializable exception whose code is one of the assisted living error codes. The message is
    /// the given text, or the enum member name when no text is given.
    /// </summary>
    [Serializable]
    public sealed class AssistedLivingException : AbstractEnumErrorCodeException<AssistedLivingErrorCode>
    {
        /// <summary>
        /// Without a code, the exception is raised as Unknown with minor code 0.
        /// </summary>
        public AssistedLivingException(string message) : this(AssistedLivingErrorCode.Unknown, 0, message, null) { }

        public AssistedLivingException(AssistedLivingErrorCode errorCode) : this(errorCode, 0, errorCode.ToString(), null) { }

        public AssistedLivingException(AssistedLivingErrorCode errorCode, string message) : this(errorCode, 0, message, null) { }

        public AssistedLivingException(AssistedLivingErrorCode errorCode, int minorErrorCode, string message, Exception innerException) : base((int)errorCode, minorErrorCode, message, innerException) { }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        private AssistedLivingException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        public override AssistedLivingErrorCode GetEnumErrorCode()
        {
            return (AssistedLivingErrorCode)ErrorCode;
        }

        public override string ResolveErrorMessage()
        {
            // For example, code 38, minor 0 and message "WrongPassword" give "WrongPassword (38.0)".
            return string.Format("{2} ({0}.{1})", ErrorCode, MinorErrorCode, this.Message);
        }
    }
}
