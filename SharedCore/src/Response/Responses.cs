using SharedCore.Device;
using SharedCore.NFC;

namespace SharedCore.Response
{
    /// <summary>
    /// Base of the answer of every request.
    /// </summary>
    public abstract class AbstractResponse
    {
        /// <summary>
        /// Set when the request was cancelled while it ran.
        /// </summary>
        public bool HasBeenCancelled { get; set; }

        /// <summary>
        /// A request that fails throws, so a response that reaches its caller is a success unless
        /// the request says otherwise.
        /// </summary>
        public bool IsSuccess { get; set; } = true;

        public string ErrorTitle { get; set; } = string.Empty;

        public string ErrorText { get; set; } = string.Empty;

        public string ErrorPosition { get; set; } = string.Empty;
    }

    /// <summary>
    /// The answer of a request that returns nothing particular.
    /// </summary>
    public class GenericResponse : AbstractResponse
    {
    }

    public class ApplicationRegistrationResponse : AbstractResponse
    {
        /// <summary>
        /// The core token the app must give with its requests from now on.
        /// </summary>
        public string Token { get; set; } = string.Empty;
    }

    public class NativeResourcesResponse : AbstractResponse
    {
        public bool URLOpenedSuccessfully { get; set; }
    }

    public class NfcScanResponse : AbstractResponse
    {
        /// <summary>
        /// The tag read; null when none was read.
        /// </summary>
        public NfcScannedTag NfcScannedTag { get; set; }
    }

    public class ParseInterAppCommUrlResponse : AbstractResponse
    {
    }

    public class UpdateApplicationSoftwareResponse : AbstractResponse
    {
    }

    public class AuthenticateTwoFactorSessionResponse : AbstractResponse
    {
        public string ResourceId { get; set; } = string.Empty;

        public string SessionToken { get; set; } = string.Empty;

        public string SessionId { get; set; } = string.Empty;

        public string DataEncryptionKey { get; set; } = string.Empty;

        public bool MustChangePassword { get; set; }
    }

    public class AllowedSoftwareVersionsResponse : AbstractResponse
    {
        /// <summary>
        /// This app version may no longer be used.
        /// </summary>
        public bool HasObsoleteVersion { get; set; }

        /// <summary>
        /// This app version still works but should be updated.
        /// </summary>
        public bool HasDeprecatedVersion { get; set; }
    }
}

namespace SharedCore
{
    public class CheckApplicationSoftwareUpdateResponse : Response.AbstractResponse
    {
        /// <summary>
        /// What the installation source offers; null when it told nothing.
        /// </summary>
        public SoftwareUpgradeInformation UpgradeInformation { get; set; }
    }
}

namespace SharedCore.Notifications.Response
{
    public class IncomingPushResponse : SharedCore.Response.AbstractResponse
    {
    }
}
