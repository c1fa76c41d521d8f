/*
 * A report carrying a resource id and login time, both settable only within the assembly.
 */
using System;
namespace DalviDex.AssistedLiving.Model.Reports
{
    public class ResourceLoggedInOfflineReport : Report
    {
        internal String ResourceId { get; set; } = String.Empty;
        internal DateTime LoggedInAt { get; set; }
    }
}
