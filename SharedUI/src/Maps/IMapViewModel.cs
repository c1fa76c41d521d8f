/*
 * Map view-model data: an observable list of target locations and the target's name.
 */
using SharedCore.Maps;
using SharedCore.Model;

namespace SharedUI.Maps
{
    public interface IMapViewModel
    {
        ConcurrentObservableList<IMapLocation> TargetPositions { get; }

        string TargetName { get; }
    }
}
