/*
 * Observable list of online devices, used as the device list of a ResourceOnlineStatus.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Communication.Model
{
    public class OnlineDeviceCollection: ConcurrentObservableList<OnlineDevice>
    {
        public OnlineDeviceCollection() : base()
        {
        }
    }
}
