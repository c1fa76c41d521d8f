/*
 * Stores three digital-key lock reports of different types through DigitalKeyTestCore and checks
 * that all three count as unsubmitted. It then clears the model's data and expects no unsubmitted
 * report to remain.
 */
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using Xunit;

namespace RalteVia.Tests.DigitalKey
{
    /// <summary>
    /// What the digital key module keeps in its database across a full wipe.
    /// </summary>
    [Collection("AssistedLiving")]
    public class DigitalKeyStorageTests
    {
        [Fact]
        public Task AFullWipeLeavesNoQueuedLockReport() => DigitalKeyTestCore.Run(async (core, digitalKey) =>
        {
            await digitalKey.Model.StoreReport(new MeasuringEnergyCostSupportedLockReport { ObjectId = "901", LockId = "301" });
            await digitalKey.Model.StoreReport(new BatteryResistorSupportedLockReport { ObjectId = "902", LockId = "301" });
            await digitalKey.Model.StoreReport(new ArrivedLockReport { ObjectId = "903", LockId = "301" });
            // All three report types come back from one query, so the wipe below is checked
            // against each of them.
            Assert.Equal(3, (await digitalKey.Model.GetAllUnsubmittedReports()).Count);

            await digitalKey.Model.ClearAllData();

            Assert.Empty(await digitalKey.Model.GetAllUnsubmittedReports());
        });
    }
}
