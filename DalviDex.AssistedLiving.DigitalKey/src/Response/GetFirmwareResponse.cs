using SharedCore.Response;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Response
{
    /// <summary>
    /// Holds one firmware file.
    /// </summary>
    public class GetFirmwareResponse : AbstractResponse
    {
        /// <summary>
        /// The selected firmware file, or null when none qualified.
        /// </summary>
        public FirmwareFile FirmwareFile { get; set; }
    }
}
