namespace VelriVex.Enums
{
    /// <summary>
    /// Client detail page tab used to select which tab to show
    /// </summary>
    public enum ClientDetailTab
    {
        /// <summary>
        /// Client overview
        /// </summary>
        ClientInformation = 0,
        /// <summary>
        /// Ordered services
        /// </summary>
        TimeAndAttendance,
        /// <summary>
        /// Client devices
        /// </summary>
        DigitalKey
    }
}
