namespace SharedCore.Identification
{
    /// <summary>
    /// Ids of this device that stay the same across installs.
    /// </summary>
    public interface IUniqueDeviceIdentifier
    {
        string GetUniqueDeviceIdentifier();

        /// <summary>
        /// A second id, such as the Bluetooth address.
        /// </summary>
        string GetSecondaryDeviceIdentifier();
    }
}
