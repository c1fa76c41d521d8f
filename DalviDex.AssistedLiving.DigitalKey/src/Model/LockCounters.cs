/*
 * Read-only view over a lock's raw counter bytes that decodes each counter as a short from its
 * fixed position on every read.
 */
using System;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
    internal class LockCounters
    {
        private readonly byte[] countersRaw;

        /// <summary>
        /// Keeps the given array itself rather than a copy, so later changes by the caller show up
        /// in the counters and in ToBase64String.
        /// </summary>
        public LockCounters(byte[] counters, Lock lockObject)
        {
            countersRaw = counters;
            Lock = lockObject;
        }

        public Lock Lock { get; }
        public short NoOfUnlockings => ByteHelper.ByteArrayToShort(countersRaw, TyraLockCounterPosition.UnlockCounter);
        public short NoOfLockings => ByteHelper.ByteArrayToShort(countersRaw, TyraLockCounterPosition.LockCounter);
        public short BLEConnections => ByteHelper.ByteArrayToShort(countersRaw, TyraLockCounterPosition.BLEConnectionCounter);
        public short BTConnections => ByteHelper.ByteArrayToShort(countersRaw, TyraLockCounterPosition.BTConnectionCounter);

        public string ToBase64String()
        {
            return Convert.ToBase64String(countersRaw);
        }
    }
}
