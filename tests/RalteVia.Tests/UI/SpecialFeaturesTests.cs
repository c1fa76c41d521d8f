using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace RalteVia.Tests.UI
{
    public class SpecialFeaturesTests
    {
        [Fact]
        public void FiveOpeningsEnableTenElevateAndAnUnlockEndsThemAndStartsTheCountAgain()
        {
            Forms.Init(new Android.App.Activity(), null);
            var features = new RalriTra.Device.SpecialFeatures();
            bool[] Open(int times) => Enumerable.Range(0, times).Select(_ => { features.OnOpeningTroubleshooting(); features.OnClosingTroubleshooting(); return features.SpecialFeaturesEnabled; }).ToArray();

            Assert.Equal(new[] { false, false, false, false, true }, Open(5));
            Assert.False(features.SpecialFeaturesElevated);
            Open(5);
            Assert.True(features.SpecialFeaturesElevated);

            features.OnUnlock();
            Assert.False(features.SpecialFeaturesEnabled);
            Assert.False(features.SpecialFeaturesElevated);
            Assert.Equal(new[] { false, false, false, false, true }, Open(5));
            Assert.False(features.SpecialFeaturesElevated);
        }
    }
}
