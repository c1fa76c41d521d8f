/*
 * Kinds of total a specified time can stand for: declined or extra services, per category, per
 * service, double-manned and remote-supervision time.
 */
namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public enum SpecifiedTimeType
    {
        TotalTimeForDeclinedProvidedServices = 0,
        TotalTimeForExtraProvidedServices = 1,
        TotalTimePerServiceCategory = 2,
        TotalTimePerService = 3,
        TotalDoubleMannedTime = 4,
        TotalRemoteSupervisionTime = 5
    }
}
