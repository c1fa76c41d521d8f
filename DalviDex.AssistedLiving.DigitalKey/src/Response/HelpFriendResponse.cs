namespace DalviDex.AssistedLiving.DigitalKey.Response
{
    /// <summary>
    /// Reply of a help-a-friend session.
    /// </summary>
    public class HelpFriendResponse : AbstractPeerResponse
    {
        /// <summary>
        /// Bluetooth address of this phone as seen by the assisting peer; empty when not found.
        /// </summary>
        public string LocalDeviceAddress { get; set; } = string.Empty;
    }
}
