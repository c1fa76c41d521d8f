/*
 * Carries a passthru code as raw bytes, empty by default, plus an offline flag.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    class Passthru
    {
        internal bool IsOfflinePassthru { get; set; }
        internal byte[] PassthruCode { get; set; } = new byte[0];
    }
}
