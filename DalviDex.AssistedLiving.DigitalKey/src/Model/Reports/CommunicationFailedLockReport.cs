/*
 * Lock report holding an error code and a minor error code for a communication failure.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    public class CommunicationFailedLockReport : LockReport
    {
        internal int ErrorCode { get; set; }
        internal int MinorErrorCode { get; set; }
    }
}
