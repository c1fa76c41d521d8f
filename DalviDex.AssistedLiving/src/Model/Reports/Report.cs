/*
 * Base report with a pending flag and a creation time; the handler sends pending reports in
 * Created order, oldest first.
 */
using System;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Model.Reports
{
    public class Report: IdentifiableObject
    {
        public Boolean Submitted { get; set; }
        public DateTime Created { get; set; }
    }

    public class ReportCollection<T> : IdentifiableObjectCollection<T> where T : Report, new ()
    {
    }
}
