using SharedCore.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Response
{
    /// <summary>
    /// Reply of a lock setting change; tells whether the change was reported.
    /// </summary>
    public class SetSluggishDoorResponse : AbstractResponse
    {
        /// <summary>
        /// Whether the setting was reported to the backend.
        /// </summary>
        public bool Success { get; set; }
    }
}
