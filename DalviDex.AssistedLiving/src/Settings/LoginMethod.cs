/*
 * Login methods numbered 0 to 4; ValmedorSecurity accepts only SoftSiths, YubiKey and Saml.
 */
namespace DalviDex.AssistedLiving.Settings
{
    public enum LoginMethod
    {
        Basic,
        Siths,
        YubiKey,
        SoftSiths,
        Saml
    }
}
