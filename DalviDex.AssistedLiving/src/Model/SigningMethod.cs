/*
 * Signing methods for a resource. Unkown (255) is what AssistedLivingAuthorization returns when no
 * authorized resource exists.
 */
namespace DalviDex.AssistedLiving.Model
{
    public enum SigningMethod
    {
        BankId,
        Basic,
        Unkown = 255
    }
}
