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
        Overview = 0,
        /// <summary>
        /// Ordered services
        /// </summary>
        OrderedServices,
        /// <summary>
        /// Client devices
        /// </summary>
        ClientDevices
    }
}
