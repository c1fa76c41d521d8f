using SharedCore.Response;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Response
{
    /// <summary>
    /// Holds key safes. The collection starts empty, so callers can iterate it without a null check.
    /// </summary>
    public class GetKeySafesResponse : AbstractResponse
    {
        public KeySafeCollection KeySafes { get; set; } = new KeySafeCollection();
    }
}
