using System;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    /// <summary>
    /// Reads counters from the raw counter bytes the lock returns; the array must hold at least 13
    /// bytes.
    /// </summary>
    internal class LockCounters
    {
        private readonly byte[] countersRaw;

        public LockCounters(byte[] counters, Lock lockObject)
        {
            countersRaw = counters;
            Lock = lockObject;
        }

        public Lock Lock { get; }
        /// <summary>
        /// Each counter is a two-byte short at a fixed offset, so values above 32767 read as
        /// negative.
        /// </summary>
        public short NoOfUnlockings => ByteHelper.ByteArrayToShort(countersRaw, 1);
        public short NoOfLockings => ByteHelper.ByteArrayToShort(countersRaw, 3);
        public short BLEConnections => ByteHelper.ByteArrayToShort(countersRaw, 9);
        public short BTConnections => ByteHelper.ByteArrayToShort(countersRaw, 11);

        /// <summary>
        /// Encodes the full raw bytes, not only the fields parsed here.
        /// </summary>
        public string ToBase64String()
        {
            return Convert.ToBase64String(countersRaw);
        }
    }
}
