/*
 * Adds the RequiresLiftedDoorHandleBeforeLocking flag to the shared lock report fields, mapping it
 * to and from a RequiresLiftedDoorHandleBeforeLockingLockReport. JsonLockReportRequest copies the
 * shared identifiers first. When the object is a LockReport of another kind, those identifiers are
 * copied and then false is returned without setting the flag.
 */
using System;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Server.Request
{
    internal class JsonRequiresLiftedDoorHandleBeforeLockingLockReport:JsonLockReportRequest
    {
        /// <summary>
        /// Stays at its default of false when MapFromModel does not reach the assignment.
        /// </summary>
        [JsonProperty("RequiresLiftedDoorHandleBeforeLocking")]
        internal Boolean RequiresLiftedDoorHandleBeforeLocking { get; set; }

        public override Boolean MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }
            if (modelObject is RequiresLiftedDoorHandleBeforeLockingLockReport request)
            {
                RequiresLiftedDoorHandleBeforeLocking = request.RequiresLiftedDoorHandleBeforeLocking;
                return true;
            }
            return false;
        }

        public override Boolean MapToModel(Object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            if (modelObject is RequiresLiftedDoorHandleBeforeLockingLockReport request)
            {
                request.RequiresLiftedDoorHandleBeforeLocking = RequiresLiftedDoorHandleBeforeLocking;
                return true;
            }
            return false;
        }
    }
}
