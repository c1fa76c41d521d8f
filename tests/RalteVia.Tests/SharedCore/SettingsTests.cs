/*
 * Checks three things about settings. Values written through one SettingsManager are read back by
 * a new one on the same SQLite file. A value lands in the settings table under its prefixed key.
 * Two related settings of the assisted-living app are kept under separate keys. Each test gets its
 * own temporary folder, so database files never collide.
 */
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Settings;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using SharedCore.Storage.BaseSQLite;
using Xunit;

namespace RalteVia.Tests.SharedCore
{
    public class SettingsTests
    {
        [Fact]
        public async Task SettingsSurviveARestartOnTheSameDatabaseFile()
        {
            using var folder = new TempFolder();
            string database = folder.File("contents.db3");

            var before = new SettingsManager(new BaseSQLiteStorage(database));
            // A fresh database yields an empty string for an unset string setting, which shows the
            // later "4711" comes from the write.
            Assert.Equal(string.Empty, before.GetCoreSetting<string>(SharedSettingTypes.DeviceId));
            await before.UpdateCoreSetting(SharedSettingTypes.DeviceId, "4711");
            await before.UpdateCoreSetting(SharedSettingTypes.AutoLogoutDelay, TimeSpan.FromHours(8));
            await before.UpdateCoreSetting(SharedSettingTypes.PasswordCharactersType, PasswordCharacters.NumbersOnly);

            // A second manager with its own storage on the same path reads what the first wrote;
            // the TimeSpan and the enum must come back as their own types.
            var after = new SettingsManager(new BaseSQLiteStorage(database));
            Assert.True(after.IsInitialized);
            Assert.Equal("4711", after.GetCoreSetting<string>(SharedSettingTypes.DeviceId));
            Assert.Equal(TimeSpan.FromHours(8), after.GetCoreSetting<TimeSpan>(SharedSettingTypes.AutoLogoutDelay));
            Assert.Equal(PasswordCharacters.NumbersOnly, after.GetCoreSetting<PasswordCharacters>(SharedSettingTypes.PasswordCharactersType));
        }

        [Fact]
        public async Task SettingsAreStoredUnderTheirRenritoSystemsKeys()
        {
            using var folder = new TempFolder();
            string database = folder.File("contents.db3");
            var settings = new SettingsManager(new BaseSQLiteStorage(database));
            await settings.UpdateCoreSetting(SharedSettingTypes.AppToken, "token-1");

            // Reads the table directly, bypassing the manager, so renaming the key prefix or the
            // table breaks this test even if reading through the manager still works.
            using var connection = new SQLite.SQLiteConnection(database);
            Assert.Equal("token-1", connection.ExecuteScalar<string>("select value from SQLiteCoreSetting where key = ?", "RenritoSystems_AppToken"));
        }

        [Fact]
        public async Task TheLogServerAddressAndTheLogLevelAreStoredApart()
        {
            using var folder = new TempFolder();
            var settings = new SettingsManager(new BaseSQLiteStorage(folder.File("contents.db3")));
            await settings.UpdateCoreSetting(AssistedLivingSettingTypes.LighthouseServerUrl, "http://127.0.0.1:5080/Lighthouse/Log");
            await settings.UpdateCoreSetting(AssistedLivingSettingTypes.LighthouseLogLevel, 3);

            // Each value is read back with its own type; if both were stored under one key, one of
            // these reads would see the other's value.
            Assert.Equal("http://127.0.0.1:5080/Lighthouse/Log", settings.GetCoreSetting<string>(AssistedLivingSettingTypes.LighthouseServerUrl));
            Assert.Equal(3, settings.GetCoreSetting<int>(AssistedLivingSettingTypes.LighthouseLogLevel));
        }
    }
}
