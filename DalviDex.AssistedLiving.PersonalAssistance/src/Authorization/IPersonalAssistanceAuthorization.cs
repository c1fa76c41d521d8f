/*
 * Extends the common authorization contract with read access to the granted personal assistance
 * permission flags.
 */
using DalviDex.AssistedLiving.Authorization;

namespace DalviDex.AssistedLiving.PersonalAssistance.Authorization
{
    public interface IPersonalAssistanceAuthorization : ICommonAssistedLivingAuthorization
    {
        GrantedPersonalAssistancePermissions Permissions
        {
            get;
        }
    }
}
