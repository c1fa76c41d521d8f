using SharedCore.Response;
using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Response
{
    /// <summary>
    /// Holds medicine cabinets. The collection starts empty, so callers can iterate it without a null check.
    /// </summary>
    public class GetMedicineCabinetsResponse : AbstractResponse
    {
        public MedicineCabinetCollection MedicineCabinets { get; set; } = new MedicineCabinetCollection();
    }
}
