using DalviDex.AssistedLiving.DigitalKey.Model;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Response
{
    /// <summary>
    /// Holds the settings and versions read from a Gunhild lock.
    /// </summary>
    public class LockGunhildSettingsResponse : AbstractLockSessionResponse
    {
        public GunhildLockSettings Settings { get; set; }

        public SoftwareVersion FirmwareVersion { get; set; }

        public SoftwareVersion BootloaderVersion { get; set; }
    }
}
