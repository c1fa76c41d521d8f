namespace SharedCore.Model
{
    /// <summary>
    /// What the care service returns for a registered device.
    /// </summary>
    public class DeviceRegistration
    {
        public string DeviceId { get; set; } = string.Empty;

        public string AppToken { get; set; } = string.Empty;

        /// <summary>
        /// When set, requests that change data are signed with HMAC-SHA256.
        /// </summary>
        public bool EnableHMAC256 { get; set; }
    }

    /// <summary>
    /// The kind of app that talks to the care service.
    /// </summary>
    public enum AppType
    {
        Unknown = 0,
        Phone = 1,
        Tablet = 2
    }
}
