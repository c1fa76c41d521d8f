using System;
using System.IO;
using Newtonsoft.Json;
using SharedCore.Logging;

namespace SharedCore.ApplicationConfiguration
{
    /// <summary>
    /// The app configuration (a JSON file shipped with the app). Apps derive their own
    /// configuration from it.
    /// </summary>
    public class BaseConfiguration
    {
        public class AppCenterConfiguration
        {
            [JsonProperty]
            public string ApiKey { get; set; } = string.Empty;

            [JsonProperty]
            public bool Enabled { get; set; }
        }

        public class DeepLinkConfiguration
        {
            /// <summary>
            /// The host of the app's web links, for example "app.example.com".
            /// </summary>
            [JsonProperty]
            public string DeepLinkDomain { get; set; } = string.Empty;
        }

        public class LoggingConfiguration
        {
            /// <summary>
            /// Also write every log line to the console.
            /// </summary>
            [JsonProperty]
            public bool UseExternalLogger { get; set; }
        }

        public class LicenseServerConfiguration
        {
            /// <summary>
            /// The address of the licence server, for example "https://license.example.com".
            /// </summary>
            [JsonProperty]
            public string Url { get; set; } = string.Empty;
        }

        [JsonProperty]
        public AppCenterConfiguration AppCenter { get; set; } = new AppCenterConfiguration();

        [JsonProperty]
        public DeepLinkConfiguration DeepLink { get; set; } = new DeepLinkConfiguration();

        [JsonProperty]
        public LoggingConfiguration Logging { get; set; } = new LoggingConfiguration();

        [JsonProperty]
        public LicenseServerConfiguration LicenseServer { get; set; } = new LicenseServerConfiguration();

        /// <summary>
        /// The configuration read last by a configuration manager.
        /// </summary>
        public static BaseConfiguration Current { get; internal set; }
    }

    /// <summary>
    /// Opens the app configuration file where the platform keeps it.
    /// </summary>
    public interface IConfigurationStreamProviderFactory
    {
        Stream OpenConfigurationStream();
    }

    /// <summary>
    /// Gives the app configuration of type T.
    /// </summary>
    public interface IConfigurationManager<out T> where T : BaseConfiguration
    {
        /// <summary>
        /// The configuration, read on first use.
        /// </summary>
        T Configuration { get; }
    }

    /// <summary>
    /// Reads the configuration JSON through the stream provider, once.
    /// </summary>
    public class ConfigurationManager<T> : IConfigurationManager<T> where T : BaseConfiguration, new()
    {
        private const string DEBUG_TAG = "ConfigurationManager";

        private readonly IConfigurationStreamProviderFactory streamProviderFactory;
        private readonly object readLock = new object();
        private T configuration;

        public ConfigurationManager(IConfigurationStreamProviderFactory streamProviderFactory)
        {
            this.streamProviderFactory = streamProviderFactory;
        }

        public T Configuration
        {
            get
            {
                lock (readLock)
                {
                    if (configuration == null)
                    {
                        configuration = Read();
                        BaseConfiguration.Current = configuration;
                    }
                    return configuration;
                }
            }
        }

        private T Read()
        {
            using (Stream stream = streamProviderFactory.OpenConfigurationStream())
            {
                if (stream == null)
                {
                    Logger.Warn(DEBUG_TAG, "No configuration file, using the defaults");
                    return new T();
                }

                using (StreamReader reader = new StreamReader(stream))
                {
                    return JsonConvert.DeserializeObject<T>(reader.ReadToEnd()) ?? new T();
                }
            }
        }
    }

    public static class ConfigurationReader
    {
        /// <summary>
        /// The app configuration the manager reads.
        /// </summary>
        public static T ReadAppConfig<T>(IConfigurationManager<T> configurationManager) where T : BaseConfiguration
        {
            return configurationManager.Configuration;
        }
    }

    /// <summary>
    /// Values a device management (MDM) configuration may give the app.
    /// </summary>
    public interface IApplicationConfiguration
    {
        string GetLicenseKeyConfiguration();

        string GetDeviceNameConfiguration();

        string GetDevicePhonenumberConfiguration();
    }

    /// <summary>
    /// The troubleshooting ("special") features: Enabled shows them, Elevated shows the ones for
    /// service staff.
    /// </summary>
    public interface ISpecialFeatures
    {
        bool SpecialFeaturesEnabled { get; set; }

        bool SpecialFeaturesElevated { get; set; }

        /// <summary>
        /// Called after a lock was unlocked.
        /// </summary>
        void OnUnlock();

        void OnOpeningTroubleshooting();

        void OnClosingTroubleshooting();
    }

    /// <summary>
    /// The special features of a device without a platform implementation: both flags off until
    /// set, and nothing to do on the events.
    /// </summary>
    public class SpecialFeatures : ISpecialFeatures
    {
        public bool SpecialFeaturesEnabled { get; set; }

        public bool SpecialFeaturesElevated { get; set; }

        public void OnUnlock()
        {
            Logger.Debug(nameof(SpecialFeatures), "Unlock noted");
        }

        public void OnOpeningTroubleshooting()
        {
            Logger.Debug(nameof(SpecialFeatures), "Troubleshooting opened");
        }

        public void OnClosingTroubleshooting()
        {
            Logger.Debug(nameof(SpecialFeatures), "Troubleshooting closed");
        }
    }
}
