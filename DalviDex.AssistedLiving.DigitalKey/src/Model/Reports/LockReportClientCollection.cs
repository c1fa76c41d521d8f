/*
 * Typed collection of lock report client pairs, with no behavior of its own.
 */
using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    public class LockReportClientCollection : BaseObjectCollection<LockReportClient>
    {
    }
}
