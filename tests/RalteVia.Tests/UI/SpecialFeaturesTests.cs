/*
 * Checks that troubleshooting must be open for an unlock to count. The first counting unlock
 * enables special features, and the next one made while troubleshooting is open again elevates
 * them.
 */
using Xamarin.Forms;
using Xunit;

namespace RalteVia.Tests.UI
{
    public class SpecialFeaturesTests
    {
        [Fact]
        public void UnlocksWhileTroubleshootingIsOpenEnableThenElevateAndOthersChangeNothing()
        {
            Forms.Init(new Android.App.Activity(), null);
            var features = new RalriTra.Device.SpecialFeatures();

            features.OnUnlock();
            Assert.False(features.SpecialFeaturesEnabled);

            features.OnOpeningTroubleshooting();
            features.OnUnlock();
            Assert.True(features.SpecialFeaturesEnabled);
            Assert.False(features.SpecialFeaturesElevated);

            // An unlock made after closing troubleshooting leaves elevation off.
            features.OnClosingTroubleshooting();
            features.OnUnlock();
            Assert.False(features.SpecialFeaturesElevated);

            features.OnOpeningTroubleshooting();
            features.OnUnlock();
            Assert.True(features.SpecialFeaturesElevated);
        }
    }
}
