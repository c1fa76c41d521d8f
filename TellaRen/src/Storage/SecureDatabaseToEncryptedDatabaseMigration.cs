/*
 * Moves the core settings out of the old-style encrypted SQLite file into the settings manager
 * backed by the new database, run once when a stored storage-version preference marks the old
 * format. The caller is expected to check IsMigrationNeeded first; DoMigration does not check it
 * itself. Any exception from reading, encrypting or writing propagates to the caller before the
 * preference is cleared and before the old file is deleted. In that case the next check still
 * reports a migration, and a rerun reads the old file and rewrites every setting again.
 */
using SharedCore.Device;
using SharedCore.Logging;
using SharedCore.Settings;
using SharedCore.Storage.BaseSQLite;
using SharedResources.Resources;
using System;
using System.IO;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Settings;

/**
 * This class is to facilitate migration from the old encrypted storage (stored in "encrypted.contents.db3")
 * to the new encrypted storage.
 * The migration is needed when the stored storage version marks the old-style encrypted database.
 * The migration process is as follows:
 * 1) Read all core settings of interest from the old database
 * 2) Add encryption to the target database if it is not already encrypted
 * 3) Write all values to the target database
 * 4) Clean up (clear the storage version, remove the old database file)
 */

namespace TellaRen.Storage
{
    /// <summary>
    /// Static and stateless: every input comes in as an argument or from the preferences and file
    /// system at call time.
    /// </summary>
    static class SecureDatabaseToEncryptedDatabaseMigration
    {
        private const string DEBUG_TAG = "SecureDatabaseToEncryptedDatabaseMigration";

        // When new settings are added for this core, this won't crash. 
        // But it also won't migrate the settings if the setting hasn't been added here.
        private class MigrationData
        {
            public string WebServiceURL { get; set; } = string.Empty;
            public string CareApiKey { get; set; } = string.Empty;
            public string AppToken { get; set; } = string.Empty;
            public string DataSecurity { get; set; } = string.Empty;
            public string DeviceId { get; set; } = string.Empty;
            public string CustomerName { get; set; } = string.Empty;
            public string SystemVersion { get; set; } = string.Empty;
            public string LicenseKey { get; set; } = string.Empty;
            public string DeviceName { get; set; } = string.Empty;
            public string PhoneNumber { get; set; } = string.Empty;
            public string Identifier { get; set; } = string.Empty;
            public string CoreToken { get; set; } = string.Empty;
            public string DeviceBluetoothAddress { get; set; } = string.Empty;
            public string SystemLockProtocol { get; set; } = string.Empty;
            public string ApplicationId { get; set; } = string.Empty;
        }

        /// <summary>
        /// An empty or missing preference gives false; the match is a case-insensitive substring
        /// test, so any casing of the marker counts.
        /// </summary>
        public static bool IsMigrationNeeded()
        {
            // Key and store name must match the ones cleared in DoMigration, or the migration
            // would be detected again after it finished.
            var storageVersion = SharedEssentials.GetPreferences.Get("StorageVersion", String.Empty, "TellaRenStorage");
            if (storageVersion.Contains("encrypted", StringComparison.OrdinalIgnoreCase))
            {
                Logger.Info(DEBUG_TAG, "Detected old-style encrypted database");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads everything first, then encrypts the target if needed, then writes, and only at the
        /// end clears the marker and deletes the old file.
        /// </summary>
        public static async Task DoMigration(ISettingsManager settingsManager, IBaseSQLiteStorage targetDatabase)
        {
            var databaseFile = System.IO.Path.Combine(SharedEssentials.GetFileSystem.AppDataDirectory, "encrypted.contents.db3");

            // Reading before touching the target means a failed read leaves the new database and
            // the marker unchanged.
            var migrationData = ReadMigrationDataFromOldEncryptedDatabase(databaseFile);

            // Initiate new-style database:
            if (!targetDatabase.IsEncrypted)
            {
                Logger.Info(DEBUG_TAG, "Target database isnt encrypted, but should be, lets add encryption");
                // A fresh random key in Guid "N" format (32 hex digits, no hyphens); it is passed
                // only to AddEncryption here.
                await targetDatabase.AddEncryption(Guid.NewGuid().ToString("N"));
            }
            else
            {
                Logger.Info(DEBUG_TAG, "Target database already is encrypted, lets just migrate the data");
            }

            // Store all relevant settings in the new database
            Logger.Info(DEBUG_TAG, "Attempting to insert migration data to new-style encrypted database");
            // Fifteen settings, each awaited in turn; a failure part-way leaves earlier ones
            // written but the marker still set, so a rerun overwrites them.
            await settingsManager.UpdateCoreSetting(SharedSettingTypes.ApplicationId, migrationData.ApplicationId);
            await settingsManager.UpdateCoreSetting(SharedSettingTypes.AppToken, migrationData.AppToken);
            await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.ApiKey, migrationData.CareApiKey);
            await settingsManager.UpdateCoreSetting(SharedSettingTypes.CoreToken, migrationData.CoreToken);
            await settingsManager.UpdateCoreSetting(SharedSettingTypes.CustomerName, migrationData.CustomerName);
            await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.DataSecurityType, migrationData.DataSecurity);
            await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.DeviceBluetoothAddress, migrationData.DeviceBluetoothAddress);
            await settingsManager.UpdateCoreSetting(SharedSettingTypes.DeviceId, migrationData.DeviceId);
            await settingsManager.UpdateCoreSetting(SharedSettingTypes.DeviceName, migrationData.DeviceName);
            await settingsManager.UpdateCoreSetting(SharedSettingTypes.Identifier, migrationData.Identifier);
            await settingsManager.UpdateCoreSetting(SharedSettingTypes.LicenseKey, migrationData.LicenseKey);
            await settingsManager.UpdateCoreSetting(SharedSettingTypes.PhoneNumber, migrationData.PhoneNumber);
            await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.SystemLockProtocolType, migrationData.SystemLockProtocol);
            await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.SystemVersion, migrationData.SystemVersion);
            await settingsManager.UpdateCoreSetting(AssistedLivingSettingTypes.WebServiceURL, migrationData.WebServiceURL);

            Logger.Info(DEBUG_TAG, "Clearing old-style encyption settings");
            // Clearing the marker makes IsMigrationNeeded return false from now on.
            SharedEssentials.GetPreferences.Set("StorageVersion", string.Empty, "TellaRenStorage");
            Logger.Info(DEBUG_TAG, "Deleting old-style database.");
            // File.Delete does not throw when the file is already gone.
            File.Delete(databaseFile);

            Logger.Info(DEBUG_TAG, "Migration Completed!");
        }

        /// <summary>
        /// Each field is filled by its own single-value query against the old settings table; every
        /// field is assigned, so the empty-string defaults never survive a completed read.
        /// </summary>
        private static MigrationData ReadMigrationDataFromOldEncryptedDatabase(string sourceDatabase)
        {
            var migrationData = new MigrationData();

            Logger.Info(DEBUG_TAG, "Reading migration data from encrypted database");
            using (var db = new SQLite.SQLiteConnection(sourceDatabase, true))
            {
                // The key is bound as a parameter for the "?" placeholder rather than spliced into
                // the SQL text.
                migrationData.WebServiceURL = db.ExecuteScalar<string>("select value from EncryptedSQLiteCoreSetting where key = ?", "RenritoSystems_WebServiceURL");
                migrationData.CareApiKey = db.ExecuteScalar<string>("select value from EncryptedSQLiteCoreSetting where key = ?", "RenritoSystems_CareApiKey");
                migrationData.AppToken = db.ExecuteScalar<string>("select value from EncryptedSQLiteCoreSetting where key = ?", "RenritoSystems_AppToken");
                migrationData.DataSecurity = db.ExecuteScalar<string>("select value from EncryptedSQLiteCoreSetting where key = ?", "RenritoSystems_DataSecurity");
                migrationData.DeviceId = db.ExecuteScalar<string>("select value from EncryptedSQLiteCoreSetting where key = ?", "RenritoSystems_DeviceId");
                migrationData.CustomerName = db.ExecuteScalar<string>("select value from EncryptedSQLiteCoreSetting where key = ?", "RenritoSystems_CustomerName");
                migrationData.SystemVersion = db.ExecuteScalar<string>("select value from EncryptedSQLiteCoreSetting where key = ?", "RenritoSystems_SystemVersion");
                migrationData.LicenseKey = db.ExecuteScalar<string>("select value from EncryptedSQLiteCoreSetting where key = ?", "RenritoSystems_LicenseKey");
                migrationData.DeviceName = db.ExecuteScalar<string>("select value from EncryptedSQLiteCoreSetting where key = ?", "RenritoSystems_DeviceName");
                migrationData.PhoneNumber = db.ExecuteScalar<string>("select value from EncryptedSQLiteCoreSetting where key = ?", "RenritoSystems_PhoneNumber");
                migrationData.Identifier = db.ExecuteScalar<string>("select value from EncryptedSQLiteCoreSetting where key = ?", "RenritoSystems_Identifier");
                migrationData.CoreToken = db.ExecuteScalar<string>("select value from EncryptedSQLiteCoreSetting where key = ?", "RenritoSystems_CoreToken");
                migrationData.DeviceBluetoothAddress = db.ExecuteScalar<string>("select value from EncryptedSQLiteCoreSetting where key = ?", "RenritoSystems_DeviceBluetoothAddress");
                migrationData.SystemLockProtocol = db.ExecuteScalar<string>("select value from EncryptedSQLiteCoreSetting where key = ?", "RenritoSystems_SystemLockProtocol");
                migrationData.ApplicationId = db.ExecuteScalar<string>("select value from EncryptedSQLiteCoreSetting where key = ?", "RenritoSystems_ApplicationId");

                // The using block disposes the connection as well, so the file is released before
                // DoMigration deletes it.
                db.Close();
                db.Dispose();
            }

            Logger.Info(DEBUG_TAG, "Migration data prepared.");

            return migrationData;
        }

    }
}
