/*
 * Lock report holding one flag for whether the door handle must be lifted before locking.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    public class RequiresLiftedDoorHandleBeforeLockingLockReport : LockReport
    {
        internal bool RequiresLiftedDoorHandleBeforeLocking { get; set; }
    }
}
