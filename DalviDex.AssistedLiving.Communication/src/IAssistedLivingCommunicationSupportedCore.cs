/*
 * Extends the supported core contract so callers can reach the CommunicationManager.
 */
namespace DalviDex.AssistedLiving.Communication
{
    public interface IAssistedLivingCommunicationSupportedCore : IAssistedLivingSupportedCore
    {
        CommunicationManager CommunicationManager { get; }
    }
}
