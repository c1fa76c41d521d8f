using System;

namespace SharedCore.Maps
{
    /// <summary>
    /// A position to show on a map.
    /// </summary>
    public interface IMapLocation
    {
        double Lat { get; }

        double Long { get; }

        /// <summary>
        /// Accuracy radius in meters, when known.
        /// </summary>
        double? Accuracy { get; }

        DateTime CreatedAt { get; }
    }
}
