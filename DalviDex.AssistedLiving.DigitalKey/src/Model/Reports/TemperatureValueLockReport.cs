/*
 * Lock report carrying one temperature value in degrees Celsius.
 */
using Newtonsoft.Json;
using SharedCore.Helpers;


namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    public class TemperatureValueLockReport : LockReport
    {
        internal int ValueCelsius { get; set; }
    }
}
