/*
 * Lock report with no fields of its own; its class type identifies the event.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    public class WentLockReport : LockReport
    {
    }
}
