/*
 * Fields shared by planned and performed workshifts: start, optional end, state, and the resource
 * and organization ids.
 */
using System;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public abstract class Workshift : SharedCore.Model.IdentifiableObject
    {
        public DateTime StartTime { get; set; }
        public DateTime? EndTime { get; set; } = null;
        public WorkshiftState State { get; set; }
        public string ResourceId { get; set; } = string.Empty;
        public string OrganizationId { get; set; } = string.Empty;

    }
}
