/*
 * Exposes one asynchronous event, BasicCacheSync, to listeners of a basic cache sync.
 */
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.Model.Cache
{
    public interface ICacheSynchronization
    {
        event AsyncEventHandlerHelper.MultiAsyncEventHandler BasicCacheSync;
    }
}
