/*
 * Settings-clear response that adds a flag saying whether registration is needed.
 */
using SharedCore.Response;

namespace DalviDex.AssistedLiving.Response
{
    public class ClearSettingsResponse : AbstractResponse
    {
        public bool NeedRegistration { get; set; }
    }
}
