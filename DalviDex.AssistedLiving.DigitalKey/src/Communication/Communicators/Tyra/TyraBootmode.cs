/*
 * The two boot modes for the Tyra communicator: Classic or LE.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.Tyra
{
    internal enum TyraBootmode
    {
        Classic,
        LE
    }
}
