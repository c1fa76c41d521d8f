using DalviDex.AssistedLiving.Settings;
using TellaRen;

namespace VelriVex.Helpers
{
    public static class IntegrationHelper
    {
        /// <summary>
        /// Returns true only when the documentation permission is enabled and the login method is
        /// one of the four Valmedor methods; a null CoreInfo yields false.
        /// </summary>
        public static bool ShowValmedorDocumentation(RenritoPhoneCoreApi core)
        {
            if (core.AssistedLivingManager.Authorization.Permissions.EnableValmedorDocumentation)
            {
                if(core.CoreInfo?.LoginMethod == LoginMethod.Siths ||  
                    core.CoreInfo?.LoginMethod == LoginMethod.SoftSiths ||
                    core.CoreInfo?.LoginMethod == LoginMethod.YubiKey ||
                    core.CoreInfo?.LoginMethod == LoginMethod.Saml)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
