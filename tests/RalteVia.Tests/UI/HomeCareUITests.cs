using System;
using System.IO;
using System.Text;
using QuabeLio;
using RalteVia.Tests.SharedCore;
using SharedCore.ApplicationConfiguration;
using TellaRen;
using TellaRen.Analytics;
using TellaRen.Configuration;
using Xamarin.Forms;
using Xunit;

namespace RalteVia.Tests.UI
{
    /// <summary>
    /// The app's UI (QuabeLio.HomeCareUI) on the app's core, built as MainActivity.OnCreate builds
    /// them, in a data folder of the test's own.
    /// </summary>
    [Collection("AssistedLiving")]
    public class HomeCareUITests
    {
        [Fact]
        public void TheFirstPageIsTheSplashPage()
        {
            using var folder = new TempDataDirectory();
            Forms.Init(new Android.App.Activity(), null);
            var configuration = new ConfigurationManager<DalviDexConfiguration>(new AppConfiguration("{}"));
            var core = new RenritoPhoneCoreApi("1.0.0.1", new DalviDexAnalytics("1.0.0.1"), configuration, true);

            var ui = new HomeCareUI(core);

            var flyout = Assert.IsAssignableFrom<FlyoutPage>(ui.MainPage);
            var navigation = Assert.IsAssignableFrom<NavigationPage>(flyout.Detail);
            // SplashPage is internal to QuabeLio, so it is named here by its full type name.
            Assert.Equal("QuabeLio.Pages.Common.SplashPage", navigation.RootPage.GetType().FullName);
            Assert.Same(navigation.RootPage, navigation.CurrentPage);
        }

        /// <summary>The app configuration file the phone ships with.</summary>
        private sealed class AppConfiguration : IConfigurationStreamProviderFactory
        {
            private readonly string json;

            public AppConfiguration(string json)
            {
                this.json = json;
            }

            public Stream OpenConfigurationStream() => new MemoryStream(Encoding.UTF8.GetBytes(json));
        }
    }
}
