/*
 * Receives the outcome of an asynchronous send: either a typed response, constrained to
 * McuMgrResponse, or an McuMgrException.
 */
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Response;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU
{
    public interface IMcuMgrCallback<T> where T:McuMgrResponse
    {
        void OnResponse(T response);

        void OnError(McuMgrException error);
    }
}
