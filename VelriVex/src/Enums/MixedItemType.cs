namespace VelriVex.Enums
{
    /// <summary>
    /// Mixed item type used to know what does mixed type list item regact
    /// </summary>
    public enum MixedItemType
    {
        /// <summary>
        /// Client
        /// </summary>
        Client = 0,
        /// <summary>
        /// DigitalKey lock
        /// </summary>
        Lock,
        /// <summary>
        /// Location
        /// </summary>
        Location,
        /// <summary>
        /// DigitalKey keysafe
        /// </summary>
        KeySafe,
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown,
        /// <summary>
        /// <see cref="MedicineCabinet"/>
        /// </summary>
        MedicineCabinet,
        /// <summary>
        /// Lock not connected to any holder
        /// </summary>
        DisconnectedLock,
        /// <summary>
        /// Lock found nearby that is not known yet
        /// </summary>
        NewLock
    }
}
