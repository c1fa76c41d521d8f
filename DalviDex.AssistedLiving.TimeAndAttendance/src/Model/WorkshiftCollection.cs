/*
 * List that holds only performed workshifts, not planned ones.
 */
using System.Collections.Generic;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public class WorkshiftCollection : List<PerformedWorkshift>
    {
    }
}
